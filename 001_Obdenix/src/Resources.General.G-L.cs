/*
 * Exposes one alphabetical slice of localized text as static read-only string properties on the
 * partial Resources class. Each getter forwards to ResourceManager.GetString, passing a key
 * spelled the same as the property and the shared resourceCulture, so the returned text depends on
 * that culture and on which resource sets exist at run time. The getters keep no state, cache
 * nothing themselves and have no required call order. A key missing from every culture in the
 * fallback chain yields null rather than an exception, so callers that display or format the
 * result must allow for that.
 */
namespace Obdenix {
    public partial class Resources {

        #region Generated Resource Properties

        /// <summary>
        /// The key passed below matches this property's name exactly. Renaming the property without
        /// renaming the resource entry, or the reverse, leaves the getter returning null. The _1
        /// suffix makes this a separate entry from any key without it, and the lookup does not
        /// strip suffixes.
        /// </summary>
        public static string _General_GetRow_1
        {
            // Only a getter is declared, so callers cannot replace the text. To change what is
            // shown, edit the entry in the resource file for each culture.
            get {
                // When resourceCulture is null, ResourceManager uses the calling thread's
                // CurrentUICulture. For example, with a UI culture of de-DE it tries the de-DE
                // set, then de, then the neutral set, and returns the first match it finds.
                return ResourceManager.GetString("_General_GetRow_1", resourceCulture);
            }
        }

        /// <summary>
        /// This key and _General_GetRowNumber_1 are two independent entries. A culture's resource
        /// file that defines only one of them serves the other from a parent culture.
        /// </summary>
        public static string _General_GetRowNumber
        {
            get {
                // Each read repeats the lookup. ResourceManager keeps loaded resource sets after
                // first use, so later reads do a name lookup instead of reloading the file.
                return ResourceManager.GetString("_General_GetRowNumber", resourceCulture);
            }
        }

        public static string _General_GetRowNumber_1
        {
            get {
                // If a specific culture lacks this key but the neutral set has it, the neutral
                // text comes back. A partly translated culture therefore shows mixed languages
                // instead of nulls.
                return ResourceManager.GetString("_General_GetRowNumber_1", resourceCulture);
            }
        }

        /// <summary>
        /// Same pattern as its neighbours: a static property with no backing field, evaluated on
        /// every access.
        /// </summary>
        public static string _General_GetScreenCount
        {
            get {
                // Null is returned only when no set in the fallback chain defines the key. If no
                // resource set can be located at all, GetString throws
                // MissingManifestResourceException.
                return ResourceManager.GetString("_General_GetScreenCount", resourceCulture);
            }
        }

        public static string _General_GetSourceIndex
        {
            get {
                // GetString throws InvalidOperationException when the entry stored under this key
                // is not a string. Entries fetched through these getters must therefore be string
                // resources.
                return ResourceManager.GetString("_General_GetSourceIndex", resourceCulture);
            }
        }

        /// <summary>
        /// The trailing underscore is part of the key. The lookup matches characters exactly and is
        /// case-sensitive unless the manager's IgnoreCase is set.
        /// </summary>
        public static string _General_GetsTheCurrentViewIndexForTheControl_
        {
            get {
                // With default case-sensitive matching, a resource named with different
                // capitalisation from this literal is not found, and the result is null.
                return ResourceManager.GetString("_General_GetsTheCurrentViewIndexForTheControl_", resourceCulture);
            }
        }

        /// <summary>
        /// The name ends partway through a word. It is used as it stands, and the resource entry
        /// must carry that same ending for the lookup to succeed.
        /// </summary>
        public static string _General_GetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree
        {
            get {
                // Because the key literal and the property name match, a search for either finds
                // both places that must change together.
                return ResourceManager.GetString("_General_GetsThePropertyValueOfTheSpecifiedControlInTheSpecifiedScree", resourceCulture);
            }
        }

        /// <summary>
        /// Returns text only. The getter does no selection or control lookup of its own.
        /// </summary>
        public static string _General_GetsTheSelectedControl_
        {
            get {
                // The result depends on resourceCulture at the moment of the call. Reading it
                // before and after a culture change can give different strings.
                return ResourceManager.GetString("_General_GetsTheSelectedControl_", resourceCulture);
            }
        }

        /// <summary>
        /// Like the earlier long key, this one ends mid-word, and the literal below must stay
        /// character-for-character equal to the resource entry's name.
        /// </summary>
        public static string _General_GetsTheSelectedPropertyValueOfTheSpecifiedControlInTheSpecif
        {
            get {
                // A misspelling in this literal is not caught at compile time. It shows up only as
                // a null result at run time.
                return ResourceManager.GetString("_General_GetsTheSelectedPropertyValueOfTheSpecifiedControlInTheSpecif", resourceCulture);
            }
        }

        /// <summary>
        /// The property is static, so no Resources instance is needed, and every caller shares the
        /// same culture setting.
        /// </summary>
        public static string _General_GetsTheVariableValue_
        {
            get {
                // A null result passed to code that dereferences it, for example by calling
                // Length, throws NullReferenceException at the caller, not here.
                return ResourceManager.GetString("_General_GetsTheVariableValue_", resourceCulture);
            }
        }

        /// <summary>
        /// This key and the next four share one prefix, but each is a separate entry. A translation
        /// added for one does not supply the others.
        /// </summary>
        public static string _General_GetStringColumnInListItemOnEdgeBox_ID_ToolTip
        {
            get {
                // The _ToolTip suffix is part of the key. Its text lives in its own entry and can
                // fall back to a different culture than the matching _Text entry.
                return ResourceManager.GetString("_General_GetStringColumnInListItemOnEdgeBox_ID_ToolTip", resourceCulture);
            }
        }

        /// <summary>
        /// Fetched independently of the _ID tooltip. Both lookups use the same resourceCulture
        /// value read at the time of each call.
        /// </summary>
        public static string _General_GetStringColumnInListItemOnEdgeBox_Name_ToolTip
        {
            get {
                // Two reads in a row can straddle a culture change, so a label and its tooltip
                // fetched separately may come from different cultures.
                return ResourceManager.GetString("_General_GetStringColumnInListItemOnEdgeBox_Name_ToolTip", resourceCulture);
            }
        }

        /// <summary>
        /// Same structure as the tooltip getters around it. Only the key literal differs.
        /// </summary>
        public static string _General_GetStringColumnInListItemOnEdgeBox_Text
        {
            get {
                // Returns the _Text entry itself, not its tooltip, which has its own key two
                // properties below.
                return ResourceManager.GetString("_General_GetStringColumnInListItemOnEdgeBox_Text", resourceCulture);
            }
        }

        /// <summary>
        /// Combines the _Text and _ToolTip suffixes. This is a distinct key from both the entry
        /// above and the shorter _ToolTip key below.
        /// </summary>
        public static string _General_GetStringColumnInListItemOnEdgeBox_Text_ToolTip
        {
            get {
                return ResourceManager.GetString("_General_GetStringColumnInListItemOnEdgeBox_Text_ToolTip", resourceCulture);
            }
        }

        /// <summary>
        /// The shortest key in this group. It does not act as a fallback for the longer _ToolTip
        /// keys, because ResourceManager falls back across cultures, not across names.
        /// </summary>
        public static string _General_GetStringColumnInListItemOnEdgeBox_ToolTip
        {
            get {
                return ResourceManager.GetString("_General_GetStringColumnInListItemOnEdgeBox_ToolTip", resourceCulture);
            }
        }

        /// <summary>
        /// Returns localized text only. Nothing about lists is computed here.
        /// </summary>
        public static string _General_GetStringColumnInTheSpecifiedList_
        {
            get {
                return ResourceManager.GetString("_General_GetStringColumnInTheSpecifiedList_", resourceCulture);
            }
        }

        /// <summary>
        /// The string is returned unformatted. If callers pass it to string.Format and the key is
        /// missing, Format receives a null format and throws ArgumentNullException.
        /// </summary>
        public static string _General_GetStringParameter_0_
        {
            get {
                // Reads the same resourceCulture as every other getter in this partial class, so
                // all of them change language together.
                return ResourceManager.GetString("_General_GetStringParameter_0_", resourceCulture);
            }
        }

        /// <summary>
        /// A plain lookup with no arguments.
        /// </summary>
        public static string _General_GetStringValue
        {
            get {
                return ResourceManager.GetString("_General_GetStringValue", resourceCulture);
            }
        }

        /// <summary>
        /// The trailing underscore separates this key from any similarly named entry without it.
        /// </summary>
        public static string _General_GetStringVariable_
        {
            get {
                return ResourceManager.GetString("_General_GetStringVariable_", resourceCulture);
            }
        }

        /// <summary>
        /// Text only. No substring is taken by this getter.
        /// </summary>
        public static string _General_GetSubstringFrom
        {
            get {
                return ResourceManager.GetString("_General_GetSubstringFrom", resourceCulture);
            }
        }

        /// <summary>
        /// This key and the ForColumnIndex key below are looked up separately, and either can be
        /// present without the other.
        /// </summary>
        public static string _General_GetTableCellText_
        {
            get {
                return ResourceManager.GetString("_General_GetTableCellText_", resourceCulture);
            }
        }

        /// <summary>
        /// Same lookup pattern. The result can be null if the entry exists in no culture.
        /// </summary>
        public static string _General_GetTableCellTextForColumnIndex
        {
            get {
                return ResourceManager.GetString("_General_GetTableCellTextForColumnIndex", resourceCulture);
            }
        }

        /// <summary>
        /// One of many Get-prefixed keys in this region. They are ordered by name, which does not
        /// affect lookup.
        /// </summary>
        public static string _General_GetTargetIndex
        {
            get {
                return ResourceManager.GetString("_General_GetTargetIndex", resourceCulture);
            }
        }

        /// <summary>
        /// A short key. Any mismatch, such as a trailing underscore, would miss the entry.
        /// </summary>
        public static string _General_GetText
        {
            get {
                return ResourceManager.GetString("_General_GetText", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the entry as stored, including any punctuation the translation contains.
        /// </summary>
        public static string _General_GetTheIndexOfTheCurrentItem_
        {
            get {
                return ResourceManager.GetString("_General_GetTheIndexOfTheCurrentItem_", resourceCulture);
            }
        }

        /// <summary>
        /// The name is used as it stands. The entry in each resource file must be spelled the same
        /// way.
        /// </summary>
        public static string _General_GetTheRowIndexOfAnValueInTheList_
        {
            get {
                return ResourceManager.GetString("_General_GetTheRowIndexOfAnValueInTheList_", resourceCulture);
            }
        }

        public static string _General_GetTheSpecifiedListElement_
        {
            get {
                return ResourceManager.GetString("_General_GetTheSpecifiedListElement_", resourceCulture);
            }
        }

        /// <summary>
        /// The Element key above and this Item key are two separate entries, even though their
        /// names differ only in the last word.
        /// </summary>
        public static string _General_GetTheSpecifiedListItem_
        {
            get {
                return ResourceManager.GetString("_General_GetTheSpecifiedListItem_", resourceCulture);
            }
        }

        /// <summary>
        /// No date or time value is produced here. This getter only supplies text.
        /// </summary>
        public static string _General_GetTimestamp
        {
            get {
                return ResourceManager.GetString("_General_GetTimestamp", resourceCulture);
            }
        }

        /// <summary>
        /// The base text for this entry. Its tooltip is the next property, under its own key.
        /// </summary>
        public static string _General_GetUSBTextInput
        {
            get {
                return ResourceManager.GetString("_General_GetUSBTextInput", resourceCulture);
            }
        }

        /// <summary>
        /// Pairs with the property above. A caller that shows both performs two lookups.
        /// </summary>
        public static string _General_GetUSBTextInput_ToolTip
        {
            get {
                return ResourceManager.GetString("_General_GetUSBTextInput_ToolTip", resourceCulture);
            }
        }

        /// <summary>
        /// A minimal lookup. GetValueFromPath below is a longer, separate key.
        /// </summary>
        public static string _General_GetValue
        {
            get {
                return ResourceManager.GetString("_General_GetValue", resourceCulture);
            }
        }

        /// <summary>
        /// Text only. No path is parsed.
        /// </summary>
        public static string _General_GetValueFromPath
        {
            get {
                return ResourceManager.GetString("_General_GetValueFromPath", resourceCulture);
            }
        }

        /// <summary>
        /// This getter reads _General_GetVariable, and the next reads a key ending in _Tooltip.
        /// </summary>
        public static string _General_GetVariable
        {
            get {
                return ResourceManager.GetString("_General_GetVariable", resourceCulture);
            }
        }

        /// <summary>
        /// This suffix is spelled Tooltip with a lowercase t, unlike the _ToolTip keys elsewhere.
        /// With case-sensitive lookup, the resource entry must use this exact spelling.
        /// </summary>
        public static string _General_GetVariable_Tooltip
        {
            get {
                return ResourceManager.GetString("_General_GetVariable_Tooltip", resourceCulture);
            }
        }

        /// <summary>
        /// A separate key from _General_GetVariable, despite the shared prefix.
        /// </summary>
        public static string _General_GetVariableBlock
        {
            get {
                return ResourceManager.GetString("_General_GetVariableBlock", resourceCulture);
            }
        }

        /// <summary>
        /// Returns text. No visibility state is read.
        /// </summary>
        public static string _General_GetVisibilityValue_
        {
            get {
                return ResourceManager.GetString("_General_GetVisibilityValue_", resourceCulture);
            }
        }

        /// <summary>
        /// The getter returns a string and performs no network query.
        /// </summary>
        public static string _General_GetWiFiIPAddress
        {
            get {
                return ResourceManager.GetString("_General_GetWiFiIPAddress", resourceCulture);
            }
        }

        /// <summary>
        /// A short key. The returned text comes from the resource file for the active culture.
        /// </summary>
        public static string _General_GHz
        {
            get {
                return ResourceManager.GetString("_General_GHz", resourceCulture);
            }
        }

        /// <summary>
        /// The singular and plural forms use two keys, _General_GlobalEvent and
        /// _General_GlobalEvents, and each needs its own translation.
        /// </summary>
        public static string _General_GlobalEvent
        {
            get {
                return ResourceManager.GetString("_General_GlobalEvent", resourceCulture);
            }
        }

        public static string _General_GlobalEvents
        {
            get {
                return ResourceManager.GetString("_General_GlobalEvents", resourceCulture);
            }
        }

        /// <summary>
        /// The name is used as it stands. The lookup is the same as for every other key.
        /// </summary>
        public static string _General_GoogleDocs
        {
            get {
                return ResourceManager.GetString("_General_GoogleDocs", resourceCulture);
            }
        }

        public static string _General_GoToMaster
        {
            get {
                return ResourceManager.GetString("_General_GoToMaster", resourceCulture);
            }
        }

        /// <summary>
        /// Returns localized text. No color value is created here.
        /// </summary>
        public static string _General_Green
        {
            get {
                return ResourceManager.GetString("_General_Green", resourceCulture);
            }
        }

        public static string _General_Group
        {
            get {
                return ResourceManager.GetString("_General_Group", resourceCulture);
            }
        }

        /// <summary>
        /// The 0 is part of the key and makes it distinct from _General_Group above.
        /// </summary>
        public static string _General_Group0
        {
            get {
                return ResourceManager.GetString("_General_Group0", resourceCulture);
            }
        }

        public static string _General_GroupKey
        {
            get {
                return ResourceManager.GetString("_General_GroupKey", resourceCulture);
            }
        }

        public static string _General_GroupName
        {
            get {
                return ResourceManager.GetString("_General_GroupName", resourceCulture);
            }
        }

        /// <summary>
        /// This getter performs no validation. It only returns the stored text for the caller to
        /// show.
        /// </summary>
        public static string _General_GroupNameNotValid
        {
            get {
                return ResourceManager.GetString("_General_GroupNameNotValid", resourceCulture);
            }
        }

        public static string _General_Hardware
        {
            get {
                return ResourceManager.GetString("_General_Hardware", resourceCulture);
            }
        }

        /// <summary>
        /// Header and HeaderFont are independent entries.
        /// </summary>
        public static string _General_Header
        {
            get {
                return ResourceManager.GetString("_General_Header", resourceCulture);
            }
        }

        public static string _General_HeaderFont
        {
            get {
                return ResourceManager.GetString("_General_HeaderFont", resourceCulture);
            }
        }

        /// <summary>
        /// Returns text, not a number. Callers wanting a numeric height must obtain it elsewhere.
        /// </summary>
        public static string _General_Height
        {
            get {
                return ResourceManager.GetString("_General_Height", resourceCulture);
            }
        }

        public static string _General_HelpCenter
        {
            get {
                return ResourceManager.GetString("_General_HelpCenter", resourceCulture);
            }
        }

        public static string _General_Hexagon
        {
            get {
                return ResourceManager.GetString("_General_Hexagon", resourceCulture);
            }
        }

        public static string _General_Hide
        {
            get {
                return ResourceManager.GetString("_General_Hide", resourceCulture);
            }
        }

        /// <summary>
        /// The underscore inside the name is part of the key literal and must match the resource
        /// entry.
        /// </summary>
        public static string _General_Hide_Unhide
        {
            get {
                return ResourceManager.GetString("_General_Hide_Unhide", resourceCulture);
            }
        }

        public static string _General_HideLoadingScreen
        {
            get {
                return ResourceManager.GetString("_General_HideLoadingScreen", resourceCulture);
            }
        }

        public static string _General_High
        {
            get {
                return ResourceManager.GetString("_General_High", resourceCulture);
            }
        }

        /// <summary>
        /// The base key for the longer entry that follows it.
        /// </summary>
        public static string _General_HighBindingColumn
        {
            get {
                return ResourceManager.GetString("_General_HighBindingColumn", resourceCulture);
            }
        }

        /// <summary>
        /// The _0_ and _1_ segments are part of the key. The getter does no substitution, so any
        /// formatting happens where the string is used.
        /// </summary>
        public static string _General_HighBindingColumnPropertyOfThe_0_Series_1_IsNotValid_
        {
            get {
                return ResourceManager.GetString("_General_HighBindingColumnPropertyOfThe_0_Series_1_IsNotValid_", resourceCulture);
            }
        }

        public static string _General_Horizontal
        {
            get {
                return ResourceManager.GetString("_General_Horizontal", resourceCulture);
            }
        }

        public static string _General_HorizontalScroll
        {
            get {
                return ResourceManager.GetString("_General_HorizontalScroll", resourceCulture);
            }
        }

        /// <summary>
        /// Text only. No movement or animation is triggered by reading it.
        /// </summary>
        public static string _General_HorizontalShake
        {
            get {
                return ResourceManager.GetString("_General_HorizontalShake", resourceCulture);
            }
        }

        public static string _General_Hour
        {
            get {
                return ResourceManager.GetString("_General_Hour", resourceCulture);
            }
        }

        public static string _General_HTMLCode
        {
            get {
                return ResourceManager.GetString("_General_HTMLCode", resourceCulture);
            }
        }

        /// <summary>
        /// _General_Http, _General_Http_Call and _General_Http_Call_WithReturn are three separate
        /// entries.
        /// </summary>
        public static string _General_Http
        {
            get {
                return ResourceManager.GetString("_General_Http", resourceCulture);
            }
        }

        public static string _General_Http_Call
        {
            get {
                return ResourceManager.GetString("_General_Http_Call", resourceCulture);
            }
        }

        public static string _General_Http_Call_WithReturn
        {
            get {
                return ResourceManager.GetString("_General_Http_Call_WithReturn", resourceCulture);
            }
        }

        /// <summary>
        /// This property and those after it through the template key are named after their resource
        /// keys. Each returns whatever string the entry holds, as a string, not a Uri.
        /// </summary>
        public static string _General_Https_help_obdenix_com_
        {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_", resourceCulture);
            }
        }

        /// <summary>
        /// A caller that builds a Uri from this value gets UriFormatException from the Uri
        /// constructor if a translation is malformed, and ArgumentNullException if the key is
        /// missing.
        /// </summary>
        public static string _General_Https_help_obdenix_com_data_sources_en_obdenix_data_sour
        {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_data_sources_en_obdenix_data_sour", resourceCulture);
            }
        }

        public static string _General_Https_help_obdenix_com_data_sources_OPCUA_en_opc_ua_html
        {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_data_sources_OPCUA_en_opc_ua_html", resourceCulture);
            }
        }

        public static string _General_Https_help_obdenix_com_dataflows_01_en_getting_started_htm
        {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_dataflows_01_en_getting_started_htm", resourceCulture);
            }
        }

        /// <summary>
        /// The trailing _1 is part of the key, so it must appear in the entry's name for every
        /// culture that overrides it.
        /// </summary>
        public static string _General_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha_1
        {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_dataflows_10_en_adding_deleting_cha_1", resourceCulture);
            }
        }

        public static string _General_Https_help_obdenix_com_dataflows_60_en_restrict_rows_html
        {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_dataflows_60_en_restrict_rows_html", resourceCulture);
            }
        }

        /// <summary>
        /// Like its neighbours, this key can be overridden per culture, so callers can receive
        /// different text for different UI languages.
        /// </summary>
        public static string _General_Https_help_obdenix_com_en_
        {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_en_", resourceCulture);
            }
        }

        public static string _General_Https_help_obdenix_com_misc_en_flows_html
        {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_misc_en_flows_html", resourceCulture);
            }
        }

        public static string _General_Https_help_obdenix_com_misc_en_reloadflows_html
        {
            get {
                return ResourceManager.GetString("_General_Https_help_obdenix_com_misc_en_reloadflows_html", resourceCulture);
            }
        }

        public static string _General_Https_obdenix_com_en_
        {
            get {
                return ResourceManager.GetString("_General_Https_obdenix_com_en_", resourceCulture);
            }
        }

        public static string _General_Https_obdenix_com_en_obdenix_edge_
        {
            get {
                return ResourceManager.GetString("_General_Https_obdenix_com_en_obdenix_edge_", resourceCulture);
            }
        }

        /// <summary>
        /// The last of the consecutive Https-prefixed keys. Its lookup is identical in form to
        /// theirs.
        /// </summary>
        public static string _General_Https_obdenix_rocks_designer_templates_en
        {
            get {
                return ResourceManager.GetString("_General_Https_obdenix_rocks_designer_templates_en", resourceCulture);
            }
        }

        /// <summary>
        /// Singular here, plural in the next property. Each key is looked up independently.
        /// </summary>
        public static string _General_Hubflow
        {
            get {
                return ResourceManager.GetString("_General_Hubflow", resourceCulture);
            }
        }

        public static string _General_Hubflows
        {
            get {
                return ResourceManager.GetString("_General_Hubflows", resourceCulture);
            }
        }

        public static string _General_Icon
        {
            get {
                return ResourceManager.GetString("_General_Icon", resourceCulture);
            }
        }

        public static string _General_IconColor
        {
            get {
                return ResourceManager.GetString("_General_IconColor", resourceCulture);
            }
        }

        /// <summary>
        /// Returns text. No icon is loaded from resources by this getter.
        /// </summary>
        public static string _General_IconFromResources
        {
            get {
                return ResourceManager.GetString("_General_IconFromResources", resourceCulture);
            }
        }

        public static string _General_ID
        {
            get {
                return ResourceManager.GetString("_General_ID", resourceCulture);
            }
        }

        public static string _General_Identifier
        {
            get {
                return ResourceManager.GetString("_General_Identifier", resourceCulture);
            }
        }

        /// <summary>
        /// The text is returned for display, and the getter throws nothing on its own account.
        /// </summary>
        public static string _General_IdentifierIsNotDefined_
        {
            get {
                return ResourceManager.GetString("_General_IdentifierIsNotDefined_", resourceCulture);
            }
        }

        public static string _General_If
        {
            get {
                return ResourceManager.GetString("_General_If", resourceCulture);
            }
        }

        /// <summary>
        /// _General_If and _General_If_1 are distinct keys, and a culture may translate one without
        /// the other.
        /// </summary>
        public static string _General_If_1
        {
            get {
                return ResourceManager.GetString("_General_If_1", resourceCulture);
            }
        }

        public static string _General_IfAValueIsTrue_ThenDoSomeStatements_
        {
            get {
                return ResourceManager.GetString("_General_IfAValueIsTrue_ThenDoSomeStatements_", resourceCulture);
            }
        }

        /// <summary>
        /// The name ends partway through a word, and the _1 variant below repeats that ending. The
        /// two literals differ only in the suffix.
        /// </summary>
        public static string _General_IfAValueIsTrue_ThenDoTheFirstBlockOfStatements_Otherwise_DoT
        {
            get {
                return ResourceManager.GetString("_General_IfAValueIsTrue_ThenDoTheFirstBlockOfStatements_Otherwise_DoT", resourceCulture);
            }
        }

        /// <summary>
        /// Because the key differs from the one above only by _1, a copy-paste slip that drops the
        /// suffix would silently return the other entry's text.
        /// </summary>
        public static string _General_IfAValueIsTrue_ThenDoTheFirstBlockOfStatements_Otherwise_DoT_1
        {
            get {
                return ResourceManager.GetString("_General_IfAValueIsTrue_ThenDoTheFirstBlockOfStatements_Otherwise_DoT_1", resourceCulture);
            }
        }

        /// <summary>
        /// Returns explanatory text only. No data source state is checked here.
        /// </summary>
        public static string _General_IfDatasourceEnabledIsFalse_TheDatasourceWillNotBeReloaded_
        {
            get {
                return ResourceManager.GetString("_General_IfDatasourceEnabledIsFalse_TheDatasourceWillNotBeReloaded_", resourceCulture);
            }
        }

        public static string _General_IfElse
        {
            get {
                return ResourceManager.GetString("_General_IfElse", resourceCulture);
            }
        }

        public static string _General_Image
        {
            get {
                return ResourceManager.GetString("_General_Image", resourceCulture);
            }
        }

        public static string _General_Import
        {
            get {
                return ResourceManager.GetString("_General_Import", resourceCulture);
            }
        }

        public static string _General_In
        {
            get {
                return ResourceManager.GetString("_General_In", resourceCulture);
            }
        }

        /// <summary>
        /// These In-prefixed list keys are separate entries. Each culture needs its own translation
        /// of each one, or falls back.
        /// </summary>
        public static string _General_InBacnetList
        {
            get {
                return ResourceManager.GetString("_General_InBacnetList", resourceCulture);
            }
        }

        public static string _General_InBooleanColumn
        {
            get {
                return ResourceManager.GetString("_General_InBooleanColumn", resourceCulture);
            }
        }

        public static string _General_InColumn
        {
            get {
                return ResourceManager.GetString("_General_InColumn", resourceCulture);
            }
        }

        public static string _General_IncreaseNumberVariable
        {
            get {
                return ResourceManager.GetString("_General_IncreaseNumberVariable", resourceCulture);
            }
        }

        public static string _General_Increment
        {
            get {
                return ResourceManager.GetString("_General_Increment", resourceCulture);
            }
        }

        public static string _General_IncrementANumberAndReturnTheFinalValue_
        {
            get {
                return ResourceManager.GetString("_General_IncrementANumberAndReturnTheFinalValue_", resourceCulture);
            }
        }

        public static string _General_IncrementOrDecrementANumberAndReturnTheFinalValue_
        {
            get {
                return ResourceManager.GetString("_General_IncrementOrDecrementANumberAndReturnTheFinalValue_", resourceCulture);
            }
        }

        public static string _General_Index
        {
            get {
                return ResourceManager.GetString("_General_Index", resourceCulture);
            }
        }

        public static string _General_IndexOf
        {
            get {
                return ResourceManager.GetString("_General_IndexOf", resourceCulture);
            }
        }

        public static string _General_IndexOf_ToolTip
        {
            get {
                return ResourceManager.GetString("_General_IndexOf_ToolTip", resourceCulture);
            }
        }

        public static string _General_InHubList
        {
            get {
                return ResourceManager.GetString("_General_InHubList", resourceCulture);
            }
        }

        public static string _General_InitializingDeviceUpdate_
        {
            get {
                return ResourceManager.GetString("_General_InitializingDeviceUpdate_", resourceCulture);
            }
        }

        public static string _General_InList
        {
            get {
                return ResourceManager.GetString("_General_InList", resourceCulture);
            }
        }

        /// <summary>
        /// The _0_ in the name is part of the key. Any placeholder in the text is left for the
        /// caller to fill.
        /// </summary>
        public static string _General_InList_0_RemoveItemAtIndex
        {
            get {
                return ResourceManager.GetString("_General_InList_0_RemoveItemAtIndex", resourceCulture);
            }
        }

        public static string _General_InMQTTList
        {
            get {
                return ResourceManager.GetString("_General_InMQTTList", resourceCulture);
            }
        }

        public static string _General_InNumberColumn
        {
            get {
                return ResourceManager.GetString("_General_InNumberColumn", resourceCulture);
            }
        }

        /// <summary>
        /// Two numbered segments appear in the key. The text comes back unformatted, as with the
        /// other numbered keys.
        /// </summary>
        public static string _General_InParameterDataFlowGet_0_1_
        {
            get {
                return ResourceManager.GetString("_General_InParameterDataFlowGet_0_1_", resourceCulture);
            }
        }

        public static string _General_InParameterItemGet_0_Column
        {
            get {
                return ResourceManager.GetString("_General_InParameterItemGet_0_Column", resourceCulture);
            }
        }

        public static string _General_Input
        {
            get {
                return ResourceManager.GetString("_General_Input", resourceCulture);
            }
        }

        public static string _General_InputFormat
        {
            get {
                return ResourceManager.GetString("_General_InputFormat", resourceCulture);
            }
        }

        public static string _General_InputFormats
        {
            get {
                return ResourceManager.GetString("_General_InputFormats", resourceCulture);
            }
        }

        public static string _General_InputType
        {
            get {
                return ResourceManager.GetString("_General_InputType", resourceCulture);
            }
        }

        public static string _General_InScreen
        {
            get {
                return ResourceManager.GetString("_General_InScreen", resourceCulture);
            }
        }

        public static string _General_InsertItemAtIndex
        {
            get {
                return ResourceManager.GetString("_General_InsertItemAtIndex", resourceCulture);
            }
        }

        public static string _General_InsertItemToSelectedList_
        {
            get {
                return ResourceManager.GetString("_General_InsertItemToSelectedList_", resourceCulture);
            }
        }

        public static string _General_InSharepointList
        {
            get {
                return ResourceManager.GetString("_General_InSharepointList", resourceCulture);
            }
        }

        public static string _General_Instance
        {
            get {
                return ResourceManager.GetString("_General_Instance", resourceCulture);
            }
        }

        public static string _General_InStringColumn
        {
            get {
                return ResourceManager.GetString("_General_InStringColumn", resourceCulture);
            }
        }

        public static string _General_Int
        {
            get {
                return ResourceManager.GetString("_General_Int", resourceCulture);
            }
        }

        public static string _General_InTeamsList
        {
            get {
                return ResourceManager.GetString("_General_InTeamsList", resourceCulture);
            }
        }

        /// <summary>
        /// Error texts are only supplied here. Retrieving one does not raise or log an error.
        /// </summary>
        public static string _General_InternalError_AFunctionWithTheName_0_CouldNotBeFound_
        {
            get {
                return ResourceManager.GetString("_General_InternalError_AFunctionWithTheName_0_CouldNotBeFound_", resourceCulture);
            }
        }

        public static string _General_InternalError_CommunicationItemCollectionIsNull_
        {
            get {
                return ResourceManager.GetString("_General_InternalError_CommunicationItemCollectionIsNull_", resourceCulture);
            }
        }

        /// <summary>
        /// The name ends mid-word. The resource entry must use exactly this truncated name.
        /// </summary>
        public static string _General_InternalError_CouldNotFindSpecifiedNameInTheFunctionScriptsC
        {
            get {
                return ResourceManager.GetString("_General_InternalError_CouldNotFindSpecifiedNameInTheFunctionScriptsC", resourceCulture);
            }
        }

        public static string _General_InternalError_CouldNotSaveTheDataFormat_
        {
            get {
                return ResourceManager.GetString("_General_InternalError_CouldNotSaveTheDataFormat_", resourceCulture);
            }
        }

        /// <summary>
        /// The key contains Empt_ as spelled. Correcting the spelling in only one place would break
        /// the lookup.
        /// </summary>
        public static string _General_InternalError_TheFunctionNameIsEmpt_
        {
            get {
                return ResourceManager.GetString("_General_InternalError_TheFunctionNameIsEmpt_", resourceCulture);
            }
        }

        public static string _General_Interval
        {
            get {
                return ResourceManager.GetString("_General_Interval", resourceCulture);
            }
        }

        /// <summary>
        /// The trailing underscore after ms is part of the key.
        /// </summary>
        public static string _General_Interval_ms_
        {
            get {
                return ResourceManager.GetString("_General_Interval_ms_", resourceCulture);
            }
        }

        public static string _General_InText
        {
            get {
                return ResourceManager.GetString("_General_InText", resourceCulture);
            }
        }

        public static string _General_InToDoList
        {
            get {
                return ResourceManager.GetString("_General_InToDoList", resourceCulture);
            }
        }

        public static string _General_InvalidColor
        {
            get {
                return ResourceManager.GetString("_General_InvalidColor", resourceCulture);
            }
        }

        public static string _General_InvalidConnectionString_
        {
            get {
                return ResourceManager.GetString("_General_InvalidConnectionString_", resourceCulture);
            }
        }

        public static string _General_InvalidDataElementType_
        {
            get {
                return ResourceManager.GetString("_General_InvalidDataElementType_", resourceCulture);
            }
        }

        /// <summary>
        /// A long key ending in Yyyy_MM_. It must match the resource name exactly, including case.
        /// </summary>
        public static string _General_InvalidFormatForTheTimeIn_From_PleaseUseAFormatLike_Yyyy_MM_
        {
            get {
                return ResourceManager.GetString("_General_InvalidFormatForTheTimeIn_From_PleaseUseAFormatLike_Yyyy_MM_", resourceCulture);
            }
        }

        public static string _General_InvalidID_
        {
            get {
                return ResourceManager.GetString("_General_InvalidID_", resourceCulture);
            }
        }

        /// <summary>
        /// The capital R after the underscore is significant under default case-sensitive matching.
        /// </summary>
        public static string _General_InvalidMax_Rows_
        {
            get {
                return ResourceManager.GetString("_General_InvalidMax_Rows_", resourceCulture);
            }
        }

        /// <summary>
        /// The Maximum and Minimum keys below are separate. The getter does not compare or validate
        /// any values.
        /// </summary>
        public static string _General_InvalidMaximumValueForTheGaugeDiagram
        {
            get {
                return ResourceManager.GetString("_General_InvalidMaximumValueForTheGaugeDiagram", resourceCulture);
            }
        }

        public static string _General_InvalidMinimumValueForTheGaugeDiagram
        {
            get {
                return ResourceManager.GetString("_General_InvalidMinimumValueForTheGaugeDiagram", resourceCulture);
            }
        }

        public static string _General_InvalidName_
        {
            get {
                return ResourceManager.GetString("_General_InvalidName_", resourceCulture);
            }
        }

        public static string _General_InvalidPort_
        {
            get {
                return ResourceManager.GetString("_General_InvalidPort_", resourceCulture);
            }
        }

        public static string _General_InvalidQueueSize_
        {
            get {
                return ResourceManager.GetString("_General_InvalidQueueSize_", resourceCulture);
            }
        }

        /// <summary>
        /// A getter with no argument and no side effect.
        /// </summary>
        public static string _General_InvalidRefreshTime
        {
            get {
                return ResourceManager.GetString("_General_InvalidRefreshTime", resourceCulture);
            }
        }

        public static string _General_InvalidReloadInterval_
        {
            get {
                return ResourceManager.GetString("_General_InvalidReloadInterval_", resourceCulture);
            }
        }

        public static string _General_InvalidServer_
        {
            get {
                return ResourceManager.GetString("_General_InvalidServer_", resourceCulture);
            }
        }

        public static string _General_InvalidValueForTheGaugeDiagram
        {
            get {
                return ResourceManager.GetString("_General_InvalidValueForTheGaugeDiagram", resourceCulture);
            }
        }

        public static string _General_InVariableList
        {
            get {
                return ResourceManager.GetString("_General_InVariableList", resourceCulture);
            }
        }

        public static string _General_IPAddress
        {
            get {
                return ResourceManager.GetString("_General_IPAddress", resourceCulture);
            }
        }

        public static string _General_Is
        {
            get {
                return ResourceManager.GetString("_General_Is", resourceCulture);
            }
        }

        public static string _General_IsAuthorized
        {
            get {
                return ResourceManager.GetString("_General_IsAuthorized", resourceCulture);
            }
        }

        public static string _General_IsChecked
        {
            get {
                return ResourceManager.GetString("_General_IsChecked", resourceCulture);
            }
        }

        public static string _General_IsEmpty
        {
            get {
                return ResourceManager.GetString("_General_IsEmpty", resourceCulture);
            }
        }

        public static string _General_IsEnabled
        {
            get {
                return ResourceManager.GetString("_General_IsEnabled", resourceCulture);
            }
        }

        public static string _General_IsGradient
        {
            get {
                return ResourceManager.GetString("_General_IsGradient", resourceCulture);
            }
        }

        /// <summary>
        /// The _UsedForBar suffix makes this a separate entry from _General_IsGradient above.
        /// </summary>
        public static string _General_IsGradient_UsedForBar
        {
            get {
                return ResourceManager.GetString("_General_IsGradient_UsedForBar", resourceCulture);
            }
        }

        public static string _General_IsLoaded
        {
            get {
                return ResourceManager.GetString("_General_IsLoaded", resourceCulture);
            }
        }

        public static string _General_IsOn
        {
            get {
                return ResourceManager.GetString("_General_IsOn", resourceCulture);
            }
        }

        /// <summary>
        /// The name is used as it stands. Its key literal matches the property name like all the
        /// others.
        /// </summary>
        public static string _General_IstTimerAktiv
        {
            get {
                return ResourceManager.GetString("_General_IstTimerAktiv", resourceCulture);
            }
        }

        public static string _General_IsVisible
        {
            get {
                return ResourceManager.GetString("_General_IsVisible", resourceCulture);
            }
        }

        public static string _General_ItemsPerPage
        {
            get {
                return ResourceManager.GetString("_General_ItemsPerPage", resourceCulture);
            }
        }

        /// <summary>
        /// Returns text only. Nothing is executed or injected when it is read.
        /// </summary>
        public static string _General_JavaScriptInjection
        {
            get {
                return ResourceManager.GetString("_General_JavaScriptInjection", resourceCulture);
            }
        }

        public static string _General_Join
        {
            get {
                return ResourceManager.GetString("_General_Join", resourceCulture);
            }
        }

        public static string _General_KeepForAll
        {
            get {
                return ResourceManager.GetString("_General_KeepForAll", resourceCulture);
            }
        }

        /// <summary>
        /// A short key like _General_GHz. Both are looked up the same way.
        /// </summary>
        public static string _General_KHz
        {
            get {
                return ResourceManager.GetString("_General_KHz", resourceCulture);
            }
        }

        public static string _General_Label
        {
            get {
                return ResourceManager.GetString("_General_Label", resourceCulture);
            }
        }

        public static string _General_LabelFont
        {
            get {
                return ResourceManager.GetString("_General_LabelFont", resourceCulture);
            }
        }

        public static string _General_LabelFormat
        {
            get {
                return ResourceManager.GetString("_General_LabelFormat", resourceCulture);
            }
        }

        public static string _General_LabelPosition
        {
            get {
                return ResourceManager.GetString("_General_LabelPosition", resourceCulture);
            }
        }

        public static string _General_LabelRotationAngle
        {
            get {
                return ResourceManager.GetString("_General_LabelRotationAngle", resourceCulture);
            }
        }

        public static string _General_LabelWidth
        {
            get {
                return ResourceManager.GetString("_General_LabelWidth", resourceCulture);
            }
        }

        public static string _General_Landscape
        {
            get {
                return ResourceManager.GetString("_General_Landscape", resourceCulture);
            }
        }

        /// <summary>
        /// The trailing underscore closes the key. Without it, the lookup would target a different
        /// name.
        /// </summary>
        public static string _General_Landscape_flipped_
        {
            get {
                return ResourceManager.GetString("_General_Landscape_flipped_", resourceCulture);
            }
        }

        public static string _General_Language
        {
            get {
                return ResourceManager.GetString("_General_Language", resourceCulture);
            }
        }

        /// <summary>
        /// These four LanguageTag keys are each resolved under the current resourceCulture. What
        /// comes back depends on that culture, not on the tag in the property name.
        /// </summary>
        public static string _General_LanguageTag_DE
        {
            get {
                return ResourceManager.GetString("_General_LanguageTag_DE", resourceCulture);
            }
        }

        public static string _General_LanguageTag_EN
        {
            get {
                return ResourceManager.GetString("_General_LanguageTag_EN", resourceCulture);
            }
        }

        public static string _General_LanguageTag_ES
        {
            get {
                return ResourceManager.GetString("_General_LanguageTag_ES", resourceCulture);
            }
        }

        public static string _General_LanguageTag_FR
        {
            get {
                return ResourceManager.GetString("_General_LanguageTag_FR", resourceCulture);
            }
        }

        /// <summary>
        /// The text comes from resources and is fixed per culture. It does not reflect any runtime
        /// error.
        /// </summary>
        public static string _General_LastErrorMessage
        {
            get {
                return ResourceManager.GetString("_General_LastErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        /// IndexOf and LastIndexOf each have a _ToolTip companion key, giving four independent
        /// entries in all.
        /// </summary>
        public static string _General_LastIndexOf
        {
            get {
                return ResourceManager.GetString("_General_LastIndexOf", resourceCulture);
            }
        }

        public static string _General_LastIndexOf_ToolTip
        {
            get {
                return ResourceManager.GetString("_General_LastIndexOf_ToolTip", resourceCulture);
            }
        }

        public static string _General_LastMessage_Simple_
        {
            get {
                return ResourceManager.GetString("_General_LastMessage_Simple_", resourceCulture);
            }
        }

        public static string _General_LastRow
        {
            get {
                return ResourceManager.GetString("_General_LastRow", resourceCulture);
            }
        }

        public static string _General_Layout
        {
            get {
                return ResourceManager.GetString("_General_Layout", resourceCulture);
            }
        }

        /// <summary>
        /// Returns text only. Nothing is opened or fetched.
        /// </summary>
        public static string _General_LearnMoreAboutObdenixEdge_
        {
            get {
                return ResourceManager.GetString("_General_LearnMoreAboutObdenixEdge_", resourceCulture);
            }
        }

        public static string _General_Left
        {
            get {
                return ResourceManager.GetString("_General_Left", resourceCulture);
            }
        }

        public static string _General_Legend
        {
            get {
                return ResourceManager.GetString("_General_Legend", resourceCulture);
            }
        }

        public static string _General_LegendFont
        {
            get {
                return ResourceManager.GetString("_General_LegendFont", resourceCulture);
            }
        }

        public static string _General_LegendIcon
        {
            get {
                return ResourceManager.GetString("_General_LegendIcon", resourceCulture);
            }
        }

        public static string _General_Length
        {
            get {
                return ResourceManager.GetString("_General_Length", resourceCulture);
            }
        }

        /// <summary>
        /// Length and LengthOf are distinct keys with separate translations.
        /// </summary>
        public static string _General_LengthOf
        {
            get {
                return ResourceManager.GetString("_General_LengthOf", resourceCulture);
            }
        }

        public static string _General_License
        {
            get {
                return ResourceManager.GetString("_General_License", resourceCulture);
            }
        }

        public static string _General_Line
        {
            get {
                return ResourceManager.GetString("_General_Line", resourceCulture);
            }
        }

        public static string _General_LinearGauge
        {
            get {
                return ResourceManager.GetString("_General_LinearGauge", resourceCulture);
            }
        }

        public static string _General_LineChart
        {
            get {
                return ResourceManager.GetString("_General_LineChart", resourceCulture);
            }
        }

        public static string _General_LineColor
        {
            get {
                return ResourceManager.GetString("_General_LineColor", resourceCulture);
            }
        }

        public static string _General_LineSize
        {
            get {
                return ResourceManager.GetString("_General_LineSize", resourceCulture);
            }
        }

        public static string _General_LineThickness
        {
            get {
                return ResourceManager.GetString("_General_LineThickness", resourceCulture);
            }
        }

        /// <summary>
        /// The last property in this region. It reads _General_List with the same culture as every
        /// getter above.
        /// </summary>
        public static string _General_List
        {
            get {
                return ResourceManager.GetString("_General_List", resourceCulture);
            }
        }

        #endregion
    }
}
