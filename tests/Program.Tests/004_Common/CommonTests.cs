/*
 * Tests two helpers: that cloning a TreeListNode gives the cloned children the clone as their
 * parent while the original tree keeps its own links, and that ThreadedTaskWorker runs every task
 * it is given.
 */
using Common.NetStandard;
using PelteMex.Core;

namespace Program.Tests.Core;

public class CommonTests
{
    private sealed class Node : TreeListNode<Node> { }

    private sealed class CountingTask : IWorkerTask
    {
        public int Done;
        public void DoTask(CancellationToken ct) => Interlocked.Increment(ref Done);
    }

    [Fact]
    public void ClonedChildrenNameTheCloneAsParent()
    {
        var root = new Node();
        root.InsertAtEnd(new Node());

        Node copy = root.Clone();

        Assert.Same(copy, copy.Children.First.Parent);
        Assert.Same(root, root.Children.First.Parent);
    }

    [Fact]
    public void ThreadedTaskWorkerRunsEveryTaskFromTheStart()
    {
        // Many workers, since the thread starting before the task list is set shows only sometimes.
        for (int n = 0; n < 200; n++)
        {
            var task = new CountingTask();
            // Passing the same task twice means Done reaches 2 only if both runs happen.
            using var worker = new ThreadedTaskWorker([task, task], ThreadPriority.Normal, 0);
            Assert.True(SpinWait.SpinUntil(() => worker.Finished, 2000));
            Assert.Equal(2, task.Done);
        }
    }
}
