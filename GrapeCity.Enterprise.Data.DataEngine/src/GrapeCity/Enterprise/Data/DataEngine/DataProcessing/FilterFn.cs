/*
 * Delegates that turn a sequence into a filtered or sorted sequence.
 */
using System.Collections.Generic;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	internal delegate IEnumerable<T> FilterFn<T>(IEnumerable<T> items);

	internal delegate IEnumerable<T> SortFn<T>(IEnumerable<T> items);
}
