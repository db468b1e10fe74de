namespace Obdenix.Designer.Scripting.Mocks
{
    // No [MockBlock] attribute here - this is passed as method parameter and not to be used as property in another block.
    class QuadraticEaseFunctionMock : EaseFunctionMock
    {
        /// <summary>
        /// easingMode is not stored; the constructor only documents its signature.
        /// </summary>
        public QuadraticEaseFunctionMock(EasingModeMock easingMode)
        {
        }

  

      
    }

}
