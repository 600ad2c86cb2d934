/*
 * Accepts messages through the logger interface and writes them nowhere.
 */
namespace JalteTo.Logs
{
    public class DebugOutLogger : ILogger
    {
        public void OutMessage(Logger.MessageType messageType, string message)
        {
        }
    }
}
