/*
 * Tests that UniTaskAsyncAutoResetEvent hands out signals one at a time in waiting order, and that
 * signals set while nobody waits do not add up.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Xunit;

namespace Studio.Tests
{
    // The request clients' call limiter (017 UniTaskAsyncAutoResetEvent): each Set lets exactly one waiter through.
    public class UniTaskAsyncAutoResetEventTests
    {
        [Fact]
        public async Task SetReleasesTheOldestWaiterOnly()
        {
            var autoResetEvent = new UniTaskAsyncAutoResetEvent();
            // Both waits start before any Set, so both are pending.
            var first = autoResetEvent.WaitAsync();
            var second = autoResetEvent.WaitAsync();

            autoResetEvent.Set();
            await first;

            Assert.Equal(UniTaskStatus.Succeeded, first.Status);
            Assert.Equal(UniTaskStatus.Pending, second.Status);

            autoResetEvent.Set();
            // The second Set releases the remaining waiter; without it the test would never
            // finish.
            await second;
        }

        [Fact]
        public void SetsWithoutWaitersCollapseIntoOneSignal()
        {
            var autoResetEvent = new UniTaskAsyncAutoResetEvent();
            autoResetEvent.Set();
            autoResetEvent.Set();

            // Two Sets with no waiter leave a single signal, so one WaitAsync completes at once
            // and the next stays pending.
            Assert.Equal(UniTaskStatus.Succeeded, autoResetEvent.WaitAsync().Status);
            Assert.Equal(UniTaskStatus.Pending, autoResetEvent.WaitAsync().Status);
        }
    }
}
