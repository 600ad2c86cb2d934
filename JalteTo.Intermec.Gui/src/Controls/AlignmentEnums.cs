/*
 * Vertical and horizontal alignment options, each with three values numbered 0 to 2.
 */
namespace JalteTo.Intermec.Gui.Controls
{
    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }
}
