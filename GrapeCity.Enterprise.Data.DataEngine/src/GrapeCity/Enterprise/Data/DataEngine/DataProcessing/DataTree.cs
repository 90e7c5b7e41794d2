using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Extensions;
using Lazy = GrapeCity.Enterprise.Data.DataEngine.Extensions.Lazy;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	/// <summary>
	/// The tree of a report's data: regions hold scopes, and each scope holds one value per field of
	/// its content and one region per nested region. The aggregate pass builds it of Aggregates, the
	/// result pass of evaluated values. Parts given as functions are made once, when first read.
	/// </summary>
	internal static class DataTree<T>
	{
		internal abstract class DataRegion
		{
			public readonly Scope Scope;
			public readonly string Name;

			protected DataRegion(Scope scope, string name)
			{
				Scope = scope;
				Name = name;
			}
		}

		internal sealed class Scope
		{
			private readonly Extensions.Lazy<DataRegion[]> _regions;

			public readonly T[] Values;
			public readonly int Id;

			public Scope(T[] values, int id = 0) : this(values, new DataRegion[0], id)
			{
			}

			public Scope(T[] values, DataRegion[] regions, int id = 0) : this(values, () => regions, id)
			{
			}

			public Scope(T[] values, Func<DataRegion[]> makeRegions, int id = 0)
			{
				Values = values ?? new T[0];
				Id = id;
				_regions = Lazy.New(() => makeRegions() ?? new DataRegion[0]);
			}

			public DataRegion[] Regions => _regions.Value;

			/// <summary>
			/// A scope without any data.
			/// </summary>
			public bool IsEmpty => Values.Length == 0;
		}

		internal sealed class List : DataRegion
		{
			private readonly Extensions.Lazy<Collections.IReadOnlyList<Scope>> _groups;

			public List(Scope scope, Scope[] groups, string name = null) : this(scope, () => (groups ?? new Scope[0]).ToReadOnlyList(), name)
			{
			}

			public List(Scope scope, Func<Collections.IReadOnlyList<Scope>> makeGroups, string name = null) : base(scope, name)
			{
				_groups = Lazy.New(makeGroups);
			}

			public Collections.IReadOnlyList<Scope> Groups => _groups.Value;
		}

		internal sealed class Tablix : DataRegion
		{
			private readonly Extensions.Lazy<TablixRow[]> _body;

			public readonly TablixMember[] ColumnMembers;
			public readonly TablixMember[] RowMembers;

			public Tablix(Scope corner, TablixMember[] columnMembers, TablixMember[] rowMembers, Func<IEnumerable<TablixRow>> makeBody, string name = null)
				: base(corner, name)
			{
				ColumnMembers = columnMembers;
				RowMembers = rowMembers;
				_body = Lazy.New(() => makeBody().ToArray());
			}

			public TablixRow[] Body => _body.Value;
		}

		/// <summary>
		/// A member of a tablix axis: a collection stands for a grouped member and holds its
		/// instances; leaf instances have ids that index the body, others -1.
		/// </summary>
		internal sealed class TablixMember
		{
			private readonly Extensions.Lazy<Collections.IReadOnlyList<TablixMember>> _members;

			public readonly Scope Header;
			public readonly bool IsCollection;
			public readonly int Id;

			public TablixMember(Scope header, bool isCollection, int id, Func<Collections.IReadOnlyList<TablixMember>> makeMembers)
			{
				Header = header;
				IsCollection = isCollection;
				Id = id;
				_members = Lazy.New(makeMembers);
			}

			public Collections.IReadOnlyList<TablixMember> Members => _members.Value;
		}

		internal sealed class TablixRow
		{
			public readonly Scope[] Cells;

			public TablixRow(Scope[] cells)
			{
				Cells = cells;
			}
		}
	}
}
