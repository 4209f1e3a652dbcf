// Stand-in for Microsoft.Ccr.Core, the Concurrency and Coordination Runtime (Microsoft Robotics Developer
// Studio). Plain replacement so the library runs here: ports are queues, and an activated Choice runs its
// handler on the thread that finds or posts the message (no dispatcher threads, so it is deterministic).
using System;
using System.Collections.Generic;

namespace Microsoft.Ccr.Core
{
    /// <summary>
    /// A handler that receives one message.
    /// </summary>
    public delegate void Handler<T>(T message);

    /// <summary>
    /// A queue of messages.
    /// </summary>
    public class Port<T>
    {
        private readonly Queue<T> _items = new Queue<T>();

        /// <summary>
        /// Called after each Post; an activated Choice waits here.
        /// </summary>
        internal event Action Posted;

        public void Post(T item)
        {
            _items.Enqueue(item);
            Action posted = Posted;
            if (posted != null)
                posted();
        }

        /// <summary>
        /// Takes the oldest message; false when the port is empty.
        /// </summary>
        public bool Test(out T item)
        {
            if (_items.Count > 0)
            {
                item = _items.Dequeue();
                return true;
            }
            item = default(T);
            return false;
        }
    }

    /// <summary>
    /// Two ports, one for each message type.
    /// </summary>
    public class PortSet<T0, T1>
    {
        public Port<T0> P0 { get; private set; }
        public Port<T1> P1 { get; private set; }

        public PortSet()
        {
            P0 = new Port<T0>();
            P1 = new Port<T1>();
        }

        public void Post(T0 item)
        {
            P0.Post(item);
        }
    }

    /// <summary>
    /// A task that Arbiter.Activate starts.
    /// </summary>
    public interface ITask
    {
    }

    /// <summary>
    /// What Arbiter.Activate calls on a task.
    /// </summary>
    internal interface IActivatable
    {
        void Activate();
    }

    /// <summary>
    /// One-shot choice: the first message in either port runs its handler once.
    /// </summary>
    internal class ChoiceTask<T0, T1> : ITask, IActivatable
    {
        private readonly PortSet<T0, T1> _ports;
        private readonly Handler<T0> _handler0;
        private readonly Handler<T1> _handler1;
        private bool _done;

        public ChoiceTask(PortSet<T0, T1> ports, Handler<T0> handler0, Handler<T1> handler1)
        {
            _ports = ports;
            _handler0 = handler0;
            _handler1 = handler1;
        }

        public void Activate()
        {
            _ports.P0.Posted += TryRun;
            _ports.P1.Posted += TryRun;
            TryRun();
        }

        private void TryRun()
        {
            T0 m0 = default(T0);
            T1 m1 = default(T1);
            bool got0 = false;
            if (_done)
                return;
            if (_ports.P0.Test(out m0))
                got0 = true;
            else if (!_ports.P1.Test(out m1))
                return;
            _done = true;
            _ports.P0.Posted -= TryRun;
            _ports.P1.Posted -= TryRun;
            if (got0)
                _handler0(m0);
            else
                _handler1(m1);
        }
    }

    /// <summary>
    /// Builds and starts tasks.
    /// </summary>
    public static class Arbiter
    {
        public static ITask Choice<T0, T1>(PortSet<T0, T1> portSet, Handler<T0> handler0, Handler<T1> handler1)
        {
            return new ChoiceTask<T0, T1>(portSet, handler0, handler1);
        }

        /// <summary>
        /// Starts the tasks: each runs now if its message is waiting, else when it is posted.
        /// </summary>
        public static void Activate(DispatcherQueue queue, params ITask[] tasks)
        {
            foreach (ITask task in tasks)
                ((IActivatable)task).Activate();
        }
    }

    /// <summary>
    /// The thread pool of the CCR; here handlers run on the posting thread, so it holds nothing.
    /// </summary>
    public class Dispatcher : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A named queue of a dispatcher.
    /// </summary>
    public class DispatcherQueue
    {
        public DispatcherQueue(string name, Dispatcher dispatcher)
        {
        }
    }
}
