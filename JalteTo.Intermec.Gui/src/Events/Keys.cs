/*
 * Eight named keys, BlueButton through PrintFeed, with default values 0 to 7.
 */
namespace JalteTo.Intermec.Gui.Events
{
    public enum Keys
    {
        BlueButton,

        Up,

        Down,

        Left,

        Right,

        Back,

        Home,

        PrintFeed
    }
}
