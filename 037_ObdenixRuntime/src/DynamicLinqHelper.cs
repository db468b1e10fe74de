/*
 * Builds runtime classes from list column definitions with DynamicClassFactory from
 * System.Linq.Dynamic.Core, and creates instances of them or of closed generic types through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Xml.XPath;
using Newtonsoft.Json;
using Obdenix.Common.Logging;
using Obdenix.Common;
using System.Collections;
using HtmlAgilityPack;
using System.Linq.Dynamic.Core;

namespace Obdenix.Runtime
{
	public static class DynamicLinqHelper
	{
		#region public methods

		public static IList<DynamicProperty> CreateDynamicPropertyListForColumns(ListElementColumnCollection columns)
		{
			return columns.ForEach(c => c.ToDynamicProperty()).ToList();
		}

		public static Type CreateType(IList<DynamicProperty> properties)
		{
			return DynamicClassFactory.CreateType(properties);
		}

		public static T CreateGenericInstance<T>(Type type, Type[] typeArguments, params object[] ctorParameters)
		{
			Type genericListType = type.MakeGenericType(typeArguments);
			// Invokes whichever constructor GetConstructors lists first, so ctorParameters must
			// fit that one.
			return (T)genericListType.GetConstructors().First().Invoke(ctorParameters);
		}

		public static object CreateInstanceWithValues(Type objectType, DataElementCollection values)
		{
			// Each value is set on the public property whose name matches exactly; a name with no
			// such property leaves prop null, and the call throws.
			var instance = Activator.CreateInstance(objectType);

			values.ForEach(p =>
			{
				var prop = objectType.GetProperty(p.Name);
				prop.SetValue(instance, p.Value);
			});

			return instance;
		}
		#endregion
	}
}
