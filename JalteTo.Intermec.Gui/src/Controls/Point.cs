namespace JalteTo.Intermec.Gui.Controls
{
    /// <summary>
    /// Mutable x and y pair in pixels.
    /// </summary>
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
}
