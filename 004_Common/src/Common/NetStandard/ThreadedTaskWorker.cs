using System.Collections.Generic;
using System.Threading;

namespace Common.NetStandard
{
    /// <summary>
    /// Runs each task in order on the worker thread, posting TaskFinished to the creator's context
    /// after every task.
    /// </summary>
    public class ThreadedTaskWorker(List<IWorkerTask> taskList, ThreadPriority threadPriority, int sleepTime) : Worker(threadPriority)
    {
        public delegate void TaskFinishedHandler(IWorkerTask task);
        public event TaskFinishedHandler? TaskFinished;

        // Set by initializers, which run before the base constructor starts the worker thread.
        private readonly List<IWorkerTask> _taskList = taskList;
        private readonly int _sleepTime = sleepTime;

        protected override void DoWork(CancellationToken ct)
        {
            //For each task
            for (var i = 0; i < _taskList.Count; i++)
            {
                //if we're cancelled then just return
                if (ct.IsCancellationRequested)
                    return;

                //do the task
                _taskList[i].DoTask(ct);
                //again we'll check in case the task didn't respond well
                if (ct.IsCancellationRequested)
                    return;

                //then we'll invoke the handle to say we've done it, if the handler exists and the syncContext exists
                if (TaskFinished != null && SyncContext != null)
                {
                    SyncContext.Post(state =>
                    {
                        TaskFinished((IWorkerTask)state!);
                    }, _taskList[i]);

                    // give us time to cancel between tasks
                    if (_sleepTime != 0)
                        ct.WaitHandle.WaitOne(_sleepTime);
                }
            }

            // Sets Finished and posts WorkFinished only after every task has run.
            base.DoWork(ct);
        }
    }
}
