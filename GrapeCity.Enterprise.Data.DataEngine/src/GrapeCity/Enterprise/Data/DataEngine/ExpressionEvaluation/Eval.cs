/*
 * Turns parsed expression trees into EvalFn delegates that are built once and then run against
 * many contexts. Compile dispatches on the node kind. Names become field reads, VB globals or
 * application values, and operators map to the VB runtime's late-bound operators. Calls are routed
 * in turn to aggregate-context functions, Previous and the lookups, the function registry and VB
 * functions, and last to late-bound member calls. Work that depends only on the tree, such as
 * field ordinals, constant values and the choice of function, happens at compile time, so the
 * returned closures do only per-record work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Fennetix.Data.DataEngine.Functions;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing;
using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using Microsoft.VisualBasic.CompilerServices;

namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	/// <summary>
	/// Compiles expression trees into functions of an evaluation context, with VB semantics on Variants.
	/// </summary>
	internal static class Eval
	{
		public delegate Variant EvalFn(IContext context);

		public interface IContext
		{
			RecordSet Data { get; }

			IExpressionContext App { get; }
		}

		public interface ILookupStore<TIndexKey>
		{
			IEnumerable<Record> LookupRecords(string dataSetName, Func<Record, Variant> keyFn, Variant key);

			Record LookupRecord(string dataSetName, TIndexKey indexId, Func<Record, Variant> keyFn, Variant key);
		}

		public sealed class CompileContext
		{
			/// <summary>
			/// The ordinals of the data set's fields; a field it does not name reads as Nothing.
			/// </summary>
			public IDictionary<string, int> FieldNameIndex { get; set; }

			/// <summary>
			/// The source of fields that arrive already aggregated, if any.
			/// </summary>
			public IAggregateDataProvider AggregateDataProvider { get; set; }
		}

		/// <summary>
		/// The records an expression sees: a record set, or one record of it.
		/// </summary>
		public sealed class Context : IContext
		{
			/// <summary>
			/// Set only for one-record contexts; the parent's records then become this context's
			/// Data.
			/// </summary>
			private readonly Context _parent;
			private RecordSet _data;

			public Context(RecordSet data, IExpressionContext app, ILookupStore<ExpressionInfo> lookup)
			{
				_data = data ?? RecordSet.Empty;
				App = app;
				Lookup = lookup;
			}

			public Context(Record record, Context parent, IExpressionContext app, ILookupStore<ExpressionInfo> lookup)
			{
				Record = record;
				_parent = parent;
				// A null record gets an empty set at once; otherwise _data stays null until Data
				// fills it on first read.
				_data = record == null ? RecordSet.Empty : null;
				App = app;
				Lookup = lookup;
			}

			/// <summary>
			/// A context over one record at rowIndex; nothing evaluated reads the row index.
			/// </summary>
			public Context(Record record, IExpressionContext app, ILookupStore<ExpressionInfo> lookup, int rowIndex)
				: this(record, null, app, lookup)
			{
			}

			public Record Record { get; }

			/// <summary>
			/// The records of the parent, or the context's own record; none without a record.
			/// </summary>
			public RecordSet Data => _data ?? (_data = _parent?.Data ?? new RecordSet(new[] { Record }));

			public IExpressionContext App { get; }

			public ILookupStore<ExpressionInfo> Lookup { get; }
		}

		/// <summary>
		/// Constants are converted once, here, and every call returns that same Variant. A node
		/// kind not listed compiles to a function that always returns Nothing.
		/// </summary>
		public static EvalFn Compile(ExpressionInfo expr, CompileContext context = null)
		{
			switch (expr)
			{
				case ConstantExpressionInfo constant:
					Variant value = Variant.FromObject(constant.Value);
					return _ => value;
				case IdentifierExpressionInfo identifier:
					return CompileName(identifier, context);
				case CompoundExpressionInfo compound:
					return CompileOperator(compound, context);
				case IntrinsicCastExpressionInfo cast:
					// A cast is compiled as the one-argument registry function named after its
					// intrinsic type.
					Func<Variant, Variant> convert = FunctionRegistry.FindSingleArgumentFunction(cast.IntrinsicType.ToString());
					EvalFn operand = Compile(cast.Value, context);
					return ctx => convert(operand(ctx));
				case FunctionExpressionInfo call:
					return CompileCall(call, context);
			}
			return _ => Variant.Null;
		}

		/// <summary>
		/// Matches a field value followed by members, with group 1 as the field part and group 2 as
		/// the member path; Fields!Price.Value.Length gives Fields!Price.Value and Length.
		/// </summary>
		private static readonly Regex FieldMember = new Regex(@"^(Fields!\w+\.Value)\.(.+)$", RegexOptions.IgnoreCase);

		private static bool IsFieldValue(ExpressionInfo expression) =>
			expression is IdentifierExpressionInfo identifier && (identifier.FieldName != null || FieldMember.IsMatch(identifier.Name));

		/// <summary>
		/// A Context gives its own Record, which is null for a set context; any other context gives
		/// its data's first record, or null when the data is empty.
		/// </summary>
		private static Record GetRecord(IContext ctx) => ctx is Context context ? context.Record : ctx.Data.FirstOrDefault();

		private static EvalFn CompileName(IdentifierExpressionInfo identifier, CompileContext context)
		{
			string fieldName = identifier.FieldName;
			if (fieldName != null)
			{
				if (context?.FieldNameIndex == null)
				{
					return ctx => Variant.FromObject(new Fields(GetRecord(ctx))[fieldName]?.Value);
				}
				// The ordinal is found once at compile time. A name missing from the index gives
				// -1, and the function then returns Nothing for every record, as it also does when
				// a record is shorter than the ordinal.
				int ordinal = context.FieldNameIndex.TryGetValue(fieldName, out int index) ? index : -1;
				return ctx => GetRecord(ctx) is Record record && ordinal >= 0 && ordinal < record.Count ? record[ordinal] : Variant.Null;
			}
			Match member = FieldMember.Match(identifier.Name);
			if (member.Success)
			{
				EvalFn field = CompileName(new IdentifierExpressionInfo(member.Groups[1].Value, member.Groups[1].Value), context);
				// A member path such as A.B becomes A then B, each read from the value before it.
				string[] members = member.Groups[2].Value.Split('.');
				return ctx => Variant.FromObject(GetMembers(field(ctx).ToObject(), members, 0));
			}
			return ctx => Variant.FromObject(ResolveName(identifier.Name, ctx));
		}

		/// <summary>
		/// A VB constant or property first, then the caller's value; the parts of a dotted name after
		/// the first are members of the value before them.
		/// </summary>
		private static object ResolveName(string name, IContext ctx)
		{
			string[] parts = name.Split('.');
			// VB globals take precedence over the application's values for the first part of the
			// name.
			object value = GetMembers(VbGlobals.Instance.GetProperty(parts[0]) ?? ctx.App?.GetValue(parts[0]), parts, 1);
			// When the dotted lookup yields null, the last part alone is tried as a VB property,
			// so a.b falls back to the VB property b.
			return value ?? (parts.Length > 1 ? VbGlobals.Instance.GetProperty(parts[parts.Length - 1]) : null);
		}

		private static object GetMembers(object value, string[] names, int start)
		{
			for (int i = start; i < names.Length && value != null; i++)
			{
				// Dynamic objects resolve members themselves; anything else goes through late
				// binding with no arguments. A null stops the walk and becomes the result.
				value = value is IDynamicObject dynamic ? dynamic.GetValue(names[i]) : DynamicDispatch.Invoke(names[i], value, null);
			}
			return value;
		}

		private static EvalFn CompileOperator(CompoundExpressionInfo compound, CompileContext context)
		{
			// Unary operators have no left operand and use only right; the binary cases read both.
			EvalFn left = compound.InfoLeft == null ? null : Compile(compound.InfoLeft, context);
			EvalFn right = Compile(compound.InfoRight, context);
			Func<object, object, object> op;
			switch (compound.OperatorType)
			{
				case OperatorType.AndAlso:
					// AndAlso and OrElse evaluate right only when left does not already decide the
					// result.
					return ctx => new Variant(Conversions.ToBoolean(left(ctx).ToObject()) && Conversions.ToBoolean(right(ctx).ToObject()));
				case OperatorType.OrElse:
					return ctx => new Variant(Conversions.ToBoolean(left(ctx).ToObject()) || Conversions.ToBoolean(right(ctx).ToObject()));
				case OperatorType.Is:
					// Is and IsNot compare the stored objects by reference, not by value.
					return ctx => new Variant(ReferenceEquals(left(ctx).ToObject(), right(ctx).ToObject()));
				case OperatorType.IsNot:
					return ctx => new Variant(!ReferenceEquals(left(ctx).ToObject(), right(ctx).ToObject()));
				case OperatorType.Not:
					return ctx => Variant.FromObject(Operators.NotObject(right(ctx).ToObject()));
				case OperatorType.Negate:
					return ctx => Variant.FromObject(Operators.NegateObject(right(ctx).ToObject()));
				case OperatorType.Plus:
					return ctx => Variant.FromObject(Operators.PlusObject(right(ctx).ToObject()));
				case OperatorType.Add: op = Operators.AddObject; break;
				case OperatorType.Subtract: op = Operators.SubtractObject; break;
				case OperatorType.Multiply: op = Operators.MultiplyObject; break;
				case OperatorType.Divide: op = Operators.DivideObject; break;
				case OperatorType.IntegerDivide: op = Operators.IntDivideObject; break;
				case OperatorType.Modulus: op = Operators.ModObject; break;
				case OperatorType.Power: op = Operators.ExponentObject; break;
				case OperatorType.Concatenate: op = Operators.ConcatenateObject; break;
				// The false argument selects binary rather than text comparison, so string
				// comparisons are case-sensitive.
				case OperatorType.Equal: op = (a, b) => Operators.CompareObjectEqual(a, b, false); break;
				case OperatorType.NotEqual: op = (a, b) => Operators.CompareObjectNotEqual(a, b, false); break;
				case OperatorType.LessThan: op = (a, b) => Operators.CompareObjectLess(a, b, false); break;
				case OperatorType.LessThanOrEqual: op = (a, b) => Operators.CompareObjectLessEqual(a, b, false); break;
				case OperatorType.GreaterThan: op = (a, b) => Operators.CompareObjectGreater(a, b, false); break;
				case OperatorType.GreaterThanOrEqual: op = (a, b) => Operators.CompareObjectGreaterEqual(a, b, false); break;
				case OperatorType.Like: op = (a, b) => LikeOperator.LikeObject(a, b, Microsoft.VisualBasic.CompareMethod.Binary); break;
				case OperatorType.And: op = Operators.AndObject; break;
				case OperatorType.Or: op = Operators.OrObject; break;
				case OperatorType.Xor: op = Operators.XorObject; break;
				default:
					throw new NotSupportedException("Operator " + compound.OperatorType + " is not supported.");
			}
			// Both operands are evaluated on every call, left first, and the VB late-bound
			// operator picks the result type.
			return ctx => Variant.FromObject(op(left(ctx).ToObject(), right(ctx).ToObject()));
		}

		private static object[] Objects(EvalFn[] args, IContext ctx) => args.Select(a => a(ctx).ToObject()).ToArray();

		/// <summary>
		/// Every argument is evaluated and converted to int. Outside an aggregate context the call
		/// returns Nothing without evaluating any of them.
		/// </summary>
		private static EvalFn OnAggregateContext(EvalFn[] args, Func<IAggregateContext, int[], Variant> fn) =>
			ctx => ctx is IAggregateContext aggregateContext ? fn(aggregateContext, args.Select(a => (int)a(ctx)).ToArray()) : Variant.Null;

		/// <summary>
		/// Missing trailing arguments read as 0, so GetAggregate(3) acts as GetAggregate(3, 0, 0,
		/// false).
		/// </summary>
		private static int At(int[] values, int index) => index < values.Length ? values[index] : 0;

		private static EvalFn CompileCall(FunctionExpressionInfo call, CompileContext context)
		{
			// Arguments are compiled once, before the name is examined, and every branch below
			// shares them.
			EvalFn[] args = call.Arguments.Select(a => Compile(a, context)).ToArray();
			string method = call.MethodName;
			if (call.Qualifier == null)
			{
				// These names match in any case, and only when the call has no qualifier.
				switch (method.ToUpperInvariant())
				{
					case "GETAGGREGATE":
						return OnAggregateContext(args, (a, v) => a.GetAggregate(v[0], At(v, 1), At(v, 2), At(v, 3) != 0));
					case "GETREGIONAGGREGATE":
						return OnAggregateContext(args, (a, v) => a.GetRegionAggregate(v[0], v[1], v[2]));
					case "GETRUNNINGVALUE":
						return OnAggregateContext(args, (a, v) => a.GetRunningValue(v));
					case "GETCELLRUNNINGVALUE":
						return OnAggregateContext(args, (a, v) => a.GetCellRunningValue(v));
					case "GETCROSSAGGREGATE":
						return OnAggregateContext(args, (a, v) => a.GetCrossAggregate(v[0], v[1], v[2], v[3], v[4]));
					case "LEVEL":
						return OnAggregateContext(args, (a, v) => a.GetLevel(At(v, 0), At(v, 1)));
					// The path argument is split at ';' with empty parts dropped, so "a;;b" gives
					// two items. The first argument is then evaluated in the previous context, not
					// the current one.
					case "PREVIOUS" when args.Length == 2:
						return ctx =>
						{
							var path = (string)args[1](ctx);
							IAggregateContext previous = ctx is IAggregateContext aggregateContext && path != null
								? aggregateContext.FindPrevious(path.Split(';').Where(p => p.Length > 0).Select(PathItem.Parse).ToArray())
								: null;
							return previous == null ? Variant.Null : args[0]((IContext)previous);
						};
					case "LOOKUP" when args.Length == 4:
						// The destination expression itself, not its compiled form, goes to the
						// store as the index id. The source value is the key, the destination is
						// evaluated on each candidate record in a context of its own, and the
						// result expression is evaluated on the record found. No lookup store or
						// no match gives Nothing.
						ExpressionInfo destination = call.Arguments[1];
						return ctx => ctx is Context c && c.Lookup != null
							&& c.Lookup.LookupRecord((string)args[3](ctx), destination, r => args[1](new Context(r, null, c.App, c.Lookup)), args[0](ctx)) is Record found
							? args[2](new Context(found, null, c.App, c.Lookup))
							: Variant.Null;
					case "LOOKUPSET" when args.Length == 4:
						// Works like Lookup but returns every match, as an array of the result
						// expression's values.
						return ctx => ctx is Context c && c.Lookup != null
							? Variant.FromObject(c.Lookup.LookupRecords((string)args[3](ctx), r => args[1](new Context(r, null, c.App, c.Lookup)), args[0](ctx))
								.Select(r => args[2](new Context(r, null, c.App, c.Lookup)).ToObject()).ToArray())
							: Variant.Null;
				}
			}
			// Unqualified calls, and calls on a plain name that is not a field value, first try
			// the built-in functions under the dotted name.
			if (call.Qualifier == null || call.Qualifier is IdentifierExpressionInfo && !IsFieldValue(call.Qualifier))
			{
				EvalFn vbCall = CompileVbCall(call.Qualifier == null ? method : ((IdentifierExpressionInfo)call.Qualifier).Name + "." + method, method, args);
				if (vbCall != null)
				{
					return vbCall;
				}
			}
			Func<IContext, object> target = null;
			// A plain-name qualifier is resolved like a variable on each call; any other
			// qualifier, such as a field value, is compiled as an expression.
			if (call.Qualifier is IdentifierExpressionInfo name && !IsFieldValue(name))
			{
				target = ctx => ResolveName(name.Name, ctx);
			}
			else if (call.Qualifier != null)
			{
				EvalFn qualifier = Compile(call.Qualifier, context);
				target = ctx => qualifier(ctx).ToObject();
			}
			return ctx =>
			{
				if (target == null)
				{
					// An unqualified call that no built-in function took goes to the application,
					// and yields Nothing when there is no application.
					return Variant.FromObject(ctx.App?.Invoke(method, Objects(args, ctx)));
				}
				switch (target(ctx))
				{
					case null:
						return Variant.Null;
					case IDynamicObject dynamic:
						return Variant.FromObject(dynamic.Invoke(method, Objects(args, ctx)));
					case object instance:
						return Variant.FromObject(DynamicDispatch.Invoke(method, instance, Objects(args, ctx)));
				}
			};
		}

		/// <summary>
		/// The function registry for calls of one and of three or more arguments, then the VB functions by name.
		/// </summary>
		private static EvalFn CompileVbCall(string dottedName, string method, EvalFn[] args)
		{
			// Two-argument calls never reach the registry, and the VB lookup uses the bare method
			// name, not the dotted one.
			Func<Variant, Variant> single = args.Length == 1 ? FunctionRegistry.FindSingleArgumentFunction(dottedName) : null;
			if (single != null)
			{
				return ctx => single(args[0](ctx));
			}
			Func<Variant[], Variant> multiple = args.Length >= 3 ? FunctionRegistry.FindMultipleArgumentsFunction(dottedName) : null;
			if (multiple != null)
			{
				return ctx => multiple(args.Select(a => a(ctx)).ToArray());
			}
			if (VbGlobals.Instance.IsFunctionDefined(method))
			{
				return ctx => Variant.FromObject(VbGlobals.Instance.Invoke(method, Objects(args, ctx)));
			}
			// Null tells CompileCall to fall back to member or application calls.
			return null;
		}
	}
}
