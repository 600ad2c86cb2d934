/*
 * Names keyboard keys and wraps a raw read byte. Enum values follow declaration order from zero,
 * so One is 0, Zero is 9 and Unknov is 23.
 */
namespace JalteTo.Intermec.Scanner
{
    public enum ExternalKeyboardKeys
    {
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Zero,
        Dot,
        Minus,        
        Plus,
        Star,
        Slash,
        Left,
        Right,
        Up,
        Down,
        Backspace,
        Enter,
        Esc,
        Delete,
        Unknov
    }

    public class ExternalKeyboardKey
    {
        public readonly byte KeyChar;

        public ExternalKeyboardKey(byte readedByte)
        {
            KeyChar = readedByte;
        }
    }
}
