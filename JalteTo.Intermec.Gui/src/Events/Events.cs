namespace JalteTo.Intermec.Gui.Events
{
    /// <summary>
    /// Anything an event loop hands to its handler.
    /// </summary>
    public interface IEvent
    {
    }

    /// <summary>
    /// An event that comes from the user's input.
    /// </summary>
    public class InputEvent : IEvent
    {
    }

    /// <summary>
    /// A press or release of one keypad key.
    /// </summary>
    public class KeyEvent : InputEvent
    {
        public KeyEvent(Keys key)
        {
            Key = key;
        }

        public Keys Key { get; private set; }
    }

    public class KeyDownEvent : KeyEvent
    {
        public KeyDownEvent(Keys key) : base(key)
        {
        }
    }

    public class KeyUpEvent : KeyEvent
    {
        public KeyUpEvent(Keys key) : base(key)
        {
        }
    }

    /// <summary>
    /// One raw byte from an external keyboard.
    /// </summary>
    public class ExternalKeyboardEvent : IEvent
    {
        public readonly byte Key;

        public ExternalKeyboardEvent(byte key)
        {
            Key = key;
        }
    }
}
