/*
 * Handler contract: init against an EventLoop, per-tick work, event processing and cleanup.
 */
namespace JalteTo.Intermec.Gui.Events
{
    public interface IEventHandler
    {
        void Tick();

        void Process(IEvent evt);

        void Init(EventLoop loop);

        void CleanUp();
    }
}
