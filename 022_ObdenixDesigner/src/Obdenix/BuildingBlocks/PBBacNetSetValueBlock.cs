/*
 * Builds a statement block that writes a value to a BACnet object and generates
 * data.<source>.setvalue('<type>',<instance>,<value>). The data source dropdown lists the data
 * elements of BACnet list type. The type dropdown is filled from the fifth entry of each object's
 * collection, with duplicates removed and a space inserted between each lowercase letter and a
 * following uppercase letter. _map links these display names back to the raw strings. It is filled
 * in the constructor, rebuilt on every data source change and read at code generation so that the
 * raw name is emitted.
 */
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.BuildingBlocks;
using Obdenix.Designer.DataModels;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obdenix.BuildingBlocks
{
    [BlockDescription("Changes the value of a BACnet device", "Statement", "BACNET_TYPE:ENUM();INSTANCE_OFF_TYPE:NUMBER;VALUE:STRING", "BACNET_TYPE is the Type of the BacNetListElementInfo",
        "<block type=\"pb_bacnet_setvalue\"> <field name=\"DATASOURCE\">MyBacNet</field> <field name=\"BACNET_TYPE\">Analog Input</field> <value name=\"INSTANCE_OFF_TYPE\"> <block type=\"math_number\"> <field name=\"NUM\">0</field> </block> </value> <value name=\"VALUE\"> <block type=\"text_2\"> <field name=\"TEXT\">12</field> </block> </value></block>")]
    [TypeName("pb_bacnet_setvalue")]
    public class PBBacNetSetValueBlock : Block
    {
        /// <summary>
        /// Maps a display name to its raw name, for example "Analog Input" to "AnalogInput". While
        /// it is empty, GenerateCode returns a comment instead of a call.
        /// </summary>
        private Dictionary<string, string> _map = new Dictionary<string, string>();

        public PBBacNetSetValueBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            string[] wordList = DataHelper.GetDataElementNamesOfType<BacNetListElementInfo>();

            if (wordList == null || wordList.Length == 0)
            {
                SetIsValid(false);
            }

            // The dropdown is created even when wordList is null or empty; the block has then
            // already been marked invalid.
            FieldDropdown datasourceDropwdowns = new FieldDropdown(wordList);
            datasourceDropwdowns.Control.SelectionChanged += OnDatasourceFieldSelectionChanged;

            AppendDummyInput()
               .AppendField(Loc("_General_InBacnetList"))
               .AppendField(datasourceDropwdowns, "DATASOURCE");

            // Whatever the new dropdown holds right after creation decides the initial type list;
            // a null or empty value leaves dataElements null and the type list empty.
            var selectedList = GetFieldValue<string>("DATASOURCE");

            var dataElements = selectedList != null && !string.IsNullOrEmpty(selectedList) ? DataHelper.GetDataElementOfTypeByName<BacNetListElementInfo>(selectedList) as BacNetListElementInfo : null;


            string[] bacNetObject;

            var innerNames = new List<string>();

            // Objects are read only when the element's Value is an ObjectElementInfoCollection;
            // objects whose Value is not a DataElementInfoCollection are skipped.
            var entry = dataElements?.Value as ObjectElementInfoCollection;

            if (entry != null)
            {
                foreach (ObjectElementInfo obj in entry)
                {
                    var collection = obj.Value as DataElementInfoCollection;

                    if (collection != null)
                    {
                        // Position 4 of each object's collection is taken as the type name.
                        var innerName = collection[4] as StringElementInfo;

                        innerNames.Add(innerName.Value.ToString());
                    }
                }
            }

            // The type dropdown and _map are filled only when SelectedProperties is set; otherwise
            // the type dropdown starts with no options.
            if (dataElements?.SelectedProperties != null)
            {

                // Distinct removes repeated raw names, because ToDictionary throws on a duplicate
                // key.
                string[] words = innerNames.Distinct().ToArray();

                if (words.Length != 0)
                {
                    //First string who's split is the key(object name)
                    _map = words.
                        ToDictionary(word => Regex.Replace(word, "([a-z])([A-Z])", "$1 $2"), word => word);

                    //Array with the object names
                    bacNetObject = words.Select(word => Regex.Replace(word, "([a-z])([A-Z])", "$1 $2")).ToArray();
                }
                else
                {
                    bacNetObject = new string[0];
                }

            }
            else
            {
                bacNetObject = new string[0];
            }

            AppendDummyInput()
               .AppendField(Loc("_General_Type"))
               .AppendField(new FieldDropdown(bacNetObject), "BACNET_TYPE");

            AppendValueInput("INSTANCE_OFF_TYPE")
               .SetCheck("Number")
               .AppendField(Loc("_General_Instance"));

            AppendValueInput("VALUE")
                .SetCheck("String")
                .AppendField(Loc("_General_Value"));

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);

            SetToolTip(Loc("_General_PublishToBacnetDevice"));
        }

        /// <summary>
        /// Rebuilds _map and the type options from the newly selected source's ValueOfType, again
        /// taking position 4 of each object's collection, and replaces the options of the
        /// BACNET_TYPE dropdown.
        /// </summary>
        private void OnDatasourceFieldSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var dataElement = DataHelper.GetDataElementOfTypeByName<BacNetListElementInfo>(GetFieldValue<string>("DATASOURCE")) as BacNetListElementInfo;
            var innerBacnetNames = new List<string>();
            foreach (ObjectElementInfo name in dataElement!.ValueOfType)
            {
                var collection = name.Value as DataElementInfoCollection;

                innerBacnetNames.Add(collection![4].Value.ToString());
            }

            string[] words = innerBacnetNames.Distinct().ToArray();

            //First string who's split is the key(object name)
            _map = words.
                ToDictionary(word => Regex.Replace(word, "([a-z])([A-Z])", "$1 $2"), word => word);

            //Array with the object names
            var bacNetObject = words.Select(word => Regex.Replace(word, "([a-z])([A-Z])", "$1 $2")).
                ToArray();

            ((FieldDropdown)GetField("BACNET_TYPE")).SetOptions(bacNetObject);

        }


        public override CodeInfo GenerateCode()
        {
            UpdateAfterContentChange();

            //The DataSource name
            var source = GetFieldValue<string>("DATASOURCE");
            //The BacNetType
            var type = GetFieldValue<string>("BACNET_TYPE");
            //The index number of the instance which should get published
            var static_dynamic = Lua.ValueToCode(this, "INSTANCE_OFF_TYPE", Order.None) ?? "''";

            //The value which should be delivered to the device
            var valueToPublish = Lua.ValueToCode(this, "VALUE", Order.None) ?? "''";

            if (source.IsNullOrEmpty()) return "-- !!! The block lacks the connection !!!\n";

            //Checks if the _maps contains the original name of the selected dropdown-value
            if (_map.Count == 0 || _map.TryGetValue(type, out string mapped) == false)
            {
                return "-- The Data-Source does not contain any type data.\n";
            }

            // The raw name is placed in single quotes, and the instance and value code are
            // inserted unchanged.
            return $"data.{source}.setvalue('{mapped}',{static_dynamic},{valueToPublish})\n";
        }
    }
}
