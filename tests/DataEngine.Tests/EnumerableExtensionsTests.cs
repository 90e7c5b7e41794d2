/*
 * Checks that a memoized sequence whose source threw keeps failing: later reads past the failure
 * throw again instead of hanging, while the item read before it stays available.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GrapeCity.Enterprise.Data.DataEngine.Extensions;
using Xunit;

namespace DataEngine.Tests
{
	public class EnumerableExtensionsTests
	{
		/// <summary>
		/// Yields one item, so index 0 can be buffered, then throws when the second item is
		/// requested.
		/// </summary>
		private static IEnumerable<int> FailingAfterOne()
		{
			yield return 1;
			throw new InvalidOperationException("source failed");
		}

		[Fact]
		public async Task AMemoizedSourceThatFailedFailsAgainOnEveryLaterRead()
		{
			var buffer = FailingAfterOne().Memoize();
			Assert.Throws<InvalidOperationException>(() => buffer[1]);

			// A read that never ends would hang the run, so the later reads get a time limit.
			var reads = Task.Run(() => new[] { Record.Exception(() => buffer[2]), Record.Exception(buffer.BufferizeAll) });
			Assert.Same(reads, await Task.WhenAny(reads, Task.Delay(TimeSpan.FromSeconds(10))));
			Assert.All(await reads, e => Assert.IsType<InvalidOperationException>(e));
			Assert.Equal(1, buffer[0]);
		}
	}
}
