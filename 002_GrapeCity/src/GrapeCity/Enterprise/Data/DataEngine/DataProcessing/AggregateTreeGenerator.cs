using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using static GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation.Eval;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	/// <summary>
	/// The aggregate pass: runs the aggregate half of a preprocessed report over its records and
	/// builds one node per scope, holding the aggregates of the scope's fields over its records.
	/// Scope ids are numbered in the order the scopes are made, so two runs over the same data give
	/// the same ids.
	/// </summary>
	internal sealed class AggregateTreeGenerator
	{
		private readonly ReportContextFn _makeContext;
		private int _lastId;

		private AggregateTreeGenerator(ReportContextFn makeContext)
		{
			_makeContext = makeContext;
		}

		public static DataTree<Aggregate>.DataRegion Generate(Def.Report report, ReportContext context, ReportContextFn makeContext) =>
			new AggregateTreeGenerator(makeContext).MakeReport(report, context, null);

		private DataTree<Aggregate>.DataRegion MakeReport(Def.Report report, ReportContext context, ExecutionContext parentQuery) =>
			MakeRegion(report, new ExecutionContext(context.DataSets, context.DataSets.Data, context.ExpressionContext, parentQuery), null);

		private DataTree<Aggregate>.DataRegion MakeRegion(Def.Region region, ExecutionContext data, Def.DataSet dataSet)
		{
			switch (region)
			{
				case Def.List list:
					return MakeList(list, data, dataSet);
				case Def.Subreport subreport:
					return MakeSubreport(subreport, data, dataSet);
				case Def.DataSet set:
					data = data.MakeContext(data.DataSets.GetDataSet(set.Name) ?? RecordSet.Empty);
					dataSet = set;
					break;
				case Def.Tablix _:
					throw new NotSupportedException("Tablix regions are not supported by the aggregate pass.");
			}
			return new DataTree<Aggregate>.List(MakeScope(region.Content, Filter(region.Filters, data, dataSet), dataSet), new DataTree<Aggregate>.Scope[0], region.Name);
		}

		private DataTree<Aggregate>.Scope MakeScope(Def.Content content, ExecutionContext data, Def.DataSet dataSet)
		{
			ExecutionContext scope = data.MakeContext(++_lastId);
			Aggregate[] values = AggregateImpl.MakeFn(MakeCompileContext(dataSet, data.Data), content.Fields)(scope);
			return new DataTree<Aggregate>.Scope(values, content.Regions.Select(r => MakeRegion(r, scope, dataSet)).ToArray(), scope.ScopeId.Value);
		}

		private static CompileContext MakeCompileContext(Def.DataSet dataSet, RecordSet records)
		{
			CompileContext context = EvalEx.MakeCompileContext(dataSet) ?? new CompileContext();
			context.AggregateDataProvider = records.AggregateDataProvider;
			return context;
		}

		private static ExecutionContext Filter(IEnumerable<Def.Filter> filters, ExecutionContext data, Def.DataSet dataSet)
		{
			if (!filters.Any())
			{
				return data;
			}
			FilterFn<ExecutionContext> filter = Filters.Make<ExecutionContext>(filters, fields => Filters.MakeFieldsFn(fields, null, dataSet));
			return Join(data, filter(Split(data)));
		}

		/// <summary>
		/// One context a record.
		/// </summary>
		private static IEnumerable<ExecutionContext> Split(ExecutionContext data) => data.Data.Records.Select(r => data.MakeContext(new RecordSet(new[] { r })));

		private static ExecutionContext Join(ExecutionContext data, IEnumerable<ExecutionContext> parts) =>
			data.MakeContext(new RecordSet(parts.SelectMany(p => p.Data.Records), data.Data.AggregateDataProvider));

		/// <summary>
		/// One group per distinct value of the group expressions, in the order of first appearance;
		/// one per record for a detail group, and one for all records without a group. The group
		/// filters and the sorts then apply to the groups.
		/// </summary>
		private DataTree<Aggregate>.DataRegion MakeList(Def.List list, ExecutionContext data, Def.DataSet dataSet)
		{
			data = Filter(list.Filters, data, dataSet);
			IEnumerable<ExecutionContext> groups;
			if (list.Group == null)
			{
				groups = new[] { data };
			}
			else if (list.Group.IsDetail())
			{
				groups = Split(data);
			}
			else
			{
				CompileContext compileContext = MakeCompileContext(dataSet, data.Data);
				EvalFn[] keyFns = list.Group.GroupExpressions.Select(e => Compile(e, compileContext)).ToArray();
				groups = data.Data.Records
					.GroupBy(r => keyFns.Select(fn => fn(new Context(r, null, data.ExpressionContext, data.DataSets.LookupStore))).ToArray(), new KeyComparer())
					.Select(g => data.MakeContext(new RecordSet(g, data.Data.AggregateDataProvider)));
			}
			if (list.Group != null)
			{
				groups = Filters.Make<ExecutionContext>(list.Group.Filters, fields => Filters.MakeFieldsFn(fields, list.GroupContent, dataSet))(groups);
			}
			groups = SortingImpl.MakeFn(list.Sort, list.GroupContent, dataSet)(groups);

			DataTree<Aggregate>.Scope listScope = MakeScope(list.Content, data, dataSet);
			var groupScopes = groups.Select(g => MakeScope(list.GroupContent ?? Def.Content.Empty, g, dataSet)).ToList();
			if (groupScopes.Count == 0 && list.HandleEmptyGroups)
			{
				// An empty list still shows its group content once, over no records.
				groupScopes.Add(MakeScope(list.GroupContent ?? Def.Content.Empty, data.MakeContext(RecordSet.Empty), dataSet));
			}
			return new DataTree<Aggregate>.List(listScope, groupScopes.ToArray(), list.Name);
		}

		/// <summary>
		/// The subreport's parameters are evaluated over the records of the scope it stands in, and
		/// the inner report runs on the context the caller gives for them.
		/// </summary>
		private DataTree<Aggregate>.DataRegion MakeSubreport(Def.Subreport subreport, ExecutionContext data, Def.DataSet dataSet)
		{
			DataTree<Aggregate>.Scope scope = MakeScope(subreport.Content, data, dataSet);
			Variant[] values = Filters.MakeFieldsFn(subreport.Parameters.Select(p => p.Value), null, dataSet)(data);
			DataParameter[] parameters = subreport.Parameters.Select((p, i) => new DataParameter(p.Name, values[i].ToObject())).ToArray();
			ReportContext inner = _makeContext?.Invoke(subreport.Report, parameters);
			DataTree<Aggregate>.Scope[] groups = inner == null ? new DataTree<Aggregate>.Scope[0] : new[] { MakeReport(subreport.Report, inner, data).Scope };
			return new DataTree<Aggregate>.List(scope, groups, subreport.Name);
		}

		private sealed class KeyComparer : IEqualityComparer<Variant[]>
		{
			public bool Equals(Variant[] x, Variant[] y) => EqualityImp.ArrEq(x, y);

			public int GetHashCode(Variant[] key) => key.Aggregate(17, (h, v) => h * 31 + v.GetHashCode());
		}
	}
}
