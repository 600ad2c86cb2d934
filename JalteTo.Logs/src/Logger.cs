/*
 * Fans each log message out to the registered sinks in registration order. Message adds the thread
 * id, thread name, a millisecond timestamp and a severity tag, then hands the finished text to
 * each sink synchronously on the calling thread. The typed helpers format their arguments and
 * funnel into Message, LoggerInstance adds a fixed bracketed prefix, and Scope traces entry and
 * exit lines around a block. With no sinks registered, messages are formatted and then dropped.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace JalteTo.Logs
{
    public static class Logger
    {
        #region MessageType enum

        public enum MessageType
        {
            Info,
            Warning,
            Error,
            Trace
        }

        #endregion

        /// <summary>
        /// Holds the sinks in registration order; a sink added twice receives each message twice.
        /// </summary>
        private static readonly List<ILogger> mS_loggers = new List<ILogger>();

        private class LogItem
        {
            public string Message { get; set; }
            public MessageType MessageType { get; set; }
            public ILogger Logger { get; set; }
        }

        public static LoggerInstance CreateInstance(string prefix)
        {
            return new LoggerInstance(prefix);
        }

        public static void RegisterLogger(ILogger logger)
        {
            mS_loggers.Add(logger);
        }

        /// <summary>
        /// Called directly from Message rather than queued, so each sink finishes writing before
        /// the next one starts.
        /// </summary>
        private static void WaitCallback(object state)
        {
            var item = (LogItem) state;
            item.Logger.OutMessage(item.MessageType, item.Message);
        }

        public static
            void Message(MessageType messageType, string text)
        {
            // Stays empty for a value outside the four cases, so that message carries no tag.
            string strMsgType = string.Empty;
            switch (messageType)
            {
                case MessageType.Info:
                    strMsgType = "[INFO]";
                    break;

                case MessageType.Warning:
                    strMsgType = "[WARNING]";
                    break;

                case MessageType.Error:
                    strMsgType = "[ERROR]";
                    break;

                case MessageType.Trace:
                    strMsgType = "[TRACE]";
                    break;
            }

            // Produces, for example, "[Thr: 7 Worker] [timestamp] [INFO] text"; an unnamed thread
            // leaves the name blank because Format writes a null argument as empty.
            String msg = String.Format("[Thr: {3} {4}] [{0}] {1} {2}", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss:fff"), strMsgType, text, Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.Name);
            foreach (ILogger logger in mS_loggers)
            {
                WaitCallback(new LogItem { Logger = logger, Message = msg, MessageType = messageType });
            }
        }

        public static void Error(string msg)
        {
            Message(MessageType.Error, msg);
        }

        public static void Error(string format, params object[] args)
        {
            Message(MessageType.Error, String.Format(format, args));
        }

        public static void Error(Exception exp, string format, params object[] args)
        {
            // The caller's text comes first, followed by "TypeName - message" and then the stack
            // trace, each on its own line.
            Message(MessageType.Error, string.Format("{3}\r\n{0} - {1}\r\n{2}", exp.GetType().Name, exp.Message, exp.StackTrace, string.Format(format, args)));
        }

        public static void Error(Exception exp)
        {
            Message(MessageType.Error, FormatException(exp, true));
        } 

        public static void Warning(string msg)
        {
            Message(MessageType.Warning, msg);
        }

        public static void Warning(string format, params object[] args)
        {
            Message(MessageType.Warning, String.Format(format, args));
        }

        public static void Info(string msg)
        {
            Message(MessageType.Info, msg);
        }

        public static void Info(string format, params object[] args)
        {
            Message(MessageType.Info, String.Format(format, args));
        }


        public static void Trace(string msg)
        {
            Message(MessageType.Trace, msg);
        }

        public static void Trace(string format, params object[] args)
        {
            Message(MessageType.Trace, String.Format(format, args));
        }


        public static string FormatException(Exception exp)
        {
            return FormatException(exp, true);
        }

        public static string FormatException(Exception exp, bool includeStackTrace)
        {
            if (includeStackTrace)
            {
                return String.Format("{0} - {1}\r\n{2}", exp.GetType().Name, exp.Message, exp.StackTrace);
            }
            // Without the stack trace this gives a single line such as "InvalidOperationException
            // - message".
            return String.Format("{0} - {1}", exp.GetType().Name, exp.Message);
        }

        /// <summary>
        /// Meant for a using statement: construction traces "&gt;&gt;&gt; name" and Dispose traces
        /// "&lt;&lt;&lt; name", each tagged with the thread id current at that moment.
        /// </summary>
        public class Scope : IDisposable
        {
            private readonly string m_scopeName;

            internal Scope(string scopeName)
            {
                m_scopeName = scopeName;
                Trace(string.Format("[Thd {0}] >>> {1}", Thread.CurrentThread.ManagedThreadId, scopeName));
            }

            public void Dispose()
            {
                Trace(string.Format("[Thd {0}] <<< {1}", Thread.CurrentThread.ManagedThreadId, m_scopeName));
            }
        }

        public static Scope InScope(string name)
        {
            return new Scope(name);
        }

        /// <summary>
        /// Returns null; a using statement on null is legal and skips Dispose, so no trace lines
        /// are written.
        /// </summary>
        public static Scope InScope()
        {
            return null;
        }
    }

    /// <summary>
    /// Wraps the static Logger and prepends "[prefix]" to every message; instances are created
    /// through Logger.CreateInstance.
    /// </summary>
    public class LoggerInstance
    {
        private readonly string m_prefix;

        internal LoggerInstance(string prefix)
        {
            m_prefix = "[" + prefix + "]";
        }
        
        public void Message(Logger.MessageType messageType, string text)
        {
            // The prefix is joined to the text with no space, unlike the helpers below, which
            // separate them with one.
            Logger.Message(messageType, m_prefix + text);
        }

        public void Error(string format, params object[] args)
        {
            // The already formatted text is passed as an argument, so any braces in it are not
            // parsed as format items a second time.
            Logger.Error("{0} {1}", m_prefix, string.Format(format, args));
        }

        public void Error(Exception exp, string format, params object[] args)
        {
            Logger.Error(exp, "{0} {1}", m_prefix, string.Format(format, args));
        }

        public void Warning(string format, params object[] args)
        {
            Logger.Warning("{0} {1}", m_prefix, String.Format(format, args));
        }
        
        public void Info(string format, params object[] args)
        {
            Logger.Info("{0} {1}", m_prefix, String.Format(format, args));
        }

        public void Trace(string format, params object[] args)
        {
            Logger.Trace("{0} {1}", m_prefix, String.Format(format, args));
        }
    }
}
