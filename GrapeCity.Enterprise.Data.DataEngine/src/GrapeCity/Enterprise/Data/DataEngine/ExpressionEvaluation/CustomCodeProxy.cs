/*
 * Resolves names for custom code by looking first in a table of named instances, each passed
 * through ProxyObject.Wrap at construction, then in an optional instance object, and last in a
 * module object. Invoke skips the named table, tries the instance, then falls back to the module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	internal sealed class CustomCodeProxy : MarshalByRefObject, IDynamicObject
	{
		private readonly IDictionary<string, object> _instances;

		private readonly IDynamicObject _instance;

		private readonly IDynamicObject _module;

		public CustomCodeProxy(IDynamicObject instance, IEnumerable<KeyValuePair<string, object>> instances, IDynamicObject module)
		{
			_instance = instance;
			_instances = instances.ToDictionary((KeyValuePair<string, object> t) => t.Key, (KeyValuePair<string, object> t) => ProxyObject.Wrap(t.Value));
			_module = module;
		}

		public object GetValue(string name)
		{
			if (_instances.TryGetValue(name, out object value))
			{
				return value;
			}
			if (_instance != null)
			{
				object instanceValue = _instance.GetValue(name);
				if (instanceValue != null)
				{
					return instanceValue;
				}
			}
			return _module.GetValue(name);
		}

		public object Invoke(string name, object[] args)
		{
			if (_instance != null)
			{
				object result = _instance.Invoke(name, args);
				// A null result from the instance counts as not found, so the same call is then
				// tried on the module.
				if (result != null)
				{
					return result;
				}
			}
			// Any exception from the module call is turned into a null result.
			try
			{
				return _module.Invoke(name, args);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
