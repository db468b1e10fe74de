/*
 * Describes an edge list refresh to scripts: the element name, which columns were refreshed, and
 * the new row values. The context turns the list of refreshed column names into one boolean flag
 * per known column. The data class reads typed values from a dictionary, and the user data class
 * combines both, exposing the flags, the values and a lookup by column name.
 */
using MoonSharp.Interpreter.Interop;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Runtime.Scripting
{
    public class RefreshedEdge1ListElementContext
    {
        private List<string> _refreshedColumns;
        public string Name { get; }
        public List<string> RefreshedColumns
        {
            get => _refreshedColumns;
            // The setter resets every flag and then sets only the flags whose column name matches
            // exactly. Example: ["IN0","Text","foo"] sets In0 and Text, leaves the rest false, and
            // ignores "foo".
            set
            {
                _refreshedColumns = value;
                Connection = false;
                Text = false;
                In0 = false;
                In1 = false;
                In2 = false;
                In3 = false;
                Out0 = false;
                Out1 = false;
                Out2 = false;
                Out3 = false;
                foreach (var refreshedColumn in _refreshedColumns)
                {
                    switch (refreshedColumn)
                    {
                        // The column name "Connected" sets the Connection flag; the flag has a
                        // different name from the column.
                        case "Connected":
                            Connection = true;
                            break;
                        case "Text":
                            Text = true;
                            break;
                        case "IN0":
                            In0 = true;
                            break;
                        case "IN1":
                            In1 = true;
                            break;
                        case "IN2":
                            In2 = true;
                            break;
                        case "IN3":
                            In3 = true;
                            break;
                        case "OUT0":
                            Out0 = true;
                            break;
                        case "OUT1":
                            Out1 = true;
                            break;
                        case "OUT2":
                            Out2 = true;
                            break;
                        case "OUT3":
                            Out3 = true;
                            break;
                        default:
                            break;
                    }
                }
            }
        }
         
        public bool Connection { get; set; }
        public bool Text { get; set; }
        public bool In0 { get; set; }
        public bool In1 { get; set; }
        public bool In2 { get; set; }
        public bool In3 { get; set; }
        public bool Out0 { get; set; }
        public bool Out1 { get; set; }
        public bool Out2 { get; set; }
        public bool Out3 { get; set; }

        public RefreshedEdge1ListElementContext(string name, List<string> refreshedColumns)
        {
            Name = name;
            RefreshedColumns = refreshedColumns;
        }

    }

    public class RefreshedEdge1ListElementData
    {
        [MoonSharpVisible(true)]
        public bool? Connected { get; }
        [MoonSharpVisible(true)]
        public string Text { get; }
        [MoonSharpVisible(true)]
        public bool? IN0 { get; }
        [MoonSharpVisible(true)]
        public bool? IN1 { get; }
        [MoonSharpVisible(true)]
        public bool? IN2 { get; }
        [MoonSharpVisible(true)]
        public bool? IN3 { get; }
        [MoonSharpVisible(true)]
        public bool? OUT0 { get; }
        [MoonSharpVisible(true)]
        public bool? OUT1 { get; }
        [MoonSharpVisible(true)]
        public bool? OUT2 { get; }
        [MoonSharpVisible(true)]
        public bool? OUT3 { get; }

        /// <summary>
        /// Each boolean column is null when its key is missing or its value is not a bool, so an
        /// IN0 value of 1 gives null rather than true.
        /// </summary>
        public RefreshedEdge1ListElementData(Dictionary<string, object> data)
        {
            Connected = data.TryGetValue("Connected", out object co) && co is bool boco ? boco : null;
            IN0 = data.TryGetValue("IN0", out object in0) && in0 is bool boIn0 ? boIn0 : null;
            IN1 = data.TryGetValue("IN1", out object in1) && in1 is bool boIn1 ? boIn1 : null;
            IN2 = data.TryGetValue("IN2", out object in2) && in2 is bool boIn2 ? boIn2 : null;
            IN3 = data.TryGetValue("IN3", out object in3) && in3 is bool boIn3 ? boIn3 : null;
            OUT0 = data.TryGetValue("OUT0", out object oUT0) && oUT0 is bool boOUT0 ? boOUT0 : null;
            OUT1 = data.TryGetValue("OUT1", out object oUT1) && oUT1 is bool boOUT1 ? boOUT1 : null;
            OUT2 = data.TryGetValue("OUT2", out object oUT2) && oUT2 is bool boOUT2 ? boOUT2 : null;
            OUT3 = data.TryGetValue("OUT3", out object oUT3) && oUT3 is bool boOUT3 ? boOUT3 : null;
            // Text is null when the key is missing or the value is not a string.
            Text = data.TryGetValue("Text", out object txt) ? txt as string : null;
        }
    }

    public class RefreshedEdge1ListElementUserData : ComplexElementUserData<RefreshedEdge1ListElementContext>
	{
        [MoonSharpVisible(true)]
        public string Name => Value.Name;
        /// <summary>
        /// Builds a new array from the list on every access.
        /// </summary>
        public string[] RefreshedColumns => Value.RefreshedColumns.ToArray();
        [MoonSharpVisible(true)]
        public bool Connection => Value.Connection;
        [MoonSharpVisible(true)]
        public bool Text => Value.Text;
        [MoonSharpVisible(true)]
        public bool In0 => Value.In0;
        [MoonSharpVisible(true)]
        public bool In1 => Value.In1;
        [MoonSharpVisible(true)]
        public bool In2 => Value.In2;
        [MoonSharpVisible(true)]
        public bool In3 => Value.In3;
        [MoonSharpVisible(true)]
        public bool Out0 => Value.Out0;
        [MoonSharpVisible(true)]
        public bool Out1 => Value.Out1;
        [MoonSharpVisible(true)]
        public bool Out2 => Value.Out2;
        [MoonSharpVisible(true)]
        public bool Out3 => Value.Out3;
        [MoonSharpVisible(true)]
        public RefreshedEdge1ListElementData Data { get; }

        /// <summary>
        /// Creates the context from the name and column list through the private constructor, then
        /// takes the row values from the data dictionary.
        /// </summary>
        public RefreshedEdge1ListElementUserData(string name, List<string> refreshedColumns, Dictionary<string, object> data) : this(new RefreshedEdge1ListElementContext(name, refreshedColumns))
        {
            Data = new RefreshedEdge1ListElementData(data);
        }
        
        private RefreshedEdge1ListElementUserData(RefreshedEdge1ListElementContext context) : base(context)
        {
            // The member cache is built only when cached members are not already in use.
            if (!CachedMembersUsed)
            {
                UpdateMemberCache();
            }
        }

        /// <summary>
        /// The runtime type's name serves as the cache key, so every instance of this type shares
        /// one cached member set.
        /// </summary>
        protected override string GetCacheKey()
        {
            return GetType().Name ?? "";
        }

        [MoonSharpVisible(true)]
        public bool IsRefreshed(string columnName)
        {
            // Exact, case-sensitive match against the full column list. Unlike the flags, it also
            // answers for column names that have no flag of their own, such as "foo" in the
            // example above.
            return RefreshedColumns.Contains(columnName);
        }
    }
}
