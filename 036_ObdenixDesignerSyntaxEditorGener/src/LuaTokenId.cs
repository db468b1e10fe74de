namespace Obdenix.Designer.SyntaxEditor.Generated
{
    using System;
    using System.CodeDom.Compiler;
    using System.Linq;
    
    
    /// <summary>
    /// Represents tokens in the Lua language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class LuaTokenId : ActiproSoftware.Text.Lexing.Implementation.TokenIdProviderBase
    {
        /// <summary>
        /// Specifies the id for the Goto token.
        /// </summary>
        public const int Goto = 72;
        
        /// <summary>
        /// Specifies the id for the DoubleColon token.
        /// </summary>
        public const int DoubleColon = 73;
        
        /// <summary>
        /// Specifies the id for the Whitespace token.
        /// </summary>
        public const int Whitespace = 1;
        
        /// <summary>
        /// Specifies the id for the String token.
        /// </summary>
        public const int String = 2;
        
        /// <summary>
        /// Specifies the id for the OpenBracket token.
        /// </summary>
        public const int OpenBracket = 3;
        
        /// <summary>
        /// Specifies the id for the CloseBracket token.
        /// </summary>
        public const int CloseBracket = 4;
        
        /// <summary>
        /// Specifies the id for the OpenBrace token.
        /// </summary>
        public const int OpenBrace = 5;
        
        /// <summary>
        /// Specifies the id for the CloseBrace token.
        /// </summary>
        public const int CloseBrace = 6;
        
        /// <summary>
        /// Specifies the id for the FollowingSqBracket token.
        /// </summary>
        public const int FollowingSqBracket = 7;
        
        /// <summary>
        /// Specifies the id for the OpenSqBracket token.
        /// </summary>
        public const int OpenSqBracket = 8;
        
        /// <summary>
        /// Specifies the id for the CloseSqBracket token.
        /// </summary>
        public const int CloseSqBracket = 9;
        
        /// <summary>
        /// Specifies the id for the Then token.
        /// </summary>
        public const int Then = 10;
        
        /// <summary>
        /// Specifies the id for the End token.
        /// </summary>
        public const int End = 11;
        
        /// <summary>
        /// Specifies the id for the In token.
        /// </summary>
        public const int In = 12;
        
        /// <summary>
        /// Specifies the id for the Do token.
        /// </summary>
        public const int Do = 13;
        
        /// <summary>
        /// Specifies the id for the Repeat token.
        /// </summary>
        public const int Repeat = 14;
        
        /// <summary>
        /// Specifies the id for the Until token.
        /// </summary>
        public const int Until = 15;
        
        /// <summary>
        /// Specifies the id for the If token.
        /// </summary>
        public const int If = 16;
        
        /// <summary>
        /// Specifies the id for the Else token.
        /// </summary>
        public const int Else = 17;
        
        /// <summary>
        /// Specifies the id for the ElseIf token.
        /// </summary>
        public const int ElseIf = 18;
        
        /// <summary>
        /// Specifies the id for the ForWithIn token.
        /// </summary>
        public const int ForWithIn = 19;
        
        /// <summary>
        /// Specifies the id for the For token.
        /// </summary>
        public const int For = 20;
        
        /// <summary>
        /// Specifies the id for the While token.
        /// </summary>
        public const int While = 21;
        
        /// <summary>
        /// Specifies the id for the Break token.
        /// </summary>
        public const int Break = 22;
        
        /// <summary>
        /// Specifies the id for the Function token.
        /// </summary>
        public const int Function = 23;
        
        /// <summary>
        /// Specifies the id for the Local token.
        /// </summary>
        public const int Local = 24;
        
        /// <summary>
        /// Specifies the id for the FunctionLocal token.
        /// </summary>
        public const int FunctionLocal = 25;
        
        /// <summary>
        /// Specifies the id for the Return token.
        /// </summary>
        public const int Return = 26;
        
        /// <summary>
        /// Specifies the id for the Nil token.
        /// </summary>
        public const int Nil = 27;
        
        /// <summary>
        /// Specifies the id for the True token.
        /// </summary>
        public const int True = 28;
        
        /// <summary>
        /// Specifies the id for the False token.
        /// </summary>
        public const int False = 29;
        
        /// <summary>
        /// Specifies the id for the Equal token.
        /// </summary>
        public const int Equal = 30;
        
        /// <summary>
        /// Specifies the id for the NotEqual token.
        /// </summary>
        public const int NotEqual = 31;
        
        /// <summary>
        /// Specifies the id for the Assignment token.
        /// </summary>
        public const int Assignment = 32;
        
        /// <summary>
        /// Specifies the id for the Plus token.
        /// </summary>
        public const int Plus = 33;
        
        /// <summary>
        /// Specifies the id for the Minus token.
        /// </summary>
        public const int Minus = 34;
        
        /// <summary>
        /// Specifies the id for the Multiplication token.
        /// </summary>
        public const int Multiplication = 35;
        
        /// <summary>
        /// Specifies the id for the Division token.
        /// </summary>
        public const int Division = 36;
        
        /// <summary>
        /// Specifies the id for the LastComma token.
        /// </summary>
        public const int LastComma = 37;
        
        /// <summary>
        /// Specifies the id for the Comma token.
        /// </summary>
        public const int Comma = 38;
        
        /// <summary>
        /// Specifies the id for the SemiColon token.
        /// </summary>
        public const int SemiColon = 39;
        
        /// <summary>
        /// Specifies the id for the Colon token.
        /// </summary>
        public const int Colon = 40;
        
        /// <summary>
        /// Specifies the id for the High token.
        /// </summary>
        public const int High = 41;
        
        /// <summary>
        /// Specifies the id for the Modulo token.
        /// </summary>
        public const int Modulo = 42;
        
        /// <summary>
        /// Specifies the id for the ThreeDots token.
        /// </summary>
        public const int ThreeDots = 43;
        
        /// <summary>
        /// Specifies the id for the TwoDots token.
        /// </summary>
        public const int TwoDots = 44;
        
        /// <summary>
        /// Specifies the id for the Dot token.
        /// </summary>
        public const int Dot = 45;
        
        /// <summary>
        /// Specifies the id for the BiggerEqual token.
        /// </summary>
        public const int BiggerEqual = 46;
        
        /// <summary>
        /// Specifies the id for the Bigger token.
        /// </summary>
        public const int Bigger = 47;
        
        /// <summary>
        /// Specifies the id for the SmallerEqual token.
        /// </summary>
        public const int SmallerEqual = 48;
        
        /// <summary>
        /// Specifies the id for the Smaller token.
        /// </summary>
        public const int Smaller = 49;
        
        /// <summary>
        /// Specifies the id for the And token.
        /// </summary>
        public const int And = 50;
        
        /// <summary>
        /// Specifies the id for the Or token.
        /// </summary>
        public const int Or = 51;
        
        /// <summary>
        /// Specifies the id for the Not token.
        /// </summary>
        public const int Not = 52;
        
        /// <summary>
        /// Specifies the id for the Diamond token.
        /// </summary>
        public const int Diamond = 53;
        
        /// <summary>
        /// Specifies the id for the Number token.
        /// </summary>
        public const int Number = 54;
        
        /// <summary>
        /// Specifies the id for the NameWithAssign token.
        /// </summary>
        public const int NameWithAssign = 55;
        
        /// <summary>
        /// Specifies the id for the FieldNameWithAssign token.
        /// </summary>
        public const int FieldNameWithAssign = 56;
        
        /// <summary>
        /// Specifies the id for the FieldName token.
        /// </summary>
        public const int FieldName = 57;
        
        /// <summary>
        /// Specifies the id for the DotName token.
        /// </summary>
        public const int DotName = 58;
        
        /// <summary>
        /// Specifies the id for the TabName token.
        /// </summary>
        public const int TabName = 59;
        
        /// <summary>
        /// Specifies the id for the FuncName token.
        /// </summary>
        public const int FuncName = 60;
        
        /// <summary>
        /// Specifies the id for the Name token.
        /// </summary>
        public const int Name = 61;
        
        /// <summary>
        /// Specifies the id for the SingleLineCommentText token.
        /// </summary>
        public const int SingleLineCommentText = 62;
        
        /// <summary>
        /// Specifies the id for the SingleLineCommentStartDelimiter token.
        /// </summary>
        public const int SingleLineCommentStartDelimiter = 63;
        
        /// <summary>
        /// Specifies the id for the SingleLineCommentEndDelimiter token.
        /// </summary>
        public const int SingleLineCommentEndDelimiter = 64;
        
        /// <summary>
        /// Specifies the id for the MultiLineCommentText token.
        /// </summary>
        public const int MultiLineCommentText = 65;
        
        /// <summary>
        /// Specifies the id for the MultiLineCommentStartDelimiter token.
        /// </summary>
        public const int MultiLineCommentStartDelimiter = 66;
        
        /// <summary>
        /// Specifies the id for the MultiLineCommentEndDelimiter token.
        /// </summary>
        public const int MultiLineCommentEndDelimiter = 67;
        
        /// <summary>
        /// Specifies the id for the MultiLineString token.
        /// </summary>
        public const int MultiLineString = 68;
        
        /// <summary>
        /// Specifies the id for the MultiLineStringStartDelimiter token.
        /// </summary>
        public const int MultiLineStringStartDelimiter = 69;
        
        /// <summary>
        /// Specifies the id for the MultiLineStringEndDelimiter token.
        /// </summary>
        public const int MultiLineStringEndDelimiter = 70;
        
        /// <summary>
        /// Specifies the id for the MultiLineStringText token.
        /// </summary>
        public const int MultiLineStringText = 71;
        
        /// <summary>
        /// Determines whether the specified classification type is a comment delimiter.
        /// </summary>
        /// <param name="id">The identifier of a classification type.</param>
        /// <returns><c>true</c> if the specified classification type is a comment delimiter; otherwise, <c>false</c>.</returns>
        public static bool IsCommentDelimiterClassificationType(int id)
        {
            if ((id == SingleLineCommentStartDelimiter))
            {
                return true;
            }
            if ((id == SingleLineCommentEndDelimiter))
            {
                return true;
            }
            if ((id == MultiLineCommentStartDelimiter))
            {
                return true;
            }
            if ((id == MultiLineCommentEndDelimiter))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Gets the minimum id.
        /// </summary>
        /// <returns>The minimum id.</returns>
        public override int MinId
        {
            get
            {
                return LuaTokenId.Whitespace;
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
                return LuaTokenId.DoubleColon;
            }
        }
        
        /// <summary>
        /// Determines whether an identifier is known.
        /// </summary>
        /// <param name="id">The identifier of a token.</param>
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
            return typeof(LuaTokenId).GetFields((System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public));
        }
        
        /// <summary>
        /// Gets the description for a specified id.
        /// </summary>
        /// <param name="id">The identifier of a node.</param>
        /// <returns>The description for the specified id or <c>null</c> if none exists.</returns>
        public override string GetDescription(int id)
        {
            foreach (System.Reflection.FieldInfo fieldInfo in LuaTokenId.GetFields())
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
            foreach (System.Reflection.FieldInfo fieldInfo in LuaTokenId.GetFields())
            {
                if (id.Equals(fieldInfo.GetValue(null)))
                {
                    return fieldInfo.Name;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Determines whether the specified classification type is a comment.
        /// </summary>
        /// <param name="id">The identifier of a classification type.</param>
        /// <returns><c>true</c> if the specified classification type is a comment; otherwise, <c>false</c>.</returns>
        public static bool IsCommentClassificationType(int id)
        {
            if ((id == LuaTokenId.SingleLineCommentText))
            {
                return true;
            }
            if ((id == LuaTokenId.MultiLineCommentText))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Determines whether the specified classification type is a delimiter.
        /// </summary>
        /// <param name="id">The identifier of a classification type.</param>
        /// <returns><c>true</c> if the specified classification type is a delimiter; otherwise, <c>false</c>.</returns>
        public static bool IsDelimiterClassificationType(int id)
        {
            if ((id < LuaTokenId.OpenBracket))
            {
                return false;
            }
            if ((id > LuaTokenId.CloseSqBracket))
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Determines whether the specified classification type is an identifier.
        /// </summary>
        /// <param name="id">The identifier of a classification type.</param>
        /// <returns><c>true</c> if the specified classification type is an identifier; otherwise, <c>false</c>.</returns>
        public static bool IsIdentifierClassificationType(int id)
        {
            if ((id < LuaTokenId.NameWithAssign))
            {
                return false;
            }
            if ((id > LuaTokenId.Name))
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Determines whether the specified classification type is a keyword.
        /// </summary>
        /// <param name="id">The identifier of a classification type.</param>
        /// <returns><c>true</c> if the specified classification type is a keyword; otherwise, <c>false</c>.</returns>
        public static bool IsKeywordClassificationType(int id)
        {
            if ((id < LuaTokenId.Then))
            {
                return false;
            }
            if ((id > LuaTokenId.False))
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Determines whether the specified classification type is a number.
        /// </summary>
        /// <param name="id">The identifier of a classification type.</param>
        /// <returns><c>true</c> if the specified classification type is a number; otherwise, <c>false</c>.</returns>
        public static bool IsNumberClassificationType(int id)
        {
            return (id == LuaTokenId.Number);
        }
        
        /// <summary>
        /// Determines whether the specified classification type is an operator.
        /// </summary>
        /// <param name="id">The identifier of a classification type.</param>
        /// <returns><c>true</c> if the specified classification type is an operator; otherwise, <c>false</c>.</returns>
        public static bool IsOperatorClassificationType(int id)
        {
            if ((id < LuaTokenId.BiggerEqual))
            {
                return false;
            }
            if ((id > LuaTokenId.Not))
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Determines whether the specified classification type is a string.
        /// </summary>
        /// <param name="id">The identifier of a classification type.</param>
        /// <returns><c>true</c> if the specified classification type is a string; otherwise, <c>false</c>.</returns>
        public static bool IsStringClassificationType(int id)
        {
            if ((id == LuaTokenId.String))
            {
                return true;
            }
            if ((id == LuaTokenId.MultiLineString))
            {
                return true;
            }
            return false;
        }
    }
}
