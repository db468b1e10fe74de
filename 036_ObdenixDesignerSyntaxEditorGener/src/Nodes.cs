namespace Obdenix.Designer.SyntaxEditor.Generated
{
    using System.CodeDom.Compiler;
    using ActiproSoftware.Text;
    using ActiproSoftware.Text.Parsing;
    using ActiproSoftware.Text.Parsing.Implementation;

    
    /// <summary>
    /// Represents a Args node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class Args : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.Args;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a Assign node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class Assign : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.Assign;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a BinOp node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class BinOp : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.BinOp;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a Block node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class Block : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.Block;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a Chunk node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class Chunk : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.Chunk;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a Exp node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class Exp : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.Exp;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a Exp2 node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class Exp2 : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.Exp2;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a ExpList1 node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class ExpList1 : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.ExpList1;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a Field node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class Field : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.Field;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a FieldList node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class FieldList : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.FieldList;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a FieldName1 node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class FieldName1 : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.FieldName1;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a FieldSep node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class FieldSep : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.FieldSep;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a FuncBody node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class FuncBody : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.FuncBody;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a FuncName1 node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class FuncName1 : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.FuncName1;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a Function node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class Function : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.Function;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a FunctionCall node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class FunctionCall : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.FunctionCall;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a LastStat node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class LastStat : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.LastStat;
            }
        }
    }
    
    
    /// <summary>
    /// Represents a Local1 node in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class Local1 : AstNodeBase
    {
        /// <summary>
        /// Gets the id of this type of node.
        /// </summary>
        public override int Id
        {
            get
            {
                return LuaAstNodeId.Local1;
            }
        }
    }

}
