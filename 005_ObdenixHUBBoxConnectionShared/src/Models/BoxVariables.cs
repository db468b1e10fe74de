/*
 * Models a box's variables in two groups: scalar variables with name, type, read and write access,
 * value and an optional JSON constraint, and list variables whose rows are lists of
 * column-and-value cells. Values are typed object, so their runtime type depends on how the model
 * was filled; the string Type names the intended type.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxVariablesRootModel
    {
        public List<BoxVariableModel> ScalarData { get; set; }
        public List<BoxListVariableModel> ListData { get; set; }
    }

    public class BoxVariableModel
    {
        public string Name { get; set; }
        public BoxVariableAccessibilityModel Accessibility { get; set; }
        public object Value { get; set; }
        public string Type { get; set; }
        public JObject Constraint { get; set; }
        /// <summary>
        /// Nullable, so an absent value differs from false.
        /// </summary>
        public bool? SetValueOnUpload { get; set; }
    }

    public class BoxVariableAccessibilityModel
    {
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }
    }

    public class BoxListVariableModel
    {
        public string Name { get; set; }
        public bool CanWrite { get; set; }
        public List<BoxListVariableColumnModel> Columns { get; set; }
        /// <summary>
        /// The outer list holds rows and each inner list holds that row's cells, e.g. Items[0][1]
        /// is the second cell of the first row.
        /// </summary>
        public List<List<BoxListVariableItemModel>> Items { get; set; }
    }

    public class BoxListVariableColumnModel
    {
        public string Name { get; set; }
        public string ElementName { get; set; }
        public string Type { get; set; }
    }

    public class BoxListVariableItemModel
    {
        public string Column { get; set; }
        public object Value { get; set; }
    }
}
