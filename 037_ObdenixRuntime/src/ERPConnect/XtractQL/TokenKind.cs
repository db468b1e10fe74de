/*
 * Lists the kinds of token in a query language, starting with NONE and ending with EOT: keywords
 * for selecting from tables and queries, executing functions with their parameter sections,
 * describing objects and reading cubes with measures and dimensions. It also lists kinds for
 * names, tokens that carry a value such as numbers, strings and variables, punctuation, and
 * comparison and logical operators.
 */
using System;

namespace ERPConnect.XtractQL{
    public enum TokenKind {
        NONE,

        // Keywords
        Select,
        Top,
        Skip,
        From,
        Query,
        Table,
        Into,
        Where,
        Include,
        Exclude,
        Using,
        Execute,
        Function,
        Exporting,
        Importing,
        Changing,
        Tables,
        TablesStructure,
        TablesDataTable,
        WithOptions,
        ResultSet,
        Of,
        Describe,
        Get,
        Fields,
        As,
        Variants,
        SelectionParameters,
        Workspace,
        Usergroup,

        TableName,
        QueryName,
        FunctionName,
        Catalog,
        Structure,
        Report,
        ReportName,
        MDX,

        QueryBW,
        CubeName,
        Measures,
        Variables,
        Dimensions,
        DimensionsProperties,

        // Tokens with values
        Integer,
        Number,
        Variable,
        Identifier,
        String,
        StringPassThrough,

        // Symbols
        ParenthesisOpen,
        ParenthesisClose,
        Asterisk,
        Dot,
        Comma,
        Semikolon,
        Equal,
        NotEqual,
        GreaterThan,
        LessThan,
        GreaterThanOrEqual,
        LessThanOrEqual,
        Between ,
        Or,
        And,
        MatchesPattern,
        Not,
        In,
        Is,
        Null,
        EOT,
    }
}
