/*
 * Provides one shared table of global names for expressions. Constants from Constants and Math,
 * plus the aggregate function names, act as variables. The public static methods and properties of
 * Strings, Conversion, DateAndTime, Information, Interaction, VBMath, Math and Convert act as
 * callable functions. All lookups ignore case. GetProperty checks the variables first, then the
 * static property getters. Invoke calls a named function through DynamicDispatch, which chooses
 * the overload, and returns null for unknown names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using GrapeCity.Enterprise.Data.VisualBasicReplacement;

namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	internal class VbGlobals
	{
		public static readonly VbGlobals Instance = new VbGlobals();

		private readonly IDictionary<string, object> _vars;

		private readonly IDictionary<string, Func<object>> _properties = new Dictionary<string, Func<object>>(StringComparer.OrdinalIgnoreCase);

		private readonly IDictionary<string, Func<object[], object>> _funcs = new Dictionary<string, Func<object[], object>>(StringComparer.OrdinalIgnoreCase);

		private VbGlobals()
		{
			// ToDictionary throws on keys that collide when case is ignored, so constant and
			// aggregate names across these sources must be distinct.
			_vars = Concat(GetConstFields(typeof(Constants)), GetConstFields(typeof(Math)), from f in AggregateFunctions.All
																							select new KeyValuePair<string, object>(AggregateFunctions.Name(f), f)).ToDictionary((KeyValuePair<string, object> p) => p.Key, (KeyValuePair<string, object> p) => p.Value, StringComparer.OrdinalIgnoreCase);
			LoadFuncs(typeof(Strings));
			LoadFuncs(typeof(Conversion));
			LoadFuncs(typeof(DateAndTime));
			LoadFuncs(typeof(Information));
			LoadFuncs(typeof(Interaction));
			LoadFuncs(typeof(VBMath));
			LoadFuncs(typeof(Math));
			LoadFuncs(typeof(Convert));
		}

		private static IEnumerable<KeyValuePair<string, object>> GetConstFields(Type type)
		{
			return from f in type.GetTypeInfo().GetFields(BindingFlags.Static | BindingFlags.Public)
				where f.IsLiteral
				select new KeyValuePair<string, object>(f.Name, f.GetValue(null));
		}

		public object GetProperty(string name)
		{
			if (_vars.TryGetValue(name, out object value))
			{
				return value;
			}
			if (!_properties.TryGetValue(name, out Func<object> getter))
			{
				return null;
			}
			return getter();
		}

		public bool IsFunctionDefined(string name)
		{
			return _funcs.ContainsKey(name);
		}

		public object Invoke(string name, object[] args)
		{
			if (!_funcs.TryGetValue(name, out Func<object[], object> value))
			{
				return null;
			}
			return value(args);
		}

		private void LoadFuncs(Type type)
		{
			foreach (IGrouping<string, MethodInfo> overloads in from m in type.GetTypeInfo().GetMethods(BindingFlags.Static | BindingFlags.Public)
														   group m by m.Name)
			{
				string name = overloads.Key;
				// Types load in constructor order, so the first type that defines a name wins; a
				// method name already taken from Strings is not rebound for any later type.
				if (!_funcs.ContainsKey(name))
				{
					_funcs.Add(name, (object[] args) => DynamicDispatch.InvokeStatic(name, type, args));
				}
			}
			PropertyInfo[] properties = type.GetTypeInfo().GetProperties(BindingFlags.Static | BindingFlags.Public);
			foreach (PropertyInfo propertyInfo in properties)
			{
				string propertyName = propertyInfo.Name;
				// A property is skipped when a method or an earlier property already has its name,
				// and in that case it is left out of _properties too.
				if (!_funcs.ContainsKey(propertyName))
				{
					Func<object, object> fn = DynamicMethods.CompileGetter(type, propertyInfo);
					_funcs.Add(propertyName, delegate (object[] args)
					{
						// A property called as a function takes no arguments; passing any argument
						// makes the call return null.
						if (args.Length != 0)
						{
							return null;
						}
						return fn(null);
					});
					_properties.Add(propertyName, () => fn(null));
				}
			}
		}

		private static IEnumerable<T> Concat<T>(params IEnumerable<T>[] sets)
		{
			return from s in sets
				where s != null
				from e in s
				select e;
		}
	}
}
