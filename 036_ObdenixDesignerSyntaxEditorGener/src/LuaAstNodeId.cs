namespace Obdenix.Designer.SyntaxEditor.Generated
{
    using System;
    using System.CodeDom.Compiler;
    using System.Linq;
    
    
    /// <summary>
    /// Represents the nodes in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class LuaAstNodeId : ActiproSoftware.Text.Parsing.Implementation.AstNodeIdProviderBase
    {
        /// <summary>Args</summary>
        [System.ComponentModel.Description("Args")]
        public const int Args = 1;
        
        /// <summary>Asign</summary>
        [System.ComponentModel.Description("Asign")]
        public const int Assign = 2;
        
        /// <summary>Bin op</summary>
        [System.ComponentModel.Description("Bin op")]
        public const int BinOp = 3;
        
        /// <summary>Block</summary>
        [System.ComponentModel.Description("Block")]
        public const int Block = 4;
        
        /// <summary>Chunk</summary>
        [System.ComponentModel.Description("Chunk")]
        public const int Chunk = 5;
        
        /// <summary>Exp</summary>
        [System.ComponentModel.Description("Exp")]
        public const int Exp = 6;
        
        /// <summary>Exp2</summary>
        [System.ComponentModel.Description("Exp2")]
        public const int Exp2 = 7;
        
        /// <summary>Exp list1</summary>
        [System.ComponentModel.Description("Exp list1")]
        public const int ExpList1 = 8;
        
        /// <summary>Field</summary>
        [System.ComponentModel.Description("Field")]
        public const int Field = 9;
        
        /// <summary>Field list</summary>
        [System.ComponentModel.Description("Field list")]
        public const int FieldList = 10;
        
        /// <summary>Field name</summary>
        [System.ComponentModel.Description("Field name")]
        public const int FieldName1 = 11;
        
        /// <summary>Field sep</summary>
        [System.ComponentModel.Description("Field sep")]
        public const int FieldSep = 12;
        
        /// <summary>Func body</summary>
        [System.ComponentModel.Description("Func body")]
        public const int FuncBody = 13;
        
        /// <summary>Func name</summary>
        [System.ComponentModel.Description("Func name")]
        public const int FuncName1 = 14;
        
        /// <summary>Function</summary>
        [System.ComponentModel.Description("Function")]
        public const int Function = 15;
        
        /// <summary>Function call</summary>
        [System.ComponentModel.Description("Function call")]
        public const int FunctionCall = 16;
        
        /// <summary>Last stat</summary>
        [System.ComponentModel.Description("Last stat")]
        public const int LastStat = 17;
        
        /// <summary>Local1</summary>
        [System.ComponentModel.Description("Local1")]
        public const int Local1 = 18;
        
        /// <summary>Name1</summary>
        [System.ComponentModel.Description("Name1")]
        public const int Name1 = 19;
        
        /// <summary>Name list</summary>
        [System.ComponentModel.Description("Name list")]
        public const int NameList = 20;
        
        /// <summary>Name list with assign</summary>
        [System.ComponentModel.Description("Name list with assign")]
        public const int NameListWithAssign = 21;
        
        /// <summary>Par list1</summary>
        [System.ComponentModel.Description("Par list1")]
        public const int ParList1 = 22;
        
        /// <summary>Prefix exp</summary>
        [System.ComponentModel.Description("Prefix exp")]
        public const int PrefixExp = 23;
        
        /// <summary>Prefix exp without function call</summary>
        [System.ComponentModel.Description("Prefix exp without function call")]
        public const int PrefixExp2 = 24;
        
        /// <summary>Stat</summary>
        [System.ComponentModel.Description("Stat")]
        public const int Stat = 25;
        
        /// <summary>Suffix</summary>
        [System.ComponentModel.Description("Suffix")]
        public const int Suffix = 26;
        
        /// <summary>Table constructor</summary>
        [System.ComponentModel.Description("Table constructor")]
        public const int TableConstructor = 27;
        
        /// <summary>Un op</summary>
        [System.ComponentModel.Description("Un op")]
        public const int UnOp = 28;
        
        /// <summary>Var</summary>
        [System.ComponentModel.Description("Var")]
        public const int Var1 = 29;
        
        /// <summary>Var list</summary>
        [System.ComponentModel.Description("Var list")]
        public const int VarList1 = 30;
        
        /// <summary>
        /// Gets the minimum id.
        /// </summary>
        /// <returns>The minimum id.</returns>
        public override int MinId
        {
            get
            {
                return LuaAstNodeId.Args;
            }
        }
        
        /// <summary>
        /// Gets the maximum id.
        /// </summary>
        /// <returns>The maximum id.</returns>
        public override int MaxId
        {
            get
            {
                return LuaAstNodeId.VarList1;
            }
        }
        
        /// <summary>
        /// Determines whether an identifier is known.
        /// </summary>
        /// <param name="id">The identifier of a node.</param>
        /// <returns><c>true</c> if the identifier is known; otherwise, <c>false</c> if it is not known.</returns>
        public override bool ContainsId(int id)
        {
            if ((id < this.MinId))
            {
                return false;
            }
            if ((id > this.MaxId))
            {
                return false;
            }
            return true;
        }
        
        private static System.Reflection.FieldInfo[] GetFields()
        {
            return typeof(LuaAstNodeId).GetFields((System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public));
        }
        
        /// <summary>
        /// Gets the description for a specified id.
        /// </summary>
        /// <param name="id">The identifier of a node.</param>
        /// <returns>The description for the specified id or <c>null</c> if none exists.</returns>
        public override string GetDescription(int id)
        {
            foreach (System.Reflection.FieldInfo fieldInfo in LuaAstNodeId.GetFields())
            {
                if (id.Equals(fieldInfo.GetValue(null)))
                {
                    object result = fieldInfo.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false).FirstOrDefault();
                    if ((result != null))
                    {
                        return ((System.ComponentModel.DescriptionAttribute)(result)).Description;
                    }
                    return fieldInfo.Name;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Gets the key for a specified id.
        /// </summary>
        /// <param name="id">The identifier of a node.</param>
        /// <returns>The key for the specified id or <c>null</c> if none exists.</returns>
        public override string GetKey(int id)
        {
            foreach (System.Reflection.FieldInfo fieldInfo in LuaAstNodeId.GetFields())
            {
                if (id.Equals(fieldInfo.GetValue(null)))
                {
                    return fieldInfo.Name;
                }
            }
            return null;
        }
    }
}
