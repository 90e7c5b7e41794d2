/*
 * Holds what a query step runs against: the record set provider, the current record set, the
 * expression context and an optional parent query context. MakeContext derives new contexts that
 * share the provider, expression context and parent while replacing the record set or scope id.
 */
namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	using System;
	using System.Diagnostics;
	using static GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation.Eval;
	using System.Diagnostics.CodeAnalysis;
	using GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation;

    internal sealed class ExecutionContext : IContext
	{
		public ExecutionContext(RecordSetProvider dataSets, RecordSet data, IExpressionContext expressionContext, ExecutionContext parentQueryContext = null)
		{
			this.DataSets = dataSets;
			// A null record set becomes RecordSet.Empty, so Data is never null after this
			// constructor.
			this.Data = data ?? RecordSet.Empty;
			this.ExpressionContext = expressionContext;
            this.ParentQueryContext = parentQueryContext;
		}

		/// <summary>
		/// ScopeId is not copied here, so each derived context gets only the scope id passed to
		/// MakeContext, null by default.
		/// </summary>
		private ExecutionContext(ExecutionContext current, RecordSet data)
		{
			Debug.Assert(current != null);
			Debug.Assert(data != null);

			this.DataSets = current.DataSets;
			this.Data = data;
			this.ExpressionContext = current.ExpressionContext;
			this.ParentQueryContext = current.ParentQueryContext;
		}

		public int? ScopeId { get; private set; }
		
		public RecordSetProvider DataSets { get; private set; }
		public RecordSet Data { get; private set; }
        public IExpressionContext ExpressionContext { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        IExpressionContext IContext.App
		{
			get
			{
                return this.ExpressionContext;
			}
		}

		public ExecutionContext MakeContext(RecordSet data, int? scopeId = null)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			return new ExecutionContext(this, data) { ScopeId = scopeId };
		}

        /// <summary>
        /// Keeps the current rows; for example, MakeContext(5) gives the same Data with ScopeId 5.
        /// </summary>
        public ExecutionContext MakeContext(int? scopeId = null)
        {
            return new ExecutionContext(this, this.Data) { ScopeId = scopeId };
        }

        /// <summary>
        /// The internal setter lets code in this assembly change the parent after construction.
        /// </summary>
        public ExecutionContext ParentQueryContext { get; internal set; }
	}
}
