namespace Obdenix.Localization
{
    /// <summary>
    /// Names of the resource keys the building blocks look up, checked by the compiler.
    /// </summary>
    internal static class Keys
    {
        public const string SnippetsCollection_AtEnd = nameof(SnippetsCollection_AtEnd);
        public const string SnippetsCollection_AtStart = nameof(SnippetsCollection_AtStart);
        public const string SnippetsCollection_FillString = nameof(SnippetsCollection_FillString);
        public const string SnippetsCollection_UntilItHas = nameof(SnippetsCollection_UntilItHas);
        public const string SnippetsCollection_characters = nameof(SnippetsCollection_characters);
        public const string StringCharAtBlock_FirstLetter = nameof(StringCharAtBlock_FirstLetter);
        public const string StringCharAtBlock_FromEnd = nameof(StringCharAtBlock_FromEnd);
        public const string StringCharAtBlock_FromStart = nameof(StringCharAtBlock_FromStart);
        public const string StringCharAtBlock_LastLetter = nameof(StringCharAtBlock_LastLetter);
        public const string StringIndexOfBlock_First = nameof(StringIndexOfBlock_First);
        public const string StringIndexOfBlock_Last = nameof(StringIndexOfBlock_Last);
        public const string StringStartsOrEndsWithBlock_Ends = nameof(StringStartsOrEndsWithBlock_Ends);
        public const string StringStartsOrEndsWithBlock_Starts = nameof(StringStartsOrEndsWithBlock_Starts);
        public const string StringTrimBlock_BothSides = nameof(StringTrimBlock_BothSides);
        public const string StringTrimBlock_LeftSide = nameof(StringTrimBlock_LeftSide);
        public const string StringTrimBlock_RightSide = nameof(StringTrimBlock_RightSide);
        public const string _General_AddNewInputForTheJoinFunction = nameof(_General_AddNewInputForTheJoinFunction);
        public const string _General_CreateAPieceOfTextByJoiningTogetherAnyNumberOfItems_ = nameof(_General_CreateAPieceOfTextByJoiningTogetherAnyNumberOfItems_);
        public const string _General_CreateTextWith = nameof(_General_CreateTextWith);
        public const string _General_DeleteCurrentInput = nameof(_General_DeleteCurrentInput);
        public const string _General_Find_1 = nameof(_General_Find_1);
        public const string _General_GetSubstringFrom = nameof(_General_GetSubstringFrom);
        public const string _General_In = nameof(_General_In);
        public const string _General_InText = nameof(_General_InText);
        public const string _General_IsEmpty = nameof(_General_IsEmpty);
        public const string _General_LengthOf = nameof(_General_LengthOf);
        public const string _General_OccurrenceOfText = nameof(_General_OccurrenceOfText);
        public const string _General_ReplaceAllOccurancesOfSomeTextWithinSomeOtherText_ = nameof(_General_ReplaceAllOccurancesOfSomeTextWithinSomeOtherText_);
        public const string _General_Replace_1 = nameof(_General_Replace_1);
        public const string _General_ReturnACopyOfTheTextWithSpacesRemovedFromOneOrBothEnds_ = nameof(_General_ReturnACopyOfTheTextWithSpacesRemovedFromOneOrBothEnds_);
        public const string _General_ReturnsABooleanValueIfTheFirstTextStartsOrEndsWithinTheSecon = nameof(_General_ReturnsABooleanValueIfTheFirstTextStartsOrEndsWithinTheSecon);
        public const string _General_ReturnsASpecifiedPortionOfTheText_ = nameof(_General_ReturnsASpecifiedPortionOfTheText_);
        public const string _General_ReturnsTheIndexOfTheFirstOrLastOccurrenceOfTheFirstTextInThe = nameof(_General_ReturnsTheIndexOfTheFirstOrLastOccurrenceOfTheFirstTextInThe);
        public const string _General_ReturnsTheNumberOfLetters_includingSpaces_InTheProvidedText_ = nameof(_General_ReturnsTheNumberOfLetters_includingSpaces_InTheProvidedText_);
        public const string _General_ReturnsTrueIfTheProvidedTextIsEmpty_ = nameof(_General_ReturnsTrueIfTheProvidedTextIsEmpty_);
        public const string _General_Reverse = nameof(_General_Reverse);
        public const string _General_ReversesTheOrderOfTheCharactersInTheText_ = nameof(_General_ReversesTheOrderOfTheCharactersInTheText_);
        public const string _General_To3 = nameof(_General_To3);
        public const string _General_TrimSpacesFrom = nameof(_General_TrimSpacesFrom);
        public const string _General_With = nameof(_General_With);
    }
}
