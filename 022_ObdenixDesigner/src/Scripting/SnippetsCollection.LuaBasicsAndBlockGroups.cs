/*
 * Builds trees of snippet nodes for Lua scripting: one tree of Lua text snippets and examples, and
 * a set of first-level block trees. AddLuaItemsForBasics fills a single BASICS node group by group
 * and appends it to the caller's collection only at the end. AddBlockItems runs five builders in a
 * fixed order, each appending its own first-level node to the same ObservableCollection, so that
 * call order is the order the user sees. The builders differ in when they append: some add the
 * node before filling it, others only once they know it has content. Colour, network metadata and
 * control entries are built only when the project package is of UI type.
 */
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Properties;
using Obdenix.Designer.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Media;
using System.Xml.XPath;
using Obdenix.BuildingBlocks;

namespace Obdenix.Designer.Scripting
{
    internal partial class SnippetsCollection
    {
        /// <summary>
        /// Fills one Lua BASICS node with groups for logic and loops, math, text, date, colours and
        /// network metadata (UI packages only), JSON and error handling, then appends it to
        /// codeSnippets. The groups are created in the order they should be listed, because each
        /// AddMainGroup call adds to the same parent in turn.
        /// </summary>
        public void AddLuaItemsForBasics(ObservableCollection<SnippetNodeItem> codeSnippets)
        {
            // The first-level node starts expanded, as does the logic group below; the later
            // groups set no IsExpanded value here.
            var luaBasicsNode = new LuaFirstLevelSnippetNodeItem(ResourcesHelper.GetValue("_General_BASICS"))
            {
                IsExpanded = true
            };

            // Logic (If switch and loops)
            var logicMainNode = luaBasicsNode.AddMainGroup(ResourcesHelper.GetValue("SnippetsCollection_Logic_Loops"));
            // The snippet texts that follow use Windows "\r\n" line breaks and leave an empty line
            // inside each block, so an inserted skeleton such as "for i = 1, 10 do" already has a
            // place between its opening and its end for the body.
            logicMainNode.IsExpanded = true;

            // IF END
            logicMainNode.AddStatement(
                ResourcesHelper.GetValue("_General_If"),
                "if true then\r\n\r\nend\r\n");

            // IF ELSE END
            logicMainNode.AddStatement(
                ResourcesHelper.GetValue("_General_IfElse"),
                "if true then\r\n\r\nelse\r\n\r\nend\r\n");

            // IF ELSEIF ELSE END
            logicMainNode.AddStatement(
                ResourcesHelper.GetValue("SnippetsCollection_IfElseif"),
                "if true then\r\n\r\nelseif true then\r\n\r\nelse\r\n\r\nend\r\n");

            // For end
            logicMainNode.AddStatement(
                ResourcesHelper.GetValue("_General_For"),
                "for i = 1, 10 do\r\n\r\nend\r\n");

            // While end
            logicMainNode.AddStatement(
                ResourcesHelper.GetValue("SnippetsCollection_While"),
                "while true do\r\n\r\nend\r\n");

            // repeat until
            logicMainNode.AddStatement(
                ResourcesHelper.GetValue("_General_Repeat"),
                "repeat\r\n\r\nuntil true\r\n");

            // Math
            var mathMainNode = luaBasicsNode.AddMainGroup(ResourcesHelper.GetValue("_General_Math"), ResourcesHelper.GetValue("_General_Math"), "math", SnippetScope.Both);
            // Unlike the one-argument logic group, this group is created with a second localized
            // string, the Lua table name "math" and SnippetScope.Both; the text, date and colour
            // groups follow the same pattern with "string", "date" and "brushes", matching the
            // prefix of the calls they hold. Each AddMethod call passes a localized name and
            // description, an opening and a closing code fragment, a complete sample call and the
            // ReturnType of the call.
            mathMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_ConvertToNumber"), ResourcesHelper.GetValue("SnippetsCollection_ChangesANumberWrittenAsTextToACorrectNumber_"),
                "math.tonumber('", "')", "math.tonumber('123')", ReturnType.Number);
            // Round
            mathMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_Round"), ResourcesHelper.GetValue("SnippetsCollection_RoundsANumberToTheNextFullNumber_2_37_2_"),
                "math.roundwithoutdecimals(", ")", "math.roundwithoutdecimals(2.3726)", ReturnType.Number);
            // Round with decimals
            mathMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_RoundWithDecimals"), ResourcesHelper.GetValue("SnippetsCollection_RoundsANumberToANumberWithNDecimals_"),
                "math.roundwithdecimals(", ")", "math.roundwithdecimals(2.3726, 2)", ReturnType.Number);
            // MathFloor
            mathMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_RoundDown"), ResourcesHelper.GetValue("SnippetsCollection_RoundsANumberDownToALowerNumber_"),
                "math.floor(", ")", "math.floor(2.3726)", ReturnType.Number);
            // Random
            mathMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_RandomIntegerNumber"), ResourcesHelper.GetValue("SnippetsCollection_GivesARandomNumberFromTheFirstToTheSecondNumber_"),
                "math.random(", ")", "math.random(1, 10)", ReturnType.Number);

            // Text
            var textMainNode = luaBasicsNode.AddMainGroup(ResourcesHelper.GetValue("_General_Text_1"), ResourcesHelper.GetValue("_General_Text_1"), "string", SnippetScope.Both);
            // ToString
            textMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_ConvertToString"), ResourcesHelper.GetValue("SnippetsCollection_ChangesANumberOrBooleanToAString_"),
                "tostring(", ")", "tostring(123)", ReturnType.String);
            // Replace
            textMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_Replace"), ResourcesHelper.GetValue("SnippetsCollection_ReplacesTextpartsWithOthers_"),
                "string.replace('", "', '', '')", "string.replace('Hello___World', '_', ' ')", ReturnType.String);
            // replace placeholders
            textMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_ReplacePlaceholders"), ResourcesHelper.GetValue("SnippetsCollection_ReplacesTextpartsWithOthers_"),
                "string.gsubph('", "', { })", "string.gsubph('Hello @MyName', { MyName = 'Fred' })", ReturnType.String);

            // To uppercase
            textMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_ChangeToUppercase"), ResourcesHelper.GetValue("SnippetsCollection_SetsALowercaseTextToAUppercaseText_"),
                "string.upper('", "')", "string.upper('hello')", ReturnType.String);

            // To lower case
            textMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_ChangeToLowercase"), ResourcesHelper.GetValue("SnippetsCollection_SetsAUppercaseTextToALowercaseText_"),
                "string.lower(", ")", "string.lower('HELLO')", ReturnType.String);
            // Length
            textMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_Length"), ResourcesHelper.GetValue("SnippetsCollection_GivesBackTheCountOfTheCharactersOfTheString_"),
                "string.len('", "')", "string.len('Hello')", ReturnType.Number);

            // IndexOf
            textMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_IndexOf"), ResourcesHelper.GetValue("SnippetsCollection_GivesBackTheIndexOfTheFirstCharacterInTheText_"),
                "string.find('", "', '')",
                "string.find('Hello', 'l')\r\n",
                ReturnType.Number);

            // SubText (from to)
            textMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_GetPartOfText"), ResourcesHelper.GetValue("SnippetsCollection_GivesBackTheTextFromTheFirstPostionToTheSecondOne_"),
                "string.sub('", "', , )", "string.sub('Good morning world', 5, 12)", ReturnType.String);
            // StartsWith
            textMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_StartsWith"), ResourcesHelper.GetValue("SnippetsCollection_ReturnsTrueWhenTheFirstTextStartsWithTheSecondOne_"),
                "string.startswith('", "', '')", "string.startswith('Hello World', 'He')", ReturnType.String);

            // DeleteLeadingZeros
            textMainNode.AddExample(
                ResourcesHelper.GetValue("SnippetsCollection_DeleteLeadingZeros"),
                "--Deletes all zeros on the start of a text\r\nlocal mytext = '0000135364'\r\nmytext = mytext:match(\"0*(%d+)\")\r\n");

            // AddExample takes a localized name and a complete Lua script whose first line is a
            // comment, rather than separate fragments and a return type. Both padding examples pad
            // 'Hello' with '0' up to 18 characters and differ only in the function called.
            textMainNode.AddExample(
                ResourcesHelper.GetValue("SnippetsCollection_FillStringEnd"),
                "--Fill up a string with ending zeros until it has the size of 18 characters\r\nstring.addendingcharacters('Hello', '0', 18)\r\n");

            textMainNode.AddExample(
                ResourcesHelper.GetValue("SnippetsCollection_FillStringStart"),
                "--Fill up a string with leading zeros until it has the size of 18 characters\r\nstring.addleadingcharacters('Hello', '0', 18)\r\n");


            // date
            var dateMainNode = luaBasicsNode.AddMainGroup(ResourcesHelper.GetValue("_General_Date"), ResourcesHelper.GetValue("_General_Date"), "date", SnippetScope.Both);

            // The closing fragment leaves five empty comma-separated slots after the first
            // argument, giving the six arguments the sample call fills with 2018, 12, 31, 12, 30
            // and 00. The later add-methods use ", )" to leave a second slot for the amount, shown
            // as 2 in each sample.
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_CreateDate"), ResourcesHelper.GetValue("SnippetsCollection_CreatesANewLuaDate_"),
                "date.create(", ", , , , , )", "date.create(2018, 12, 31, 12, 30, 00)", ReturnType.LuaDate);
            // to string
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_ConvertToString"), ResourcesHelper.GetValue("SnippetsCollection_FormatsADate_"),
                "date.tostring(", ", '')", "date.tostring(906000490, 'yyyyMMdd')", ReturnType.String);
            // Change format
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_ChangeStringFormat"), ResourcesHelper.GetValue("SnippetsCollection_FormatsADate_"),
                "date.changedateformatc(", ",'yyyyMMdd', 'EN', 'dd.MM.yyyy', 'DE')", "date.changedateformatc('20240108', 'yyyyMMdd', 'EN', 'dd.MM.yyyy', 'DE')", ReturnType.String);
            // parse date
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_Parse"), ResourcesHelper.GetValue("SnippetsCollection_ParsesADateFromATextWithTheGivenPattern_"),
                "date.parse('", "', '')", "date.parse('20171231', 'yyyyMMdd')", ReturnType.LuaDate);
            // Add year
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_AddYear"), ResourcesHelper.GetValue("SnippetsCollection_AddsAYearToALuaDate_"),
                "date.addyear(", ", )", "date.addyear(data.DateTime.getluadate(), 2)", ReturnType.LuaDate);
            // Add day
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_AddDay"), ResourcesHelper.GetValue("SnippetsCollection_AddsADayToALuaDate_"),
                "date.addday(", ", )", "date.addday(data.DateTime.getluadate(), 2)", ReturnType.LuaDate);
            // Add month
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_AddMonth"), ResourcesHelper.GetValue("SnippetsCollection_AddsAMonthToALuaDate_"),
                "date.addmonth(", ", )", "date.addmonth(data.DateTime.getluadate(), 2)", ReturnType.LuaDate);

            // Add hour
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_AddHour"), ResourcesHelper.GetValue("SnippetsCollection_AddsAHourToALuaDate_"),
                "date.addhour(", ", )", "date.addhour(data.DateTime.getluadate(), 2)", ReturnType.LuaDate);

            // Add minute
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_AddMinute"), ResourcesHelper.GetValue("SnippetsCollection_AddsAMinuteToALuaDate_"),
                "date.addminute(", ", )", "date.addminute(data.DateTime.getluadate(), 2)", ReturnType.LuaDate);

            // Add second
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_AddSecond"), ResourcesHelper.GetValue("SnippetsCollection_AddsASecondToALuaDate_"),
                "date.addsecond(", ", )", "date.addsecond(data.DateTime.getluadate(), 2)", ReturnType.LuaDate);

            // Difference
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_Difference"),
                ResourcesHelper.GetValue("SnippetsCollection_DifferenceBetweenTwoDatesInSeconds_"),
                "date.difference(", ", )", "date.difference(date1, date2)", ReturnType.Number);

            // CalculateWeekNumber
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_GetWeekNumber"), ResourcesHelper.GetValue("SnippetsCollection_GivesBackTheWeekNumberOfTheGivenLuaDate_"),
                "date.getweeknumberofyear(", ")", "date.getweeknumberofyear(data.DateTime.getluadate())", ReturnType.Number);

            // CalculateShiftDuration
            dateMainNode.AddMethod(
                ResourcesHelper.GetValue("SnippetsCollection_CalculateShiftDuration"), ResourcesHelper.GetValue("General_ReturnsTheLengthOfAShiftWithoutPausesInSeconds"),
                "date.calculateshiftduration('", "', '')", "date.calculateshiftduration('08:00', '16:00', '10:00', '10:15')", ReturnType.Number);

            // Colours and network metadata are offered only for UI packages. Both blocks
            // test the same condition, so changing one without the other splits the groups.
            if (ObdenixProject.Package.Type == PackageInfoTypes.UI)
            {
                // Only built for UI packages. The two methods convert a hex string to a colour and
                // a colour back to text; the sample for the second uses brushes.aliceblue, one of
                // the names generated from the Colors class below.
                var brushMainNode = luaBasicsNode.AddMainGroup(ResourcesHelper.GetValue("_General_Color_1"),
                    ResourcesHelper.GetValue("_General_Color_1"), "brushes", SnippetScope.Both);
                // Color from hex
                brushMainNode.AddMethod(
                    ResourcesHelper.GetValue("_General_GetColorFromHEXCode"), ResourcesHelper.GetValue("SnippetsCollection_GetColor_"),
                    "brushes.fromhex(", ")", "brushes.fromhex('#335577')", ReturnType.Color);
                // brush To string
                brushMainNode.AddMethod(
                    ResourcesHelper.GetValue("_General_ConvertToText"), ResourcesHelper.GetValue("SnippetsCollection_ChangesTheValueToAString_"),
                    "brushes.tostring(", ")", "brushes.tostring(brushes.aliceblue)", ReturnType.String);

                // The colour list is not written out by hand but read by reflection from
                // System.Windows.Media.Colors, so it follows whatever properties that class
                // exposes at run time.
                var brushesNode = brushMainNode.AddGroup(ResourcesHelper.GetValue("_General_Colors"));
                // GetRuntimeProperties returns the properties of the Colors type; for each one the
                // display name and description are both the property name, and the code is
                // "brushes." plus the name in lower case, typed as Brush.
                var brushProperties = typeof(Colors).GetRuntimeProperties();
                // Example: a property named AliceBlue becomes the entry "AliceBlue" with the code
                // "brushes.aliceblue", the same form used in the brushes.tostring sample above.
                foreach (var property in brushProperties)
                    brushesNode.AddProperty(property.Name, property.Name, "brushes." + property.Name.ToLower(), typeof(Brush));
            }

            if (ObdenixProject.Package.Type == PackageInfoTypes.UI)
            {
                // The network group mixes three kinds of entries: typed properties (the two times,
                // typed DateTime), string properties with SnippetScope.Both for host name, IP and
                // MAC addresses, and methods with a single complete call string plus a ReturnType
                // instead of opening and closing fragments.
                var networkNode = luaBasicsNode.AddMainGroup(ResourcesHelper.GetValue("_General_Metadata_Network"));
                // Both time entries are typed DateTime and differ only in the runtime member read:
                // runtime.currenttime and runtime.currentutctime.
                networkNode.AddProperty(
                    ResourcesHelper.GetValue("SnippetsCollection_CurrentTime"), ResourcesHelper.GetValue("SnippetsCollection_TheCurrentTime_DateTime_"),
                    "runtime.currenttime", typeof(DateTime));
                // The UTC entry reuses the same layout as the local time entry above, so the two
                // appear side by side under the same group.
                networkNode.AddProperty(
                    ResourcesHelper.GetValue("SnippetsCollection_CurrentTime_UTC_"), ResourcesHelper.GetValue("SnippetsCollection_TheCurrentTimeUTC_DateTime_"),
                    "runtime.currentutctime", typeof(DateTime));
                // hostname
                networkNode.AddStringProperty(
                    ResourcesHelper.GetValue("_General_GetHostname_1"), ResourcesHelper.GetValue("SnippetsCollection_TheHostNameOfTheObdenixBox_"),
                    "runtime.network.hostname", SnippetScope.Both);
                // ip address
                networkNode.AddStringProperty(
                    ResourcesHelper.GetValue("_General_GetActiveIPAddress_1"), ResourcesHelper.GetValue("SnippetsCollection_TheActiveIPAddress_"),
                    "runtime.network.hostipaddress", SnippetScope.Both);

                // ip address LAN
                networkNode.AddStringProperty(
                    ResourcesHelper.GetValue("_General_GetIPAddressLAN"), ResourcesHelper.GetValue("SnippetsCollection_TheIPAddressOfTheEthernetConnection_"),
                    "runtime.network.hostipaddresslan", SnippetScope.Both);

                // ip address WIFI
                networkNode.AddStringProperty(
                    ResourcesHelper.GetValue("_General_GetIPAddressWiFi"), ResourcesHelper.GetValue("SnippetsCollection_TheIPAddressOfTheWiFiConnection_"),
                    "runtime.network.hostipaddresswifi", SnippetScope.Both);

                // mac address LAN
                networkNode.AddStringProperty(
                    ResourcesHelper.GetValue("_General_GetMACAddressEthernet"), ResourcesHelper.GetValue("SnippetsCollection_TheMacAddressEthernet_"),
                    "runtime.network.hostmacaddresslan", SnippetScope.Both);

                // mac address WIFI
                networkNode.AddStringProperty(
                    ResourcesHelper.GetValue("_General_GetMACAddressWiFi"), ResourcesHelper.GetValue("SnippetsCollection_TheMacAddressWiFi_"),
                    "runtime.network.hostmacaddresswifi", SnippetScope.Both);

                // Check time server
                networkNode.AddMethod(
                    ResourcesHelper.GetValue("SnippetsCollection_CheckTimeserver"), ResourcesHelper.GetValue("SnippetsCollection_GetTheCurrentDateAndTimeInyyyyMMddhhmmssFormat"),
                    "runtime.checktimeserver()", ReturnType.String);

                // This subgroup carries its own code, "runtime.readtimeserver()", and its three
                // children read the Timeserver, Timezone and State members of that same call's
                // result, so they depend on those member names staying in step.
                var timeServerNode = networkNode.AddGroup(ResourcesHelper.GetValue("SnippetsCollection_GetTimeserver"),
                    ResourcesHelper.GetValue("SnippetsCollection_GetInformationAboutThecurrentTimeserverAndTimezoneAsJson"),
                    "runtime.readtimeserver()");

                // Typed String; reads the Timeserver member of the runtime.readtimeserver()
                // result.
                timeServerNode.AddMethod(
                    ResourcesHelper.GetValue("SnippetsCollection_GetTimeserverUrl"), ResourcesHelper.GetValue("SnippetsCollection_GetUrlOfCurrentlySelectedTimeserver"),
                    "runtime.readtimeserver().Timeserver", ReturnType.String);

                // Typed String; reads the Timezone member of the same result.
                timeServerNode.AddMethod(
                    ResourcesHelper.GetValue("SnippetsCollection_GetTimezone"), ResourcesHelper.GetValue("SnippetsCollection_GetIdOfCurrentlySelectedTimezone"),
                    "runtime.readtimeserver().Timezone", ReturnType.String);

                // Unlike its siblings, the State member is typed Boolean; its two resource keys
                // also use the "Snippets_Collection_" prefix rather than "SnippetsCollection_".
                timeServerNode.AddMethod(
                    ResourcesHelper.GetValue("Snippets_Collection_GetTimeserverState"), ResourcesHelper.GetValue("Snippets_Collection_GetTheConnectionStateOfTheTimeserver"),
                    "runtime.readtimeserver().State", ReturnType.Boolean);

                // Set time zone and time server
                networkNode.AddMethod(
                    ResourcesHelper.GetValue("SnippetsCollection_SetTimeserver"), ResourcesHelper.GetValue("SnippetsCollection_SetTimeserverUrlAndTimezoneById"),
                    "runtime.settimeserver('time.windows.com', 'W. Europe Standard Time')", ReturnType.Void);

                // Get available timezones
                networkNode.AddMethod(
                    ResourcesHelper.GetValue("SnippetsCollection_GetTimezones"), ResourcesHelper.GetValue("SnippetsCollection_GetAllTimezonesWhichAreAvailableOnTheSystem"),
                    "runtime.gettimezones()", ReturnType.Void);
            }

            // Json
            var jsonMainNode = luaBasicsNode.AddMainGroup(ResourcesHelper.GetValue("SnippetsCollection_JSON"));

            // The parse example builds a JSON text with two properties, turns it into an object
            // with json.parse and reads property1 with normal Lua field access before logging it.
            jsonMainNode.AddExample(
                ResourcesHelper.GetValue("_General_Parse"),
                "--Create or retrieve JSON string\r\n" +
                "local jsonstring = '{ \"property1\": \"value1\", \"property2\": \"value2\" }'\r\n" +
                "--Parse JSON string into object\r\n" +
                "local jsonobject = json.parse(jsonstring)\r\n" +
                "--Access JSON object and log to file\r\n" +
                "log(jsonobject.property1)\r\n");

            // This example reads a single value by path from the raw JSON string instead of
            // parsing it first; the path 'property2[1].item' picks an item inside the property2
            // array.
            jsonMainNode.AddExample(
                ResourcesHelper.GetValue("_General_GetValueFromPath"),
                "--Retrieve a value using the JSON path syntax\r\n" +
                "local jsonstring = '{ \"property1\": \"value1\", \"property2\": [ { \"item\": \"value1\" }, { \"item\": \"value2\" } ] }'\r\n" +
                "local jsonpath = 'property2[1].item'\r\n" +
                "--Retrieve value as string\r\n" +
                "local jsonvalue = json.getvaluefrompath(jsonstring, jsonpath)\r\n" +
                "--Log to file\r\n" +
                "log(jsonvalue)\r\n");

            // The error-handling group offers a full trycatch example and a single error() method,
            // so users can see both raising an error and catching it.
            var errorMainNode = luaBasicsNode.AddMainGroup(ResourcesHelper.GetValue("_General_ErrorHandling"));
            
            // The example shows the two values trycatch returns: a success flag and either the
            // function's return value ('NICE') or an error object whose message and type fields
            // are logged. The commented-out error() line shows how the else branch would be
            // reached.
            errorMainNode.AddExample(
                ResourcesHelper.GetValue("_General_TryCatch"),
                "-- Run code in a protected block\r\n" +
                "local success, result = trycatch(function()\r\n" +
                "   -- Enter your code here and return a value (optional)\r\n" +
                "   -- OR may raise an error with:\r\n   --error('Something went wrong.')\r\n" +
                "   return 'NICE'\r\n" +
                "end)\r\n" +
                "\r\n" +
                "-- Check for successful execution\r\n" +
                "if success then\r\n" +
                "   -- The variable result contains the value 'NICE'\r\n" +
                "   obdenix.log(result)\r\n" +
                "else\r\n" +
                "   -- The execution failed and the result variable contains an error info object\r\n" +
                "   obdenix.log(result.message)\r\n" +
                "   obdenix.log(result.type)\r\n" +
                "end\r\n");

            // Typed Void; the opening fragment "error(" and closing ")" surround the message, as
            // in the sample error('Something went wrong.').
            errorMainNode.AddMethod(
                ResourcesHelper.GetValue("_General_RaiseError"), ResourcesHelper.GetValue("SnippetsCollection_RaiseError"),
                "error(", ")", "error('Something went wrong.')", ReturnType.Void);

            // The BASICS node is appended only after all its groups are built, so the collection
            // never holds it half filled.
            codeSnippets.Add(luaBasicsNode);
        }

        /// <summary>
        /// The five builders each append to the same collection, so their call order fixes the
        /// order of the first-level block nodes. Reordering these lines reorders the tree the user
        /// sees.
        /// </summary>
        public void AddBlockItems(ObservableCollection<SnippetNodeItem> codeSnippets)
        {
            AddBlockItemsForSavedBlocks(codeSnippets);
            AddBlockItemsForMainData(codeSnippets);
            AddBlockItemsForMainControls(codeSnippets);
            AddBlockItemsForMainFunctions(codeSnippets);
            AddBlockItemsForMainBasics(codeSnippets);
        }

        /// <summary>
        /// Unlike the FUNCTIONS and BASICS builders, the DATA node is created first but added to
        /// the collection only if some section contributed to it.
        /// </summary>
        public void AddBlockItemsForMainData(ObservableCollection<SnippetNodeItem> codeSnippets)
        {
            // count adds up what Run returns for each of the ten sections; each Run receives the
            // section builder and a condition, and the total is the only thing checked afterwards.
            int count = 0;
            var dataMainNode = new BlockFirstLevelSnippetNodeItem(ResourcesHelper.GetValue("_General_DATA_1_2_3"))
            {
                IsExpanded = true
            };
            // The dataflow section depends on the current additional data type being Dataflow; the
            // next three sections are passed a condition that is always true.
            count += Run(() => AddBlockItemsForDataThisDataflow(dataMainNode), () => CurrentAdditionalDataType == LuaSnippetsAdditionalDataTypes.Dataflow);
            count += Run(() => AddBlockItemsForDataThisEvent(dataMainNode), () => true);
            count += Run(() => AddBlockItemsForDataTemplateParameters(dataMainNode), () => true);
            count += Run(() => AddBlockItemsForDataFunctionScriptParameters(dataMainNode), () => true);
            // Edge list elements are filtered out of these list names by the predicate; edge lists
            // get their own section at the end. Each "?.Length ?? 0" treats a null result the same
            // as an empty array, so a missing list of names counts as zero rather than throwing.
            count += Run(() => AddBlockItemsForDataNode(dataMainNode), () => (DataHelper.GetListNames(true, false, true, l => !(l is EdgeListElementInfo))?.Length ?? 0) != 0);
            count += Run(() => AddBlockItemsForVariableListsNode(dataMainNode), () => (DataHelper.GetListNames(false, true, true)?.Length ?? 0) != 0);
            count += Run(() => AddBlockItemsForVariablesNode(dataMainNode), () => (DataHelper.GetPrimitiveVariableNames()?.Length ?? 0) != 0);
            // The flows section depends on the package having at least one flow, and the time
            // section on the package data containing time elements.
            count += Run(() => AddBlockItemsForFlowsNode(dataMainNode), () => Package.Flows.Count > 0);
            count += Run(() => AddBlockItemsForTimeNode(dataMainNode), () => Package.Data.ContainsTimeElements());
            count += Run(() => AddBlockItemsForObdenixEdgeNode(dataMainNode), () => (DataHelper.GetEdgeListNames()?.Length ?? 0) != 0);

            // With count still 0, for example when every condition is false, no DATA node is added
            // and the tree starts directly with the next builder's node.
            if (count > 0)
                codeSnippets.Add(dataMainNode);
        }

        /// <summary>
        /// Creates the CONTROLS node and each screen's node lazily, so a UI package that has no
        /// screen with a non-empty title adds no CONTROLS node at all.
        /// </summary>
        public void AddBlockItemsForMainControls(ObservableCollection<SnippetNodeItem> codeSnippets)
        {
            // Control blocks exist only for UI packages; every other package type gets no
            // CONTROLS node at all.
            if (ObdenixProject.Package.Type != PackageInfoTypes.UI)
                return;
            // Declared outside the screen loop so one CONTROLS node is shared by all screens; it
            // stays null until the first screen needs it.
            BlockFirstLevelSnippetNodeItem ctrlsMainNode = null;

            // Screens with an empty or null title are skipped entirely, including their controls
            // and groups.
            foreach (var screen in Package.Screens.Where(s => !string.IsNullOrEmpty(s.Title)))
            {
                // Declared inside the loop, so each screen starts without a node and gets at most
                // one.
                BlockMainGroupSnippetNodeItem scrnsMainNode = null;

                // The closure captures both variables, so the first call creates whatever is still
                // missing and later calls for the same screen do nothing. The CONTROLS node is
                // added to codeSnippets the moment it is created, and the screen node is attached
                // to it right away.
                Action addNodeForScreen = () => {
                    if (ctrlsMainNode == null)
                    {
                        ctrlsMainNode = new BlockFirstLevelSnippetNodeItem(ResourcesHelper.GetValue("_General_CONTROLS_1"))
                        {
                            IsExpanded = true
                        };
                        codeSnippets.Add(ctrlsMainNode);
                    }
                    if (scrnsMainNode == null)
                    {
                        // The screen node is titled with the screen's title and given the same two
                        // colour strings as the placeholder node built further down.
                        scrnsMainNode = new BlockMainGroupSnippetNodeItem(screen.Title, "#F2EAF6", "#7B289E")
                        {
                            ParentNode = ctrlsMainNode,
                            IsExpanded = false
                        };
                        ctrlsMainNode.Children.Add(scrnsMainNode);
                    }
                };

                // Only controls with a non-empty name get blocks; the screen node is ensured
                // before each one, since AddBlockItemsForControl writes into scrnsMainNode and
                // needs it to exist.
                foreach (var control in screen.Controls.Where(c => !c.Name.IsNullOrEmpty()))
                {
                    addNodeForScreen();
                    AddBlockItemsForControl(scrnsMainNode, screen, control);
                }
                // Group blocks are keyed by screen title, not by group: each Block string puts the
                // screen title after the '|' of its block type.
                if (screen.Groups.Count > 0)
                {
                    // The screen node must exist before the sub group is added below it, so it is
                    // ensured here as well for screens whose controls all lack names.
                    addNodeForScreen();

                    var groupNode = new BlockSubGroupSnippetNodeItem(ResourcesHelper.GetValue("SnippetsCollection_ControlGroups"))
                    {
                        ParentNode = scrnsMainNode,
                        IsExpanded = false
                    };
                    // All children of the group node carry ParentNode = groupNode, in the same way
                    // the group node carries ParentNode = scrnsMainNode.
                    scrnsMainNode.Children.Add(groupNode);

                    // Set control group visible/invisible block
                    groupNode.Children.Add(new BlockSnippetNodeItem(ResourcesHelper.GetValue("LM_IsVisible"))
                    {
                        ParentNode = groupNode,
                        Block = $"pb_get_screen_control_group_visible_property|{screen.Title}"
                    });

                    // Show/hide control group method
                    groupNode.Children.Add(new BlockSnippetNodeItem(ResourcesHelper.GetValue("_General_Show"))
                    {
                        ParentNode = groupNode,
                        Block = $"pb_get_screen_control_group_show_hide_method|{screen.Title}~Show"
                    });

                    // Show and Hide share one block type and differ only in the "~Show" or "~Hide"
                    // suffix after the screen title. The two mail entries instead take their block
                    // text from XmlBlocks helpers called with the screen title.
                    groupNode.Children.Add(new BlockSnippetNodeItem(ResourcesHelper.GetValue("_General_Hide"))
                    {
                        ParentNode = groupNode,
                        Block = $"pb_get_screen_control_group_show_hide_method|{screen.Title}~Hide"
                    });

                    // Print screenshot of control group
                    groupNode.Children.Add(new BlockSnippetNodeItem(ResourcesHelper.GetValue("SnippetsCollection_PrintScreenshot"))
                    {
                        ParentNode = groupNode,
                        Block = $"pb_print_screen_control_group|{screen.Title}"
                    });

                    // Send screenshot of control group as mail
                    groupNode.Children.Add(new BlockSnippetNodeItem(ResourcesHelper.GetValue("SnippetsCollection_SendScreenshotAsMail"))
                    {
                        ParentNode = groupNode,
                        Block = XmlBlocks.SendMailOfGroupWithScreenshotBlock(screen.Title, true),
                    });

                    // Send screenshot of control group as mail in message body
                    groupNode.Children.Add(new BlockSnippetNodeItem(ResourcesHelper.GetValue("SnippetsCollection_SendScreenshotAsMailInBody"))
                    {
                        ParentNode = groupNode,
                        Block = XmlBlocks.SendMailOfGroupWithScreenshotInBodyBlock(screen.Title, true),
                    });

                    // Store screenshot of control group in Obdenix Hub
                    groupNode.Children.Add(new BlockSnippetNodeItem(ResourcesHelper.GetValue("SnippetsCollection_StoreScreenshotInHub"))
                    {
                        ParentNode = groupNode,
                        Block = $"pb_store_screen_control_group_in_hub|{screen.Title}"
                    });

                    // Send screenshot of control group to OneDrive
                    groupNode.Children.Add(new BlockSnippetNodeItem(ResourcesHelper.GetValue("SnippetsCollection_SendScreenshotToOneDrive"))
                    {
                        ParentNode = groupNode,
                        Block = $"pb_send_screen_control_group_one_drive|{screen.Title}"
                    });

                    // Send screenshot of control group to SharePoint
                    groupNode.Children.Add(new BlockSnippetNodeItem(ResourcesHelper.GetValue("SnippetsCollection_SendScreenshotToSharePoint"))
                    {
                        ParentNode = groupNode,
                        Block = $"pb_send_screen_control_group_sharepoint|{screen.Title}"
                    });

                    // Convert screenshot of control group to Base64
                    groupNode.Children.Add(new BlockSnippetNodeItem(ResourcesHelper.GetValue("SnippetsCollection_ScreenshotToBase64"))
                    {
                        ParentNode = groupNode,
                        Block = $"pb_screen_control_group_to_base64|{screen.Title}"
                    });
                }
                // Catches screens without any named control. A screen with neither named controls
                // nor groups gets an empty node whose title has the "missing naming" text
                // appended; if the screen had groups, its node was already created above with the
                // plain title, so the suffix is not added.
                if (!screen.Controls.Where(c => !c.Name.IsNullOrEmpty()).Any())
                {
                    // Same lazy creation as in addNodeForScreen, repeated here because the screen
                    // node needs a different title.
                    if (ctrlsMainNode == null)
                    {
                        ctrlsMainNode = new BlockFirstLevelSnippetNodeItem(ResourcesHelper.GetValue("_General_CONTROLS_1"))
                        {
                            IsExpanded = true
                        };
                        codeSnippets.Add(ctrlsMainNode);
                    }
                    if (scrnsMainNode == null)
                    {
                        // Example: a screen titled "Main" with no named controls and no groups
                        // appears as "Main (" plus the localized missing-naming text plus ")".
                        scrnsMainNode = new BlockMainGroupSnippetNodeItem(screen.Title + " (" + ResourcesHelper.GetValue("SnippetsCollection_MissingNaming") + ")", "#F2EAF6", "#7B289E")
                        {
                            ParentNode = ctrlsMainNode,
                            IsExpanded = false
                        };
                        ctrlsMainNode.Children.Add(scrnsMainNode);
                    }
                }
            }
        }

        /// <summary>
        /// The FUNCTIONS node is added to the collection before its sections are filled, so it is
        /// listed even if every section adds nothing.
        /// </summary>
        public void AddBlockItemsForMainFunctions(ObservableCollection<SnippetNodeItem> codeSnippets)
        {
            var funcMainNode = new BlockFirstLevelSnippetNodeItem(ResourcesHelper.GetValue("_General_FUNCTIONS_2"))
            {
                IsExpanded = true
            };
            codeSnippets.Add(funcMainNode);

            // The six section builders are called in this order and each adds into funcMainNode,
            // which fixes the order of the sections under FUNCTIONS.
            AddBlockItemsForPublishToExternalSystems(funcMainNode);
            AddBlockItemsForObdenixBox(funcMainNode);
            AddBlockItemsForVisualization(funcMainNode);
            AddBlockItemsForCustomFunctions(funcMainNode);
            AddBlockItemsForExtensionFunctions(funcMainNode);
            AddBlockItemsForTimerScripts(funcMainNode);
        }

        /// <summary>
        /// Like FUNCTIONS, the block BASICS node is added before it is filled and is always
        /// present.
        /// </summary>
        public void AddBlockItemsForMainBasics(ObservableCollection<SnippetNodeItem> codeSnippets)
        {
            var basicsMainNode = new BlockFirstLevelSnippetNodeItem(ResourcesHelper.GetValue("_General_BASICS"))
            {
                IsExpanded = true
            };
            codeSnippets.Add(basicsMainNode);
            // The eleven section builders run in this order and each adds into basicsMainNode, so
            // their order is the order of the sections under BASICS.
            AddBlockItemsForLocalVariablesNode(basicsMainNode);
            AddBlockItemsForLocicNode(basicsMainNode);
            AddBlockItemsForLoopsNode(basicsMainNode);
            AddBlockItemsForMathNode(basicsMainNode);
            AddBlockItemsForTextNode(basicsMainNode);
            AddBlockItemsForDateNode(basicsMainNode);
            AddBlockItemsForColorVisiblityNode(basicsMainNode);
            AddBlockItemsForJsonNode(basicsMainNode);
            AddBlockItemsForMetadataNetworkNode(basicsMainNode);
            AddBlockItemsForReturnAndCommentNode(basicsMainNode);
            AddBlockItemsForReturnErrorHandling(basicsMainNode);
        }
    }
}
