/*
 * Runs one delegate on a thread-pool thread and reports back through three events, whose argument
 * types carry progress, error or result. The delegate receives the worker itself, so it can call
 * ReportProgress and poll CancelRequested while it runs. Its return value goes to Done, and a
 * thrown exception goes to Error. Every handler runs on the pool thread, not on the thread that
 * called Run, and IsDone turns true only after that handler has returned.
 */
using System;
using System.Threading;
using JalteTo.Logs;

namespace JalteTo.Intermec.Gui {
    public class ReportProgressEventArgs : EventArgs {
        public readonly int Progress;
        public readonly string Text;

        public ReportProgressEventArgs( int progress, string text ) {
            Text = text;
            Progress = progress;
            
        }
    }

    public class ReportResultEventArgs : EventArgs {
        public readonly object Result;
        public ReportResultEventArgs( object result ) {
            Result = result;
        }
    }

    public class ReportErrorEventArgs : EventArgs {
        public readonly Exception Exception;

        public ReportErrorEventArgs( Exception exp ) {
            Exception = exp;
        }
    }



    public class BackgroundWorker {

        public event EventHandler<ReportProgressEventArgs> Progress;
        public event EventHandler<ReportErrorEventArgs> Error;
        public event EventHandler<ReportResultEventArgs> Done; 

        /// <summary>
        /// Cancellation is cooperative: RequestCancel only sets this flag, and the delegate must
        /// check it and return on its own.
        /// </summary>
        public bool CancelRequested {
            get {return m_cancelRequested; }
        }

        public bool IsDone {
            get { return m_done; }
        }

        /// <summary>
        /// If the delegate threw, reading the result throws a new exception with the stored one as
        /// its inner exception, instead of returning null.
        /// </summary>
        public object Result {
            get {
                if ( m_exception != null )
                    throw new Exception( "worker throws exception", m_exception );
                return m_result;
            }
        }

        public void RequestCancel() {
            m_cancelRequested = true;
        }

        public void ReportProgress( int progress, string text ) {
            var evtHandler = Progress;
            if ( evtHandler != null ) {
                evtHandler( this, new ReportProgressEventArgs( progress, text ) );
            }
        }

        public void ReportError( Exception exp ) {
            var evtHandler = Error;
            if ( evtHandler != null ) {
                evtHandler( this, new ReportErrorEventArgs( exp ) );
            }
        }

        public void ReportResult( object result ) {
            var evtHandler = Done;
            if ( evtHandler != null ) {
                evtHandler( this, new ReportResultEventArgs( result ) );
            }
        }
        
        public static BackgroundWorker Create( Func<BackgroundWorker,object> action) {
            return new BackgroundWorker( action );
        }

        private BackgroundWorker( Func<BackgroundWorker,object> action ) {
            m_action = action;
        }

        public void Run() {
            ThreadPool.QueueUserWorkItem( state => {
                Logger.Trace( "Begin run" );

                try {
                    // A Done handler that throws is caught below as well, so it sets m_exception
                    // and raises Error after Done has already run.
                    m_result = m_action( this );
                    ReportResult( m_result );
                } catch (Exception exp) {
                    m_exception = exp;
                    ReportError( exp );
                } finally {
                    // Set last, so a caller that polls IsDone finds m_result or m_exception
                    // already written.
                    m_done = true;
                }

            }, m_action );
        }

        private readonly Func<BackgroundWorker,object> m_action;

        private volatile bool m_cancelRequested;
        private object m_result;
        private Exception m_exception;
        private volatile bool m_done;
    }
}
