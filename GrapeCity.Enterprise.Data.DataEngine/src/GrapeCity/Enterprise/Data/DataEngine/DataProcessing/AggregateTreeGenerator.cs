using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.DataEngine.Extensions;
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
		private readonly Dictionary<Def.Content, Func<ExecutionContext, Aggregate[]>> _fieldFns = new Dictionary<Def.Content, Func<ExecutionContext, Aggregate[]>>();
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
				case Def.Tablix tablix:
					return MakeTablix(tablix, data, dataSet);
			}
			return new DataTree<Aggregate>.List(MakeScope(region.Content, Filter(region.Filters, data, dataSet), dataSet), new DataTree<Aggregate>.Scope[0], region.Name);
		}

		private DataTree<Aggregate>.Scope MakeScope(Def.Content content, ExecutionContext data, Def.DataSet dataSet)
		{
			ExecutionContext scope = data.MakeContext(++_lastId);
			// The fields of a content are compiled once, for its first scope, and serve all its scopes.
			if (!_fieldFns.TryGetValue(content, out Func<ExecutionContext, Aggregate[]> fieldsFn))
			{
				_fieldFns.Add(content, fieldsFn = AggregateImpl.MakeFn(MakeCompileContext(dataSet, data.Data), content.Fields));
			}
			Aggregate[] values = fieldsFn(scope);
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

		private DataTree<Aggregate>.DataRegion MakeList(Def.List list, ExecutionContext data, Def.DataSet dataSet)
		{
			data = Filter(list.Filters, data, dataSet);
			IEnumerable<ExecutionContext> groups = MakeGroups(list.Group, list.Sort, list.GroupContent, data, dataSet);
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
		/// One group per distinct value of the group expressions, in the order of first appearance;
		/// one per record for a detail group, and one for all records without a group. The group
		/// filters and then the sorts apply to the groups.
		/// </summary>
		private static IEnumerable<ExecutionContext> MakeGroups(Def.Group group, Def.Sort[] sort, Def.Content groupContent, ExecutionContext data, Def.DataSet dataSet)
		{
			IEnumerable<ExecutionContext> groups;
			if (group == null)
			{
				groups = new[] { data };
			}
			else if (group.IsDetail())
			{
				groups = Split(data);
			}
			else
			{
				CompileContext compileContext = MakeCompileContext(dataSet, data.Data);
				EvalFn[] keyFns = group.GroupExpressions.Select(e => Compile(e, compileContext)).ToArray();
				groups = data.Data.Records
					.GroupBy(r => keyFns.Select(fn => fn(new Context(r, null, data.ExpressionContext, data.DataSets.LookupStore))).ToArray(), new KeyComparer())
					.Select(g => data.MakeContext(new RecordSet(g, data.Data.AggregateDataProvider)));
			}
			if (group != null)
			{
				groups = Filters.Make<ExecutionContext>(group.Filters, fields => Filters.MakeFieldsFn(fields, groupContent, dataSet))(groups);
			}
			return SortingImpl.MakeFn(sort, groupContent, dataSet)(groups).ToArray();
		}

		/// <summary>
		/// The member trees of both axes mirror the definition's, hidden cross members included; the
		/// leaf instances of each axis are numbered in depth-first order, and that number indexes the
		/// body. A body cell holds the aggregates of its definition cell over the records its row and
		/// its column share.
		/// </summary>
		private DataTree<Aggregate>.DataRegion MakeTablix(Def.Tablix tablix, ExecutionContext data, Def.DataSet dataSet)
		{
			// Sorting also numbers the records in order, which the intersection of rows and columns needs.
			data = SortingImpl.Apply(Filter(tablix.Filters, data, dataSet), SortingImpl.MakeFn(tablix.Sorts, null, dataSet));
			DataTree<Aggregate>.Scope corner = MakeScope(tablix.Content, data, dataSet);
			var columnLeaves = new List<(int DefIndex, RecordSet Records)>();
			var rowLeaves = new List<(int DefIndex, RecordSet Records)>();
			DataTree<Aggregate>.TablixMember[] columns = MakeMembers(tablix.ColumnMembers, data, dataSet, LeafIndexes(tablix.ColumnMembers), columnLeaves);
			DataTree<Aggregate>.TablixMember[] rows = MakeMembers(tablix.RowMembers, data, dataSet, LeafIndexes(tablix.RowMembers), rowLeaves);
			DataTree<Aggregate>.TablixRow[] body = rowLeaves.Select(row => new DataTree<Aggregate>.TablixRow(columnLeaves.Select(column =>
				MakeScope(tablix.Body[row.DefIndex].Cells[column.DefIndex], data.MakeContext(new RecordSet(row.Records.Intersect(column.Records, r => r.Index))), dataSet)).ToArray())).ToArray();
			return new DataTree<Aggregate>.Tablix(corner, columns, rows, () => body, tablix.Name);
		}

		private static Dictionary<Def.TablixMember, int> LeafIndexes(Def.TablixMember[] members) =>
			members.CollectLeafNodes(m => m.IsLeaf(), m => m.Members).Select((m, i) => (Member: m, Index: i)).ToDictionary(p => p.Member, p => p.Index);

		private DataTree<Aggregate>.TablixMember[] MakeMembers(Def.TablixMember[] members, ExecutionContext data, Def.DataSet dataSet,
			Dictionary<Def.TablixMember, int> leafIndexes, List<(int DefIndex, RecordSet Records)> leaves) =>
			members.Select(member => member.Group == null
				? MakeInstance(member, data, dataSet, leafIndexes, leaves)
				: MakeCollection(member, data, dataSet, leafIndexes, leaves)).ToArray();

		/// <summary>
		/// A grouped member: an empty header with its own id, and one instance per group.
		/// </summary>
		private DataTree<Aggregate>.TablixMember MakeCollection(Def.TablixMember member, ExecutionContext data, Def.DataSet dataSet,
			Dictionary<Def.TablixMember, int> leafIndexes, List<(int DefIndex, RecordSet Records)> leaves)
		{
			var header = new DataTree<Aggregate>.Scope(null, ++_lastId);
			DataTree<Aggregate>.TablixMember[] instances = MakeGroups(member.Group, member.Sort, member.Header, data, dataSet)
				.Select(g => MakeInstance(member, g, dataSet, leafIndexes, leaves)).ToArray();
			return new DataTree<Aggregate>.TablixMember(header, true, -1, () => instances.ToReadOnlyList());
		}

		private DataTree<Aggregate>.TablixMember MakeInstance(Def.TablixMember member, ExecutionContext data, Def.DataSet dataSet,
			Dictionary<Def.TablixMember, int> leafIndexes, List<(int DefIndex, RecordSet Records)> leaves)
		{
			DataTree<Aggregate>.Scope header = MakeScope(member.Header, data, dataSet);
			int id = -1;
			if (member.IsLeaf())
			{
				id = leaves.Count;
				leaves.Add((leafIndexes[member], data.Data));
			}
			DataTree<Aggregate>.TablixMember[] members = MakeMembers(member.Members, data, dataSet, leafIndexes, leaves);
			return new DataTree<Aggregate>.TablixMember(header, false, id, () => members.ToReadOnlyList());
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
