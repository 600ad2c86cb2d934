/*
 * Contract for a log sink: receive one formatted message with its severity.
 */
namespace JalteTo.Logs
{
    public interface ILogger
    {
        void OutMessage(Logger.MessageType messageType, string message);
    }
}
