/*
 * Keeps a lock-guarded queue and an AutoResetEvent that QueueMessage and Exit signal, so an idle
 * Run sleeps only until the next tick deadline or a new signal. Run takes one event per pass and
 * calls Process outside the lock, so other threads can queue while it works.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace JalteTo.Intermec.Gui.Events
{
    /// <summary>
    /// Runs a handler on the calling thread: Init, then every queued event to Process and Tick about
    /// every 100 ms until Exit, then CleanUp. Events may be queued from any thread.
    /// </summary>
    public class EventLoop : IDisposable
    {
        private const int TickInterval = 100;

        private readonly Queue<IEvent> m_queue = new Queue<IEvent>();
        private readonly object m_syncObject = new object();
        private readonly AutoResetEvent m_queuedEvent = new AutoResetEvent(false);
        private volatile bool m_exit;

        public void Run(IEventHandler handler)
        {
            handler.Init(this);
            var nextTick = Environment.TickCount + TickInterval;
            while (!m_exit)
            {
                IEvent evt = null;
                lock (m_syncObject)
                {
                    if (m_queue.Count > 0)
                    {
                        evt = m_queue.Dequeue();
                    }
                }

                if (evt != null)
                {
                    handler.Process(evt);
                }
                else
                {
                    // Reached only when the queue was empty; a Set made after the dequeue check
                    // stays latched, so WaitOne returns at once.
                    var wait = nextTick - Environment.TickCount;
                    if (wait > 0)
                    {
                        m_queuedEvent.WaitOne(wait);
                    }
                }

                // Checked after events too, so a steady stream of events still gets Tick; the
                // subtraction keeps working when TickCount wraps past int.MaxValue.
                if (!m_exit && Environment.TickCount - nextTick >= 0)
                {
                    handler.Tick();
                    nextTick = Environment.TickCount + TickInterval;
                }
            }
            handler.CleanUp();
        }

        public void Exit()
        {
            m_exit = true;
            // Wakes a waiting Run so Exit takes effect before the tick deadline.
            m_queuedEvent.Set();
        }

        public void QueueMessage(IEvent evt)
        {
            lock (m_syncObject)
            {
                m_queue.Enqueue(evt);
            }
            m_queuedEvent.Set();
        }

        /// <summary>
        /// Holds the queue until the returned object is disposed, so messages queued meanwhile go in
        /// together.
        /// </summary>
        public IDisposable Lock()
        {
            return new QueueLock(m_syncObject);
        }

        public void Dispose()
        {
            m_queuedEvent.Close();
        }

        private class QueueLock : IDisposable
        {
            private readonly object m_syncObject;

            public QueueLock(object syncObject)
            {
                m_syncObject = syncObject;
                // Monitor is reentrant, so QueueMessage on the same thread still works inside the
                // lock, while other threads and Run's dequeue wait.
                Monitor.Enter(m_syncObject);
            }

            public void Dispose()
            {
                Monitor.Exit(m_syncObject);
            }
        }
    }
}
