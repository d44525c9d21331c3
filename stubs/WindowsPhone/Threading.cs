// Stand-in for System.Windows.Threading: the UI thread's queue, run by the host after each input,
// and timers on a clock that moves only when the host lets time pass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        public TimeSpan Now { get; private set; }

        /// <summary>
        /// This only queues the action. Unlike the platform's BeginInvoke, nothing runs until the
        /// host calls Run.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            Queue.Enqueue(a);
        }

        // Runs the queued work, and what that work queues
        public void Run()
        {
            while (Queue.Count > 0)
                Queue.Dequeue()();
        }

        // Time passes: each timer that falls due ticks at its time, in order
        public void Wait(TimeSpan span)
        {
            TimeSpan End = Now + span;
            Run();
            DispatcherTimer Next;
            while ((Next = Timers.Where(T => T.Due <= End).OrderBy(T => T.Due).FirstOrDefault()) != null)
            {
                Now = Next.Due;
                Next.Due = Now + Next.Interval;
                Next.RaiseTick();
                Run();
            }
            Now = End;
        }

        // Member variables
        private readonly Queue<Action> Queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
    }

    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Due = Owner.Now + Interval;
            if (!Owner.Timers.Contains(this))
                Owner.Timers.Add(this);
        }

        public void Stop()
        {
            Owner.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }

        // Member variables
        private readonly Dispatcher Owner = Deployment.Current.Dispatcher;
        internal TimeSpan Due;
    }
}
