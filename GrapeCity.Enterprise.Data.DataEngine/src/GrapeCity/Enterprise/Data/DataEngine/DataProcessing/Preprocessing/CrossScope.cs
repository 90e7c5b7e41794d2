/*
 * Collects the distinct field expressions requested for one tablix member and returns each one's
 * position; repeating a request returns the existing index instead of adding the expression again.
 */
using System.Collections.Generic;
using GrapeCity.Enterprise.Data.Expressions;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing.Preprocessing {
  internal class CrossScope {
    public int Index = -1;
    public Def.TablixMember Member;
    public readonly List<ExpressionInfo> Fields = new List<ExpressionInfo>();
    public int RequestAggregate(ExpressionInfo expr) {
      var index = Fields.IndexOf(expr);
      if (index >= 0) return index;
      Fields.Add(expr);
      return Fields.Count - 1;
    }
  }
}
