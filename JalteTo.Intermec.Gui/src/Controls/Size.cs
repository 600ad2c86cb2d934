/*
 * Mutable width and height pair; assigning a Size copies both values.
 */
namespace JalteTo.Intermec.Gui.Controls
{
    public struct Size
    {
        public Size(int w, int h)
        {
            Width = w;
            Height = h;
        }

        public int Width { get; set; }
        public int Height { get; set; }
    }
}
