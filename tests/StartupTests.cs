using System.Threading;
using UnityEngine;
using Xunit;

public class StartupTests
{
	[Fact]
	public void DispatcherRunsWorkFromOtherThreadsOnTheMainThreadInALaterFrame()
	{
		MainThreadDispatcher.Initialize();
		int main = Thread.CurrentThread.ManagedThreadId, ranOn = 0;
		Thread worker = new Thread(() => MainThreadDispatcher.instance.Enqueue(() => ranOn = Thread.CurrentThread.ManagedThreadId));
		worker.Start();
		worker.Join();
		Assert.Equal(0, ranOn);
		Host.Step();
		Host.Step();
		Assert.Equal(main, ranOn);
	}
}
