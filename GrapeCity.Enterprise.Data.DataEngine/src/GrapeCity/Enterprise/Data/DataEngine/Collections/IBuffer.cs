using System;

namespace GrapeCity.Enterprise.Data.DataEngine.Collections
{
	/// <summary>
	/// A list that reads its source on demand; BufferizeAll reads the rest of it at once.
	/// </summary>
	public interface IBuffer<T> : IReadOnlyList<T>, IDisposable
	{
		void BufferizeAll();
	}
}
