/*
 * Checks the static logger's line format, prefixes, scopes and exception text, and its file and
 * console outputs. Logger outputs cannot be removed, so two collecting outputs are registered
 * once, in a fixed order, and read by marker. Parallel test runs are turned off for the whole
 * assembly, because these and other tests share static state such as Logger, Console.Out and the
 * PRINTER_OUTPUT variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using JalteTo.Logs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Logs
{
    /// <summary>
    /// Collects what Logger hands to its outputs; registered once, since outputs cannot be removed.
    /// </summary>
    public class CollectingLogger : ILogger
    {
        /// <summary>
        /// Static initialisers run in textual order, so First is always registered before Second.
        /// </summary>
        public static readonly CollectingLogger First = Register();
        public static readonly CollectingLogger Second = Register();
        public readonly List<string> Lines = new List<string>();
        /// <summary>
        /// Order is shared by both collectors and is also the lock that guards every change and
        /// read of both lists.
        /// </summary>
        public static readonly List<string> Order = new List<string>();

        private static CollectingLogger Register()
        {
            var logger = new CollectingLogger();
            Logger.RegisterLogger(logger);
            return logger;
        }

        public void OutMessage(Logger.MessageType messageType, string message)
        {
            lock (Order)
            {
                Lines.Add(messageType + "|" + message);
                Order.Add(this == First ? "first" : "second");
            }
        }

        /// <summary>
        /// Returns the latest line holding the marker. LINQ's Last throws when none matches, which
        /// fails the test.
        /// </summary>
        public string Last(string marker)
        {
            lock (Order)
            {
                return Lines.Last(l => l.Contains(marker));
            }
        }
    }

    public class LoggerTests
    {
        [Fact]
        public void MessageBuildsLineAndReachesEveryOutputInOrder()
        {
            var first = CollectingLogger.First;
            var second = CollectingLogger.Second;
            // Order is emptied first, so its first two entries belong to the message logged below.
            lock (CollectingLogger.Order) CollectingLogger.Order.Clear();
            // A thread name is set only when there is none, and it appears in the expected line.
            Thread.CurrentThread.Name = Thread.CurrentThread.Name ?? "tester";

            Logger.Message(Logger.MessageType.Warning, "hello-message");

            var line = first.Last("hello-message");
            Assert.Equal(line, second.Last("hello-message"));
            Assert.Equal(new[] { "first", "second" }, CollectingLogger.Order.Take(2));
            // Expects "type|[Thr: id name] [time] [LEVEL] text". The doubled braces are
            // string.Format escapes that leave {4} and {3} for the regex.
            var expected = string.Format(@"^Warning\|\[Thr: {0} {1}\] \[\d\d-\d\d-\d{{4}} \d\d:\d\d:\d\d:\d{{3}}\] \[WARNING\] hello-message$",
                Thread.CurrentThread.ManagedThreadId, Regex.Escape(Thread.CurrentThread.Name));
            Assert.Matches(expected, line);

            Logger.Info("i{0}", 1);
            Logger.Trace("t{0}", 2);
            Logger.Error("e{0}", 3);
            Assert.Contains("[INFO] i1", first.Last("i1"));
            Assert.Contains("[TRACE] t2", first.Last("t2"));
            // Error messages reach the outputs as MessageType.Error.
            Assert.StartsWith("Error|", first.Last("e3"));
        }

        [Fact]
        public void ErrorWithExceptionPutsTextThenTypeMessageAndStack()
        {
            Exception caught;
            try { throw new InvalidOperationException("boom-1"); } catch (Exception ex) { caught = ex; }

            Logger.Error(caught, "while {0}", "saving");

            var line = CollectingLogger.First.Last("boom-1");
            // The line holds the formatted text, a CRLF, then "type - message", another CRLF, then
            // the stack trace.
            Assert.Contains("[ERROR] while saving\r\nInvalidOperationException - boom-1\r\n", line);
            Assert.Contains("ErrorWithExceptionPutsTextThenTypeMessageAndStack", line);
            // With false, FormatException gives only the type and message, without the stack.
            Assert.Equal("InvalidOperationException - boom-1", Logger.FormatException(caught, false));
        }

        [Fact]
        public void InstancePutsItsPrefix()
        {
            var log = Logger.CreateInstance("Net");

            log.Info("up {0}", "{x}");
            log.Message(Logger.MessageType.Info, "glued");

            // The argument "{x}" is inserted as it is and not formatted again, after the instance
            // prefix "[Net] ".
            Assert.EndsWith("[INFO] [Net] up {x}", CollectingLogger.First.Last("up {x}"));
            // Message puts no space between the prefix and the text.
            Assert.EndsWith("[INFO] [Net]glued", CollectingLogger.First.Last("glued"));
        }

        [Fact]
        public void InScopeTracesEntryAndExit()
        {
            using (Logger.InScope("scope-a"))
            {
                // Entering the scope writes a trace line with the thread id and >>>.
                Assert.EndsWith(string.Format("[TRACE] [Thd {0}] >>> scope-a", Thread.CurrentThread.ManagedThreadId), CollectingLogger.First.Last("scope-a"));
            }
            // Disposing the scope writes the matching <<< line.
            Assert.EndsWith("<<< scope-a", CollectingLogger.First.Last("scope-a"));
        }

        [Fact]
        public void FileLoggerAppendsCrLfLinesAndStartsAgainPastOneMiB()
        {
            var file = Path.Combine(Path.GetTempPath(), "filelogger-" + Guid.NewGuid() + ".log");
            var logger = new FileLogger(file);
            try
            {
                logger.OutMessage(Logger.MessageType.Info, "one");
                logger.OutMessage(Logger.MessageType.Info, "two");
                // Every message is written with a CRLF after it and appended to the file.
                Assert.Equal("one\r\ntwo\r\n", File.ReadAllText(file));

                // The file is made 1,048,577 bytes, one byte over 1 MiB.
                File.WriteAllText(file, new string('x', 1024 * 1024 + 1));
                logger.OutMessage(Logger.MessageType.Info, "three");
                // Past that size the next message starts the file over and holds only itself.
                Assert.Equal("three\r\n", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ConsoleLoggerWritesTheLine()
        {
            var saved = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                new ConsoleLogger().OutMessage(Logger.MessageType.Error, "to console");
            }
            finally
            {
                // Console.Out is put back even if writing fails, so later tests do not write into
                // the StringWriter.
                Console.SetOut(saved);
            }
            Assert.Equal("to console" + Environment.NewLine, writer.ToString());
        }
    }
}
