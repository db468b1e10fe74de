namespace Obdenix.Designer.SyntaxEditor.Generated
{
	using System;
	using System.CodeDom.Compiler;
	using ActiproSoftware.Text;
	using ActiproSoftware.Text.Utility;
	using ActiproSoftware.Text.Lexing;
	using ActiproSoftware.Text.Lexing.Implementation;
	using ActiproSoftware.Text.Parsing;
	
	/// <summary>
	/// Implements a standard lexer.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "23.1.4.0")]
	public class LuaLexer : DynamicLexer
	{
		/// <summary>
		/// Initializes a new instance of the Lua lexer.
		/// </summary>
		/// <param name="classificationTypeProvider">An <see cref="ILuaClassificationTypeProvider"/> instance.</param>
		public LuaLexer(ILuaClassificationTypeProvider classificationTypeProvider) 
			: base()
		{
			if (classificationTypeProvider == null)
				throw new ArgumentNullException("classificationTypeProvider");
			
			var lexicalStateList = base.LexicalStates;
			this.DefaultLexicalState.Id = 1;
			lexicalStateList.Add(new DynamicLexicalState(2, "SingleLineComment")); // Lua.SingleLineCommentLexicalState
			lexicalStateList.Add(new DynamicLexicalState(3, "MultiLineComment")); // Lua.MultiLineCommentLexicalState
			lexicalStateList.Add(new DynamicLexicalState(4, "MultiLineString")); // Lua.MultiLineStringLexicalState
			
			DynamicLexicalScope lexicalScope = null;
			DynamicLexicalPatternGroup lexicalPatternGroup = null;
			
			var lexicalState = lexicalStateList["Default"]; // Lua.DefaultLexicalState
			lexicalState.ChildLexicalStates.Add(lexicalStateList["SingleLineComment"]); // Lua.SingleLineCommentLexicalState
			lexicalState.ChildLexicalStates.Add(lexicalStateList["MultiLineString"]); // Lua.MultiLineStringLexicalState
			lexicalState.ChildLexicalStates.Add(lexicalStateList["MultiLineComment"]); // Lua.MultiLineCommentLexicalState
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "Whitespace", null);
			lexicalPatternGroup.TokenId = 1;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"{LineTerminatorWhitespace}+")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "String", classificationTypeProvider.String);
			lexicalPatternGroup.TokenId = 2;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"\""(\\.|[^\""\n\\])*\""")));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"'(\\.|[^'\n\\])*'")));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"\[\[((.|\n)*)\]\]")));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"\[=\[((.|\n)*)\]=\]")));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"\[==\[((.|\n)*)\]==\]")));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"\[===\[((.|\n)*)\]===\]")));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"\[====\[((.|\n)*)\]====\]")));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"\[=====\[((.|\n)*)\]=====\]")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "OpenBracket", classificationTypeProvider.Delimiter); // Lua.OpenBracket
			lexicalPatternGroup.TokenId = 3;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"(")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "CloseBracket", classificationTypeProvider.Delimiter); // Lua.CloseBracket
			lexicalPatternGroup.TokenId = 4;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@")")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "OpenBrace", classificationTypeProvider.Delimiter); // Lua.OpenBrace
			lexicalPatternGroup.TokenId = 5;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"{")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "CloseBrace", classificationTypeProvider.Delimiter); // Lua.CloseBrace
			lexicalPatternGroup.TokenId = 6;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"}")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "FollowingSqBracket", classificationTypeProvider.Delimiter); // Lua.FollowingSqBracket
			lexicalPatternGroup.TokenId = 7;
			lexicalPatternGroup.LookBehindPattern = ((@"(\s)*\["));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"[")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "OpenSqBracket", classificationTypeProvider.Delimiter); // Lua.OpenSqBracket
			lexicalPatternGroup.TokenId = 8;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"[")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "CloseSqBracket", classificationTypeProvider.Delimiter); // Lua.CloseSqBracket
			lexicalPatternGroup.TokenId = 9;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"]")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Then", classificationTypeProvider.Keyword); // Lua.Then
			lexicalPatternGroup.TokenId = 10;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"then")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "End", classificationTypeProvider.Keyword); // Lua.End
			lexicalPatternGroup.TokenId = 11;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"end")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "In", classificationTypeProvider.Keyword); // Lua.In
			lexicalPatternGroup.TokenId = 12;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"in")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Do", classificationTypeProvider.Keyword); // Lua.Do
			lexicalPatternGroup.TokenId = 13;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"do")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Repeat", classificationTypeProvider.Keyword); // Lua.Repeat
			lexicalPatternGroup.TokenId = 14;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"repeat")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Until", classificationTypeProvider.Keyword); // Lua.Until
			lexicalPatternGroup.TokenId = 15;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"until")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "If", classificationTypeProvider.Keyword); // Lua.If
			lexicalPatternGroup.TokenId = 16;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"if")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Else", classificationTypeProvider.Keyword); // Lua.Else
			lexicalPatternGroup.TokenId = 17;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"else")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "ElseIf", classificationTypeProvider.Keyword); // Lua.ElseIf
			lexicalPatternGroup.TokenId = 18;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"elseif")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "ForWithIn", classificationTypeProvider.Keyword); // Lua.ForWithIn
			lexicalPatternGroup.TokenId = 19;
			lexicalPatternGroup.LookAheadPattern = ((@"(.)* (\s in \s)"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"for")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "For", classificationTypeProvider.Keyword); // Lua.For
			lexicalPatternGroup.TokenId = 20;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"for")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "While", classificationTypeProvider.Keyword); // Lua.While
			lexicalPatternGroup.TokenId = 21;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"while")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Break", classificationTypeProvider.Keyword); // Lua.Break
			lexicalPatternGroup.TokenId = 22;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"break")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Goto", classificationTypeProvider.Keyword); // Lua.Goto
			lexicalPatternGroup.TokenId = 72;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"goto")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "DoubleColon", null); // Lua.DoubleColon
			lexicalPatternGroup.TokenId = 73;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"::")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Function", classificationTypeProvider.Keyword); // Lua.Function
			lexicalPatternGroup.TokenId = 23;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"function")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Local", classificationTypeProvider.Keyword); // Lua.Local
			lexicalPatternGroup.TokenId = 24;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"local")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "FunctionLocal", classificationTypeProvider.Keyword); // Lua.FunctionLocal
			lexicalPatternGroup.TokenId = 25;
			lexicalPatternGroup.LookAheadPattern = ((@"(\s)* (local)"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"local")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Return", classificationTypeProvider.Keyword); // Lua.Return
			lexicalPatternGroup.TokenId = 26;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"return")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Nil", classificationTypeProvider.Keyword); // Lua.Nil
			lexicalPatternGroup.TokenId = 27;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"nil")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "True", classificationTypeProvider.Keyword); // Lua.True
			lexicalPatternGroup.TokenId = 28;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"true")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "False", classificationTypeProvider.Keyword); // Lua.False
			lexicalPatternGroup.TokenId = 29;
			lexicalPatternGroup.CaseSensitivity = ActiproSoftware.Text.CaseSensitivity.Sensitive;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"false")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Equal", null); // Lua.Equal
			lexicalPatternGroup.TokenId = 30;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"==")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "NotEqual", null); // Lua.NotEqual
			lexicalPatternGroup.TokenId = 31;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"~=")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Assignment", null); // Lua.Assignment
			lexicalPatternGroup.TokenId = 32;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"=")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Plus", null); // Lua.Plus
			lexicalPatternGroup.TokenId = 33;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"+")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Minus", null); // Lua.Minus
			lexicalPatternGroup.TokenId = 34;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"-")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Multiplication", null); // Lua.Multiplication
			lexicalPatternGroup.TokenId = 35;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"*")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Division", null); // Lua.Division
			lexicalPatternGroup.TokenId = 36;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"/")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "LastComma", null); // Lua.LastComma
			lexicalPatternGroup.TokenId = 37;
			lexicalPatternGroup.LookAheadPattern = ((@"(\s)*(\w)*(\s)*="));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@",")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Comma", null); // Lua.Comma
			lexicalPatternGroup.TokenId = 38;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@",")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "SemiColon", null); // Lua.SemiColon
			lexicalPatternGroup.TokenId = 39;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@";")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Colon", null); // Lua.Colon
			lexicalPatternGroup.TokenId = 40;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@":")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "High", null); // Lua.High
			lexicalPatternGroup.TokenId = 41;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"^")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Modulo", null); // Lua.Modulo
			lexicalPatternGroup.TokenId = 42;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"%")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "ThreeDots", null); // Lua.ThreeDots
			lexicalPatternGroup.TokenId = 43;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"...")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "TwoDots", null); // Lua.TwoDots
			lexicalPatternGroup.TokenId = 44;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"..")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Dot", null); // Lua.Dot
			lexicalPatternGroup.TokenId = 45;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@".")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "BiggerEqual", classificationTypeProvider.Operator); // Lua.BiggerEqual
			lexicalPatternGroup.TokenId = 46;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@">=")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Bigger", classificationTypeProvider.Operator); // Lua.Bigger
			lexicalPatternGroup.TokenId = 47;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@">")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "SmallerEqual", classificationTypeProvider.Operator); // Lua.SmallerEqual
			lexicalPatternGroup.TokenId = 48;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"<=")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Smaller", classificationTypeProvider.Operator); // Lua.Smaller
			lexicalPatternGroup.TokenId = 49;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"<")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "And", classificationTypeProvider.Operator); // Lua.And
			lexicalPatternGroup.TokenId = 50;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"and")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Or", classificationTypeProvider.Operator); // Lua.Or
			lexicalPatternGroup.TokenId = 51;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"or")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Not", classificationTypeProvider.Operator); // Lua.Not
			lexicalPatternGroup.TokenId = 52;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"not")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "Diamond", null); // Lua.Diamond
			lexicalPatternGroup.TokenId = 53;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"#")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "Number", classificationTypeProvider.Number); // Lua.Number
			lexicalPatternGroup.TokenId = 54;
			lexicalPatternGroup.LookAheadPattern = ((@"{NonWord}|\z"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"{Digit}* \. {Digit}+")));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"{Digit}+")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "NameWithAssign", classificationTypeProvider.Identifier); // Lua.NameWithAssign
			lexicalPatternGroup.TokenId = 55;
			lexicalPatternGroup.LookAheadPattern = ((@"(\s)* =[^=]"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"(\w)*")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "FieldNameWithAssign", classificationTypeProvider.Identifier); // Lua.FieldNameWithAssign
			lexicalPatternGroup.TokenId = 56;
			lexicalPatternGroup.LookAheadPattern = ((@"\[ (.)* \] (\s)* = [^=]"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"(\w)*")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "FieldName", classificationTypeProvider.Identifier); // Lua.FieldName
			lexicalPatternGroup.TokenId = 57;
			lexicalPatternGroup.LookAheadPattern = ((@"\["));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"(\w)*")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "DotName", classificationTypeProvider.Identifier); // Lua.DotName
			lexicalPatternGroup.TokenId = 58;
			lexicalPatternGroup.LookAheadPattern = ((@"\."));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"(\w)*")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "TabName", classificationTypeProvider.Identifier); // Lua.TabName
			lexicalPatternGroup.TokenId = 59;
			lexicalPatternGroup.LookAheadPattern = ((@"(\s)*\{"));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"(\w)*")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "FuncName", classificationTypeProvider.Identifier); // Lua.FuncName
			lexicalPatternGroup.TokenId = 60;
			lexicalPatternGroup.LookAheadPattern = ((@"(\s)*\("));
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"(\w)*")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "Name", classificationTypeProvider.Identifier); // Lua.Name
			lexicalPatternGroup.TokenId = 61;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"(\w)*")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			// Lua.SingleLineCommentLexicalState
			lexicalState = lexicalStateList["SingleLineComment"];
			lexicalState.DefaultClassificationType = classificationTypeProvider.Comment; // Lua.Comment
			lexicalState.DefaultTokenId = 62;
			lexicalState.DefaultTokenKey = "SingleLineCommentText";
			lexicalScope = new DynamicLexicalScope();
			lexicalState.LexicalScopes.Add(lexicalScope);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "SingleLineCommentStartDelimiter", null);
			lexicalPatternGroup.TokenId = 63;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"--(?!\[\[)")));
			lexicalScope.StartLexicalPatternGroup = lexicalPatternGroup;
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "SingleLineCommentEndDelimiter", null);
			lexicalPatternGroup.TokenId = 64;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"\n")));
			lexicalScope.EndLexicalPatternGroup = lexicalPatternGroup;
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "SingleLineCommentText", null);
			lexicalPatternGroup.TokenId = 62;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"[^\n]+")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			// Lua.MultiLineCommentLexicalState
			lexicalState = lexicalStateList["MultiLineComment"];
			lexicalState.DefaultClassificationType = classificationTypeProvider.Comment; // Lua.Comment
			lexicalState.DefaultTokenId = 65;
			lexicalState.DefaultTokenKey = "MultiLineCommentText";
			lexicalScope = new DynamicLexicalScope();
			lexicalState.LexicalScopes.Add(lexicalScope);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "MultiLineCommentStartDelimiter", null);
			lexicalPatternGroup.TokenId = 66;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"--[[")));
			lexicalScope.StartLexicalPatternGroup = lexicalPatternGroup;
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "MultiLineCommentEndDelimiter", null);
			lexicalPatternGroup.TokenId = 67;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"]]")));
			lexicalScope.EndLexicalPatternGroup = lexicalPatternGroup;
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "MultiLineCommentText", null);
			lexicalPatternGroup.TokenId = 65;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"[^\]]+")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
			
			// Lua.MultiLineStringLexicalState
			lexicalState = lexicalStateList["MultiLineString"];
			lexicalState.DefaultClassificationType = classificationTypeProvider.String; // Lua.String
			lexicalState.DefaultTokenId = 68;
			lexicalState.DefaultTokenKey = "MultiLineString";
			lexicalScope = new DynamicLexicalScope();
			lexicalState.LexicalScopes.Add(lexicalScope);
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "MultiLineStringStartDelimiter", null);
			lexicalPatternGroup.TokenId = 69;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"[[")));
			lexicalScope.StartLexicalPatternGroup = lexicalPatternGroup;
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "MultiLineStringEndDelimiter", null);
			lexicalPatternGroup.TokenId = 70;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"]]")));
			lexicalScope.EndLexicalPatternGroup = lexicalPatternGroup;
			
			lexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, "MultiLineStringText", null);
			lexicalPatternGroup.TokenId = 71;
			lexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern((@"[^\]]+")));
			lexicalState.LexicalPatternGroups.Add(lexicalPatternGroup);
		}
	}
}
