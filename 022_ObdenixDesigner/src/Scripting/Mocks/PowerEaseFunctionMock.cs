namespace Obdenix.Designer.Scripting.Mocks
{
    // No [MockBlock] attribute here - this is passed as method parameter and not to be used as property in another block.
    class PowerEaseFunctionMock : EaseFunctionMock
    {
        /// <summary>
        /// The constructor arguments are not stored; these overloads exist only so scripts can see
        /// the constructor signatures.
        /// </summary>
        public PowerEaseFunctionMock(EasingModeMock easingMode)
        {
        }

        public PowerEaseFunctionMock(EasingModeMock easingMode, double power)
        {
            
        }
    }

}
