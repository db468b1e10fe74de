/*
 * Property-only attribute storing one integer, read back through Value, applied at most once.
 */
using System;

namespace Obdenix.Designer.Core
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	class MockPropertyOrderAttribute : Attribute
	{
		public int Value { get; }

		public MockPropertyOrderAttribute(int value)
		{
			Value = value;
		}
	}
}
