using System;
using System.Reflection;

namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	internal static class DynamicMethods
	{
		/// <summary>
		/// A getter taking the instance, null for a static property.
		/// </summary>
		public static Func<object, object> CompileGetter(Type type, PropertyInfo property) => instance => property.GetValue(instance);
	}
}
