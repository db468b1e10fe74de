/*
 * Exception thrown when an ABAP type has no RFC type equivalent; the message names the type.
 */
using Wellano.Extractors.Common;
using System;

namespace Wellano.Extractors.Table
{
	internal class AbapToRfcTypeConversionException : InvalidOperationException
	{
		public AbapToRfcTypeConversionException(ERPConnect.AbapType type)
			: base($"Cannot convert type ABAP type {type} to RFC type")
		{
		}
	}
}
