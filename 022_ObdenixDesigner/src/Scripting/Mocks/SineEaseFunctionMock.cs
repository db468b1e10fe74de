namespace Obdenix.Designer.Scripting.Mocks
{
    // No [MockBlock] attribute here - this is passed as method parameter and not to be used as property in another block.
    class SineEaseFunctionMock : EaseFunctionMock
    {
        /// <summary>
        /// easingMode is not stored; the constructor only documents its signature.
        /// </summary>
        public SineEaseFunctionMock(EasingModeMock easingMode)
        {
        }
    }

}
