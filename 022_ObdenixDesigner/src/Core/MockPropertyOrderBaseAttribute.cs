/*
 * Property-only attribute holding a single integer exposed as Value, allowed once per property.
 */
using System;

namespace Obdenix.Designer.Core
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	class MockPropertyOrderBaseAttribute : Attribute
	{
		public int Value { get; }

		public MockPropertyOrderBaseAttribute(int value)
		{
			Value = value;
		}
	}
}
