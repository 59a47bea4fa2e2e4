// Stand-in for Android's main (UI) thread looper: one thread runs the queued work in order. It is the
// SynchronizationContext of that thread, so await continuations come back to it. An exception that
// escapes a work item ends the program, as an uncaught exception on Android's main thread ends the app.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace AndroidStandIn
{
    internal sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(Action action, bool counts)> queue = new BlockingCollection<(Action, bool)>();
        Thread thread;
        long lastWorkTicks = DateTime.UtcNow.Ticks;
        volatile bool running;
        volatile bool working;

        public static MainLoop Current { get; private set; }

        // Runs after every work item of the app (the screen keeps its pages in step with the app there).
        public Action AfterWork;
        public Action<Exception> Crashed;

        public MainLoop()
        {
            Current = this;
        }

        public bool IsMainThread
        {
            get { return Thread.CurrentThread == thread; }
        }

        public bool HasEnded
        {
            get { return queue.IsAddingCompleted && !running; }
        }

        // Nothing queued and no work of the app done for the given time.
        public bool IsIdleFor(TimeSpan time)
        {
            return queue.Count == 0 && !working && DateTime.UtcNow.Ticks - Interlocked.Read(ref lastWorkTicks) >= time.Ticks;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state), true);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public void Post(Action action)
        {
            Add(action, true);
        }

        void Add(Action action, bool counts)
        {
            try
            {
                queue.Add((action, counts));
            }
            catch (InvalidOperationException)
            {
                // The loop has ended: work posted after that never runs, as after the app's process died.
            }
        }

        // Runs the action on the main thread and waits for it. The screen's own reads pass counts=false,
        // so they do not count as the app's work. Returns false when the loop ended first.
        public bool Invoke(Action action, bool counts)
        {
            if (IsMainThread)
            {
                action();
                return true;
            }
            using (var done = new ManualResetEventSlim())
            {
                Add(() =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                }, counts);
                while (!done.Wait(100))
                {
                    if (HasEnded)
                        return false;
                }
                return true;
            }
        }

        public void Run()
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            running = true;
            try
            {
                foreach (var work in queue.GetConsumingEnumerable())
                {
                    working = work.counts;
                    try
                    {
                        work.action();
                        if (work.counts)
                            AfterWork?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Crashed?.Invoke(ex);
                        Stop();
                    }
                    if (work.counts)
                        Interlocked.Exchange(ref lastWorkTicks, DateTime.UtcNow.Ticks);
                    working = false;
                }
            }
            finally
            {
                running = false;
            }
        }

        public void Stop()
        {
            queue.CompleteAdding();
        }
    }
}
