/*
 * Lets script code reach arbitrary objects through name-based GetValue and Invoke calls made via
 * DynamicDispatch, with results wrapped the same way. Wrap returns value types, enums, primitives,
 * arrays of those, and MarshalByRefObject instances as they are, and puts every other object in a
 * new proxy. Failures become null, except security exceptions from Invoke, which propagate.
 */
using System;
using System.Reflection;
using System.Security;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	internal sealed class ProxyObject : MarshalByRefObject, IDynamicObject
	{
		private readonly object _instance;

		private readonly string _pageReportGuid;

		public ProxyObject(object instance, string pageReportGuid)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}
			_instance = instance;
			_pageReportGuid = pageReportGuid;
		}

		public object GetValue(string name)
		{
			try
			{
				return Wrap(DynamicDispatch.Invoke(name, _instance, null));
			}
			catch (Exception)
			{
				return null;
			}
		}

		public object Invoke(string name, object[] args)
		{
			try
			{
				// Before each call, a public Guid property on the wrapped object, if it has one,
				// is set to the report identifier passed to the constructor.
				PropertyInfo property = _instance.GetType().GetTypeInfo().GetProperty("Guid");
				if (property != null)
				{
					property.SetValue(_instance, _pageReportGuid);
				}
				return Wrap(DynamicDispatch.Invoke(name, _instance, args));
			}
			catch (SecurityException)
			{
				throw;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static object Wrap(object value)
		{
			if (value == null)
			{
				return null;
			}
			Type type = value.GetType();
			if (IsSerializable(type))
			{
				return value;
			}
			if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				if (IsSerializable(elementType))
				{
					return value;
				}
			}
			if (value is MarshalByRefObject)
			{
				return value;
			}
			return new ProxyObject(value, null);
		}

		private static bool IsSerializable(Type type)
		{
			// Value types and enums count as serializable; reference types count only when
			// DynamicDispatch treats them as primitive.
			if (!type.GetTypeInfo().IsEnum && !type.GetTypeInfo().IsValueType)
			{
				return DynamicDispatch.IsPrimitive(type);
			}
			return true;
		}
	}
}
