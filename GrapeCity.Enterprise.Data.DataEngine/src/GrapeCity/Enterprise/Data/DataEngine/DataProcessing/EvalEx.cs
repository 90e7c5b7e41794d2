/*
 * Builds a compile context that maps each field name of a data set to its index, with names
 * matched regardless of case.
 */
using System;
using System.Linq;
using GrapeCity.Enterprise.Data.Expressions.Tools;
using static GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation.Eval;
using DataSet = GrapeCity.Enterprise.Data.DataEngine.Def.DataSet;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	internal static class EvalEx
	{
		public static CompileContext MakeCompileContext(DataSet dataSet)
		{
            // A missing data set or field list gives null, not an empty context.
            if (dataSet == null || dataSet.FieldNames == null)
            {
                return null;
            }
			return new CompileContext
			{
				FieldNameIndex = dataSet.FieldNames.AsIndexed().ToDictionary(t => t.Item, t => t.Index, StringComparer.InvariantCultureIgnoreCase)
			};
		}
	}
}
