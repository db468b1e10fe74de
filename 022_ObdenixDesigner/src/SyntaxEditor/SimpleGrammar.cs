/*
 * Defines a parser grammar for a Lua-like scripting language, built on the Actipro LL parser
 * framework. The constructor creates every terminal, each with a numeric id that the parser
 * compares against token ids. It then declares the non-terminals, wires them into recursive
 * productions with the framework's sequence, alternative and repetition operators, and makes Chunk
 * the root. The private helpers below the constructor read the parser state's token reader
 * directly: two skip tokens forward and return Continue, and two answer yes-or-no look-ahead
 * questions using the same terminal ids.
 */
using System;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;

namespace Obdenix.Designer.SyntaxEditor
{
    /// <summary>Grammar: 
    /// Simple</summary>
    public class SimpleGrammar : Grammar
    {
        /// <summary>
        /// Consulted by AdvanceToStatementOrBlockEnd, through CanMatch, to decide whether the
        /// current look-ahead token can begin a statement.
        /// </summary>
        private readonly NonTerminal _statement;
        
        /// <summary>
        /// Creates a new SimpleGrammar object.
        /// </summary>
        public SimpleGrammar() : 
                base("Simple")
        {
            #region Terminals

            // The first argument is the terminal's id, which the parser matches against token ids;
            // ErrorAlias is the text shown for the terminal in parse error messages instead of its
            // name.
            Terminal tOpenBracket = new Terminal(3, "OpenBracket") {ErrorAlias = "'('"};
            Terminal tCloseBracket = new Terminal(4, "CloseBracket") {ErrorAlias = "')'"};
            Terminal tOpenBrace = new Terminal(5, "OpenBrace") {ErrorAlias = "'{'"};
            Terminal tCloseBrace = new Terminal(6, "CloseBrace") {ErrorAlias = "'}'"};
            // OpenSqBracket (8) and FollowingSqBracket (7) share the alias '[' so errors read the
            // same whichever one was expected; Assign takes one or more OpenSqBracket subscripts
            // before any FollowingSqBracket ones.
            Terminal tOpenSqBracket = new Terminal(8, "OpenSqBracket") {ErrorAlias = "'['"};
            Terminal tFollowingSqBracket = new Terminal(7, "FollowingSqBracket") {ErrorAlias = "'['"};
            Terminal tCloseSqBracket = new Terminal(9, "CloseSqBracket") {ErrorAlias = "']'"};
            // The id 11 given to End is the value the recovery and look-ahead helpers at the
            // bottom of the class test for.
            Terminal tEnd = new Terminal(11, "End") {ErrorAlias = "'end'"};
            Terminal tIn = new Terminal(12, "In") {ErrorAlias = "'in'"};
            Terminal tDo = new Terminal(13, "Do") {ErrorAlias = "'do'"};
            Terminal tRepeat = new Terminal(14, "Repeat") {ErrorAlias = "'repeat'"};
            Terminal tUntil = new Terminal(15, "Until") {ErrorAlias = "'until'"};
            Terminal tIf = new Terminal(16, "If") {ErrorAlias = "'if'"};
            Terminal tThen = new Terminal(10, "Then") {ErrorAlias = "'then'"};
            Terminal tElseIf = new Terminal(18, "ElseIf") {ErrorAlias = "'elseif'"};
            Terminal tElse = new Terminal(17, "Else") {ErrorAlias = "'else'"};
            // ForWithIn (19) starts the generic for-in loop, while the terminal named For (20)
            // starts the numeric loop; both appear under their own alternative in Stat.
            Terminal tFor = new Terminal(19, "ForWithIn") {ErrorAlias = "'for with in'"};
            Terminal tNumericalFor = new Terminal(20, "For") {ErrorAlias = "'for'"};
            Terminal tWhile = new Terminal(21, "While") {ErrorAlias = "'while'"};
            Terminal tBreak = new Terminal(22, "Break") {ErrorAlias = "'break'"};
            Terminal tFunction = new Terminal(23, "Function") {ErrorAlias = "'function'"};
            Terminal tLocal = new Terminal(24, "Local") {ErrorAlias = "'local'"};
            Terminal tFunctionLocal = new Terminal(25, "FunctionLocal") {ErrorAlias = "'FunctionLocal'"};
            Terminal tReturn = new Terminal(26, "Return") {ErrorAlias = "'return'"};
            Terminal tNil = new Terminal(27, "Nil") {ErrorAlias = "'nil'"};
            Terminal tTrue = new Terminal(28, "True") {ErrorAlias = "'true'"};
            Terminal tFalse = new Terminal(29, "False") {ErrorAlias = "'false'"};
            // String and Number have no ErrorAlias, so error messages show their plain names.
            Terminal tString = new Terminal(2, "String");
            Terminal tDot = new Terminal(45, "Dot") {ErrorAlias = "'.'"};
            Terminal tEqual = new Terminal(30, "Equal") {ErrorAlias = "'=='"};
            Terminal tNotEqual = new Terminal(31, "NotEqual") {ErrorAlias = "'~='"};
            Terminal tAssignment = new Terminal(32, "Assignment") {ErrorAlias = "'='"};
            Terminal tPlus = new Terminal(33, "Plus") {ErrorAlias = "'+'"};
            Terminal tMinus = new Terminal(34, "Minus") {ErrorAlias = "'-'"};
            Terminal tMultiplication = new Terminal(35, "Multiplication") {ErrorAlias = "'*'"};
            Terminal tDivision = new Terminal(36, "Division") {ErrorAlias = "'/'"};
            Terminal tComma = new Terminal(38, "Comma") {ErrorAlias = "','"};
            // LastComma (37) is a second comma terminal: NameListWithAssign expects it just before
            // the assigned name, and FieldSep accepts it alongside Comma.
            Terminal tLastComma = new Terminal(37, "LastComma") {ErrorAlias = "','"};
            Terminal tSemiColon = new Terminal(39, "SemiColon") {ErrorAlias = "';'"};
            Terminal tColon = new Terminal(40, "Colon") {ErrorAlias = "':'"};
            Terminal tHigh = new Terminal(41, "High") {ErrorAlias = "'^'"};
            Terminal tModulo = new Terminal(42, "Modulo") {ErrorAlias = "'%'"};
            Terminal tTwoDots = new Terminal(44, "TwoDots") {ErrorAlias = "'..'"};
            Terminal tThreeDots = new Terminal(43, "ThreeDots") {ErrorAlias = "'...'"};
            Terminal tBigger = new Terminal(47, "Bigger") {ErrorAlias = "'>'"};
            Terminal tBiggerEqual = new Terminal(46, "BiggerEqual") {ErrorAlias = "'>='"};
            Terminal tSmaller = new Terminal(49, "Smaller") {ErrorAlias = "'<'"};
            Terminal tSmallerEqual = new Terminal(48, "SmallerEqual") {ErrorAlias = "'<='"};
            Terminal tAnd = new Terminal(50, "And") {ErrorAlias = "'and'"};
            Terminal tOr = new Terminal(51, "Or") {ErrorAlias = "'or'"};
            Terminal tNot = new Terminal(52, "Not") {ErrorAlias = "'not'"};
            Terminal tDiamond = new Terminal(53, "Diamond") {ErrorAlias = "'#'"};
            Terminal tNumber = new Terminal(54, "Number");

            // These three terminals are only used together, in this order, by the MultiLineString
            // production.
            Terminal tMultiString = new Terminal(69, "MultiLineStringStartDelimiter");
            Terminal tMultiString2 = new Terminal(71, "MultiLineStringText");
            Terminal tMultiString3 = new Terminal(70, "MultiLineStringEndDelimiter");
            // Names are split into role-specific terminals (function, table, field, dotted,
            // assigned), so the first token alone picks the alternative in Var1, Assign and
            // FuncName1.
            Terminal tFuncName = new Terminal(60, "FuncName");
            Terminal tTabName = new Terminal(59, "TabName");
            Terminal tFieldName = new Terminal(57, "FieldName");
            Terminal tFieldNameWithAssign = new Terminal(56, "FieldNameWithAssign");
            Terminal tDotName = new Terminal(58, "DotName");
            Terminal tName = new Terminal(61, "Name");
            Terminal tNameWithAssign = new Terminal(55, "Name with assignment");
            Terminal tGoto = new Terminal(72, "Goto") {ErrorAlias = "'goto'"};
            Terminal tDoubleColon = new Terminal(73, "DoubleColon") {ErrorAlias = "'::'"};
            #endregion
            #region Non-Terminals

            // All non-terminals are created before any production is assigned because the
            // productions refer to each other recursively, for example Exp through Exp2 and Var1
            // back to Exp.
            NonTerminal nChunk = new NonTerminal("Chunk");
            NonTerminal nBlock = new NonTerminal("Block");
            NonTerminal nStat = new NonTerminal("Stat");
            NonTerminal nLastStat = new NonTerminal("LastStat");
            NonTerminal nFuncName1 = new NonTerminal("FuncName1");
            NonTerminal nVarList1 = new NonTerminal("VarList1");
            NonTerminal nVar1 = new NonTerminal("Var1");
            NonTerminal nNameList = new NonTerminal("NameList");
            NonTerminal nNameListWithAssign = new NonTerminal("NameListWithAssign");
            NonTerminal nExpList1 = new NonTerminal("ExpList1");
            NonTerminal nExp = new NonTerminal("Exp");
            NonTerminal nExp2 = new NonTerminal("Exp2");
            NonTerminal nMultiLineString = new NonTerminal("MultiLineString");
            NonTerminal nSuffix = new NonTerminal("Suffix");
            NonTerminal nArgs = new NonTerminal("Args");
            NonTerminal nFunction = new NonTerminal("Function");
            NonTerminal nFuncBody = new NonTerminal("FuncBody");
            NonTerminal nParList1 = new NonTerminal("ParList1");
            NonTerminal nTableConstructor = new NonTerminal("TableConstructor");
            NonTerminal nFieldList = new NonTerminal("FieldList");
            NonTerminal nField = new NonTerminal("Field");
            NonTerminal nFieldSep = new NonTerminal("FieldSep");
            NonTerminal nBinOp = new NonTerminal("BinOp");
            NonTerminal nUnOp = new NonTerminal("UnOp");
            NonTerminal nAssign = new NonTerminal("Assign");
            #endregion
            #region Productions

            // A chunk is any number of blocks, so empty input matches the root.
            nChunk.Production = nBlock.ZeroOrMore();
            // Statements may each be followed by an optional semicolon, and at most one return or
            // break may close the block, e.g. "x = 1; return x".
            nBlock.Production = (nStat + tSemiColon.Optional()).ZeroOrMore() + (nLastStat + tSemiColon.Optional()).Optional();
            // The first alternative covers plain variable chains such as calls, optionally
            // followed by an assignment; every other alternative begins with its own keyword or
            // marker terminal, so the leading token chooses the branch.
            nStat.Production = ( 
                                    nVarList1.Optional() + nAssign.Optional() 
                                    |
                                    (tDo + nBlock + tEnd)
                                    |
                                    (tWhile + nExp + tDo + nBlock + tEnd)
                                    |
                                    (tRepeat + nBlock + tUntil + nExp)
                                    |
                                    (tIf + nExp + tThen + nBlock 
                                        + (tElseIf + nExp + tThen + nBlock).ZeroOrMore() 
                                        + (tElse + nBlock).Optional() 
                                    + tEnd)
                                    |
                                    (tNumericalFor + tNameWithAssign + tAssignment + nExp +
                                     (tComma + nExp).ZeroOrMore() + tDo  + nBlock + tEnd)
                                    |
                                    (tFor + nNameList + tIn + nExpList1 + tDo  + nBlock + tEnd)
                                    |
                                    ( tFunction + nFuncName1 + nFuncBody )
                                    |
                                    ( tFunctionLocal + tFunction + nFuncName1 + nFuncBody )
                                    |
                                    ( tLocal + nNameListWithAssign )
                                    |
                                    (tGoto + tName)
                                    |
                                    (tDoubleColon + tName + tDoubleColon)
                                );

            // Both forms end in '=' and an expression list; the second handles subscripted
            // targets, e.g. "t[1] = v" as FieldNameWithAssign t, OpenSqBracket, 1, ']', '=', v.
            nAssign.Production = ( 
                                    (tNameWithAssign + tAssignment + nExpList1)
                                    |
                                    (
                                      tFieldNameWithAssign + (tOpenSqBracket + nExp + tCloseSqBracket).OneOrMore()
                                      +
                                      (tFollowingSqBracket + nExp + tCloseSqBracket).ZeroOrMore()
                                      +
                                      tAssignment
                                      +
                                      nExpList1
                                    )
                                  );

            // Because LastStat is used only at the tail of Block, return and break can only appear
            // as the last statement of a block.
            nLastStat.Production = (tReturn + nExpList1.Optional()) | tBreak;
            // For "a.b:c" this reads DotName a, Dot, FuncName b, then Colon and Name c for the
            // method part.
            nFuncName1.Production = (tDotName + tDot).ZeroOrMore() + tFuncName + (tColon + tName).Optional();

            nVarList1.Production = nVar1 + (tComma + nVar1).ZeroOrMore();
            // Most alternatives end by allowing further Var1 parts, which chains accesses;
            // "f(1).x" reads FuncName f with Args "(1)", then Var1 as Dot followed by Var1 as Name
            // x.
            nVar1.Production =  (
                                    tName
                                    |
                                    (tColon + nVar1)
                                    |
                                    (tDotName + nVar1)
                                    |
                                    (tDot + nVar1.Optional())
                                    |
                                    (
                                      tFuncName 
                                      + 
                                      (tColon + tName).Optional()
                                      + 
                                      nArgs
                                      +
                                      nVar1.ZeroOrMore()
                                    )
                                    |
                                    (
                                       tFieldName
                                       + 
                                       (tOpenSqBracket + nExp + tCloseSqBracket).OneOrMore()
                                       + 
                                       nVar1.ZeroOrMore()
                                    )
                                    |
                                    (
                                     tFollowingSqBracket
                                     +
                                     nExp
                                     +
                                     tCloseSqBracket
                                     +
                                     nVar1.ZeroOrMore()
                                    )
                                    |
                                    (
                                     tOpenBracket 
                                     +
                                     nExp
                                     +
                                     tCloseBracket
                                     +
                                     nVar1.ZeroOrMore()
                                    )
                                    |
                                    (tTabName + nTableConstructor)
                                    |
                                    nTableConstructor
                                ) ;

            // Comma-separated names, at least one, as used by for-in loops and parameter lists.
            nNameList.Production = tName + (tComma + tName).ZeroOrMore();
            // "local a, b = 1, 2" reads NameList a, then LastComma, NameWithAssign b, '=' and the
            // list; "local a = 1" takes the second alternative, and "local a, b" the first without
            // its optional part.
            nNameListWithAssign.Production = (nNameList + (tLastComma + tNameWithAssign + tAssignment + nExpList1).Optional())
                                            |
                                             (tNameWithAssign + tAssignment + nExpList1);
            // One or more expressions separated by commas.
            nExpList1.Production = nExp + (tComma + nExp).ZeroOrMore();

            // Operands and operators are collected as a flat alternating list with no precedence,
            // so "1 + 2 * 3" gives Exp2 1, Plus, Exp2 2, Multiplication, Exp2 3.
            nExp.Production = nExp2 + (nBinOp + nExp2).ZeroOrMore();
            // A string or multiline string absorbs trailing ".." concatenations itself, and a
            // unary operator takes a whole Exp, so "-a + b" reads UnOp Minus applied to "a + b".
            nExp2.Production = (tNil | tTrue | tFalse | tNumber | (tString + (tTwoDots + nExp).ZeroOrMore()) |
                                nMultiLineString + (tTwoDots + nExp).ZeroOrMore())
                               | tThreeDots | nFunction | nVar1
                               | (nUnOp + nExp);

            // A multiline string is exactly its start delimiter, one text token and its end
            // delimiter.
            nMultiLineString.Production = tMultiString + tMultiString2 + tMultiString3;

            // Call arguments take three shapes: a parenthesized list that may be empty, a table
            // constructor, or a string literal with optional ".." continuations.
            nArgs.Production =  (
                                    (tOpenBracket + nExpList1.Optional() + tCloseBracket) 
                                    |
                                    nTableConstructor
                                    |
                                    (tString + (tTwoDots + nExp).ZeroOrMore())
                                    |
                                    (nMultiLineString + (tTwoDots + nExp).ZeroOrMore())
                                )
                                ;

            // An anonymous function expression, which shares FuncBody with named function
            // statements.
            nFunction.Production = tFunction + nFuncBody;
            // Parentheses are required even with no parameters, and the body block must close with
            // 'end'.
            nFuncBody.Production = (tOpenBracket + nParList1.Optional() + tCloseBracket) + nBlock + tEnd;
            // Parameters are either names optionally ending in ", ...", or "..." alone.
            nParList1.Production = (nNameList + (tComma + tThreeDots).Optional()) | tThreeDots;
            // Braces with an optional field list, so "{}" is a valid table.
            nTableConstructor.Production = tOpenBrace + nFieldList.Optional() + tCloseBrace;
            // A separator may trail the last field, so "{1, 2,}" and "{1; 2;}" both match.
            nFieldList.Production = nField + (nFieldSep + nField).ZeroOrMore() + (nFieldSep.Optional());
            // The three field forms are "[k] = v", "name = v" and a plain positional expression.
            nField.Production = (tOpenSqBracket + nExp + tCloseSqBracket + tAssignment + nExp) | (tNameWithAssign + tAssignment + nExp) | nExp;
            // LastComma is accepted here as well, so either comma terminal can separate fields.
            nFieldSep.Production = tComma | tSemiColon | tLastComma;

            // TwoDots is listed as a binary operator too, so concatenation also works after
            // operands that are not string literals.
            nBinOp.Production = tPlus | tMinus | tMultiplication | tDivision | tHigh | tModulo |
                                tTwoDots |
                                tSmaller | tSmallerEqual | tBigger | tBiggerEqual |
                                tEqual | tNotEqual | tAnd | tOr;
            // Unary operators are minus, 'not' and '#'.
            nUnOp.Production = tMinus | tNot | tDiamond;
            #endregion
            // Set starting root
            this.Root = nChunk;
        }

        /// <summary>
        /// Recovery step that moves the token reader ahead to token id 23, the id given to the
        /// Function terminal, then tells the parser to continue.
        /// </summary>
        private IParserErrorResult AdvanceToDefaultState(IParserState state)
        {
            state.TokenReader.AdvanceTo(23);
            return ParserErrorResults.Continue;
        }

        /// <summary>
        /// Recovery step that skips tokens until the look-ahead is End (11), a token _statement can
        /// start with, or end of input; it returns Continue in every case.
        /// </summary>
        private IParserErrorResult AdvanceToStatementOrBlockEnd(IParserState state)
        {
            while ((!state.TokenReader.IsAtEnd))
            {
                // The End check comes first so an enclosing block can still close at 'end' before
                // statement matching is tried.
                if ((state.TokenReader.LookAheadToken.Id == 11) || _statement.CanMatch(state))
                {
                    return ParserErrorResults.Continue;
                }
                // Advancing by one token only when neither test matched ensures each loop pass
                // makes progress toward end of input.
                state.TokenReader.Advance();
            }
            return ParserErrorResults.Continue;
        }

        /// <summary>
        /// True while there is input left and the next token is not End (11), so a block keeps
        /// reading child statements until 'end' or end of input.
        /// </summary>
        private bool CanMatchBlockChildStatement(IParserState state)
        {
            return !state.TokenReader.IsAtEnd && (state.TokenReader.LookAheadToken.Id != 11);
        }

        /// <summary>
        /// True when the next token is a Name (61) and the token after it is OpenBracket (3), as in
        /// "print(".
        /// </summary>
        private bool CanMatchFunctionAccessExpression(IParserState state)
        {
            return (state.TokenReader.LookAheadToken.Id == 61) && (state.TokenReader.GetLookAheadToken(2).Id == 3);
        }
    }
}
