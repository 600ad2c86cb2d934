// Stand-in for the printer's .NET API (namespace Intermec.Printer), for running the program off
// the printer: only the members the program calls. What a PrintFeed prints goes as plain text, one
// line per drawing object, to $PRINTER_OUTPUT (default /tmp/printed.txt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Intermec.Printer
{
    public enum State
    {
        OKAY,
        PARTIAL_GO,
        OUT_OF_MEDIA
    }

    public struct Point
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    [Flags]
    public enum Alignment
    {
        Center = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8
    }

    public class PrintControl : IDisposable
    {
        /// <summary>
        /// The state the next PrintFeed or FormFeed answers, then OKAY again; for tests.
        /// </summary>
        public static State NextState = State.OKAY;

        public static string OutputFile
        {
            get { return Environment.GetEnvironmentVariable("PRINTER_OUTPUT") ?? "/tmp/printed.txt"; }
        }

        public bool BatchOptimization { get; set; }

        public int PrintheadResolution
        {
            get { return 203; }
        }

        public int GetLabelTaken()
        {
            return 1;
        }

        private static State TakeState()
        {
            var state = NextState;
            NextState = State.OKAY;
            return state;
        }

        /// <summary>
        /// Prints the drawing copies times: a "LABEL" line, then a line per object.
        /// </summary>
        public State PrintFeed(Drawing drawing, int copies)
        {
            var state = TakeState();
            if (state != State.OKAY && state != State.PARTIAL_GO)
                return state;
            var text = new StringBuilder();
            for (var i = 0; i < copies; i++)
            {
                text.Append("LABEL\n");
                foreach (var line in drawing.Describe())
                    text.Append(line).Append('\n');
            }
            File.AppendAllText(OutputFile, text.ToString());
            return state;
        }

        public State FormFeed()
        {
            var state = TakeState();
            if (state == State.OKAY)
                File.AppendAllText(OutputFile, "FORMFEED\n");
            return state;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The printer's settings, kept for the life of the process.
    /// </summary>
    public class Configuration : IDisposable
    {
        private static readonly Dictionary<string, string> mS_parameters = new Dictionary<string, string>
        {
            { @"Printing,Media,Print Area,Media Length", "1200" }
        };

        public string GetParameter(string name)
        {
            lock (mS_parameters)
            {
                string value;
                return mS_parameters.TryGetValue(name, out value) ? value : string.Empty;
            }
        }

        public void SetParameter(string name, string value)
        {
            lock (mS_parameters)
            {
                mS_parameters[name] = value;
            }
        }

        public void Dispose()
        {
        }
    }
}
