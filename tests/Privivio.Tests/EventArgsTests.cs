/*
 * Checks that the event-argument classes return the values given to their constructors and
 * setters. It also checks that DisposableBase runs its disposal logic and raises Disposed once,
 * however often Dispose is called, and then rejects further use through CheckDisposed.
 */
using System;
using Privivio;
using Xunit;

namespace Privivio.Tests
{
	public class EventArgsTests
	{
		/// <summary>
		/// Counts Dispose(bool) calls and calls CheckDisposed from Use, so the base class's guard
		/// has a visible result.
		/// </summary>
		private sealed class Resource : DisposableBase
		{
			public int DisposeCount;

			public void Use()
			{
				CheckDisposed();
			}

			protected override void Dispose(bool disposing)
			{
				DisposeCount++;
				base.Dispose(disposing);
			}
		}

		[Fact]
		public void EventArgumentsCarryAndChangeTheirValues()
		{
			CancelEventArgs<string> cancel = new CancelEventArgs<string>("a");
			cancel.Cancel = true;
			Assert.True(cancel.Cancel);
			Assert.Equal("a", cancel.Value);

			CancelRangeMutableEventArgs<long, string> range = new CancelRangeMutableEventArgs<long, string>(1, 2, "c");
			range.Offset = 10;
			range.Length = 20;
			range.Context = "d";
			// The assertion shows that Offset, Length and Context set Value1, Value2 and Value3,
			// and that Cancel starts false.
			Assert.Equal(new object[] { 10L, 20L, "d", false }, new object[] { range.Value1, range.Value2, range.Value3, range.Cancel });

			HandleRangeMutableEventArgs<int> handle = new HandleRangeMutableEventArgs<int>();
			handle.Length = 4;
			handle.IsHandled = true;
			// The parameterless constructor leaves Offset at 0.
			Assert.Equal(new object[] { 0, 4, true }, new object[] { handle.Offset, handle.Length, handle.IsHandled });

			ProgressEventArgs<int, string> progress = new ProgressEventArgs<int, string>(100, 40, "copy");
			Assert.Equal(new object[] { 100, 40, "copy" }, new object[] { progress.Total, progress.Complete, progress.Context });

			RangeEventArgs<int> read = new RangeEventArgs<int>(5, 6);
			Assert.Equal(new[] { 5, 6 }, new[] { read.Offset, read.Length });

			HandleMessageEventArgs message = new HandleMessageEventArgs("hello");
			Assert.False(message.IsHandled);
			Assert.Equal("hello", message.Message);
		}

		[Fact]
		public void DisposableBaseDisposesOnce()
		{
			Resource resource = new Resource();
			int raised = 0;
			// The handler checks that the sender is the resource and that IsDisposed is already
			// true when Disposed fires.
			resource.Disposed += (sender, e) => { raised++; Assert.Same(resource, sender); Assert.True(resource.IsDisposed); };
			resource.Use();

			resource.Dispose();
			resource.Dispose();

			Assert.Equal(1, resource.DisposeCount);
			Assert.Equal(1, raised);
			ObjectDisposedException error = Assert.Throws<ObjectDisposedException>(() => resource.Use());
			// ObjectName holds the derived type's full name, not DisposableBase.
			Assert.Equal(typeof(Resource).FullName, error.ObjectName);
		}
	}
}
