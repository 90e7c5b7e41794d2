using System;
using Microsoft.VisualBasic.CompilerServices;

namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	/// <summary>
	/// Late-bound calls with VB's overload resolution and argument conversions.
	/// </summary>
	internal static class DynamicDispatch
	{
		/// <summary>
		/// Null args read a property or field.
		/// </summary>
		public static object Invoke(string name, object instance, object[] args) =>
			NewLateBinding.LateGet(instance, null, name, args ?? new object[0], null, null, null);

		public static object InvokeStatic(string name, Type type, object[] args) =>
			NewLateBinding.LateGet(null, type, name, args ?? new object[0], null, null, null);

		public static bool IsPrimitive(Type type) =>
			type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan);
	}
}
