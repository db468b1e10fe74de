/*
 * A single scalar instruction whose payload is any object. After the base name check, Validate
 * tests the payload against the opcode. AsInstructionSet puts the instruction alone in the scalar
 * list of a new batch.
 */
using System;

#nullable enable
namespace Obdenix.Designer.DataModels
{
    public class ObdenixDataScalarInstruction : ObdenixDataInstruction<object>
    {
        public ObdenixDataScalarInstructionType OpCode { get; set; }

        public ObdenixDataScalarInstruction(string dataSourceName) : base(dataSourceName)
        {
        }

        public override void Validate()
        {
            base.Validate();
            switch (this.OpCode)
            {
                // Set accepts a value of any type, as long as it is not null.
                case ObdenixDataScalarInstructionType.Set:
                    if (this.Data == null)
                    {
                        throw new InvalidOperationException();
                    }
                    return;
                case ObdenixDataScalarInstructionType.Add:
                case ObdenixDataScalarInstructionType.Subtract:
                case ObdenixDataScalarInstructionType.Multiply:
                case ObdenixDataScalarInstructionType.Divide:
                case ObdenixDataScalarInstructionType.Power:
                    // Tests the runtime type of Data, so a boxed value is judged by the type it
                    // was boxed from.
                    if (!this.Data.GetType().IsNumericType())
                    {
                        throw new InvalidOperationException("Arithmetic instruction require a numeric value as data.");
                    }
                    break;
                case ObdenixDataScalarInstructionType.Append:
                    // Null also fails, since null is never a string. Data = 5 and Data = null both
                    // throw for Append.
                    if (!(this.Data is string))
                    {
                        throw new InvalidOperationException("The append instruction is only valid for strings.");
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown instruction type.");
            }
        }

        /// <summary>
        /// The batch holds this same instance, and its ListInstructions stays empty.
        /// </summary>
        public ObdenixDataInstructionSet AsInstructionSet()
        {
            return new ObdenixDataInstructionSet
            {
                ScalarInstructions =
                {
                    this
                }
            };
        }
    }
}
