/*
 * Writes each log message to the console on a black background, coloured by severity, and then
 * puts back the console colours that were in effect before. The lock makes one call's colour
 * change, write and restore finish before the next call on this logger begins.
 */
using System;

namespace JalteTo.Logs
{
    public class ConsoleLogger : ILogger
    {
        private readonly object m_syncObject = new object();

        public void OutMessage(Logger.MessageType messageType, string message)
        {
            lock(m_syncObject)
            {
                var backColor = Console.BackgroundColor;
                var foreColor = Console.ForegroundColor;

                switch (messageType)
                {
                    case Logger.MessageType.Warning:
                        Console.BackgroundColor = ConsoleColor.Black;
                        Console.ForegroundColor = ConsoleColor.DarkYellow;
                        break;

                    case Logger.MessageType.Error:
                        Console.BackgroundColor = ConsoleColor.Black;
                        Console.ForegroundColor = ConsoleColor.DarkRed;
                        break;

                    // Info, Trace and any other value fall through to here and print in white.
                    default:
                        Console.BackgroundColor = ConsoleColor.Black;
                        Console.ForegroundColor = ConsoleColor.White;
                        break;
                }

                Console.WriteLine(message); 
                // Restoring the colours after the write leaves later console output in the
                // caller's own colours.
                Console.BackgroundColor = backColor;
                Console.ForegroundColor = foreColor;
            }
        }
    }
}
