namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Specifies the position of contextmenu items before or after items from a block.
    /// </summary>
    public enum ContextMenuBlockPositions
    {
        AtTheStart,
        AtTheEnd,
        BeforeInputSwitch,
        BeforeCollapse,
        BeforeSaveBlock,
        BeforeDisableBlock,
        BeforeDeleteBlock,
        BeforeWrapIn,
        BeforeDebugItems,
    }


    /// <summary>
    /// Specifies the position of contextmenu items before or after items from a workspace.
    /// </summary>
    public enum ContextMenuWorkspacePositions
    {
        AtTheStart,
        AtTheEnd,
        BeforeCollapse,
        BeforeDelete,
        BeforeCopyAll,
        BeforeCreate,
        BeforeDebugItems,
    }


    /// <summary>
    /// Operator precedence for generated code: lower values bind tighter.
    /// </summary>
    public enum Order
    {
        Atomic,         // 0 "".     NEW.     x.y     fn()     [x]
        High,           // 1 new     x.y      fn()    [x]
        Exponentiation,  // 2 **      Right to left (for unary operators)
        Unary,          // 3 ++ -- !         No associativity (for + - unary operators).
        Multiplicative, // 4 * / %           Left to right
        Additive,       // 5 + -

        Concatenation,  // 6 + .             Left to right

        Relational,     // 7 > < >= <=
        And,            // 8 &&              Left to right
        Or,             // 9 || ?:           Left to right

        /// <summary>
        /// Kept apart from the others so it is looser than every real operator.
        /// </summary>
        None = 99       // 99 (...)
    }


    public enum FieldAlignment
    {
        Left, Right, Centre
    }


    public enum FieldVAlignment
    {
        /// <summary>
        /// The order of these members fixes their underlying values.
        /// </summary>
        CentreAroundSpecialElements,
        CentreOfRow,
        TopOfRow,
        CentreOfInput,
    }


    public enum BlockValidationResultTypes
    {
        Error,
        Warning
    }


    public enum NameType
    {
        Variable,
        DeveloperVariable,
        Procedure
    }


    public enum PopupBalloonTailPlacement
    {
        TopCenter,
        BottomCenter
    }
}
