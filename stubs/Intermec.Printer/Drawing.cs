// Stand-in for the printer's drawing API (Intermec.Printer.Drawing): a drawing keeps its objects
// and describes them as text lines; sizes are estimated from the data, not rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Intermec.Printer
{
    public class Drawing : IDisposable
    {
        public const int DefaultWidth = 832;
        public const int DefaultHeight = 1200;

        public Drawing() : this(DefaultWidth, DefaultHeight)
        {
        }

        public Drawing(int width, int height)
        {
            Height = height;
        }

        public int Height { get; private set; }
        public bool PartialRendering { get; set; }
        public List<Base> DrawingObjects { get; } = new List<Base>();

        public void AddObject(Base drawingObject)
        {
            DrawingObjects.Add(drawingObject);
        }

        public void RemoveObject(Base drawingObject)
        {
            DrawingObjects.Remove(drawingObject);
        }

        public void Clear()
        {
            DrawingObjects.Clear();
        }

        public void Render()
        {
            foreach (var drawingObject in DrawingObjects)
                drawingObject.Render();
        }

        /// <summary>
        /// Writes the drawing's description to the file in place of an image.
        /// </summary>
        public void Export(string fileName)
        {
            Render();
            File.WriteAllLines(fileName, Describe());
        }

        internal IEnumerable<string> Describe()
        {
            return DrawingObjects.Select(o => string.Format("{0} {1},{2} {3}", o.GetType().Name, o.Point.X, o.Point.Y, o.Describe()).TrimEnd());
        }

        public void Dispose()
        {
        }

        public abstract class Base : IDisposable
        {
            private int m_renderedWidth;
            private int m_renderedHeight;

            public Point Point { get; set; }
            public Alignment Alignment { get; set; }
            public bool PartialRendering { get; set; }

            public int GetRenderedWidth()
            {
                return m_renderedWidth;
            }

            public int GetRenderedHeight()
            {
                return m_renderedHeight;
            }

            internal void Render()
            {
                m_renderedWidth = EstimateWidth();
                m_renderedHeight = EstimateHeight();
            }

            protected abstract int EstimateWidth();
            protected abstract int EstimateHeight();
            internal abstract string Describe();

            public void Dispose()
            {
            }
        }

        public class Text : Base
        {
            public Text()
            {
            }

            public Text(int x, int y, string fontName, string data)
            {
                Point = new Point(x, y);
                FontName = fontName;
                Data = data;
            }

            public string Data { get; set; }
            public string FontName { get; set; }
            public int FontSize { get; set; } = 10;
            protected override int EstimateWidth() { return (Data ?? string.Empty).Length * FontSize * 2; }
            protected override int EstimateHeight() { return FontSize * 3; }
            internal override string Describe() { return Data; }
        }

        public class TextBox : Base
        {
            public string Data { get; set; }
            public string FontName { get; set; }
            public int FontSize { get; set; } = 10;
            public int BoxWidth { get; set; }
            public int BoxHeight { get; set; }
            protected override int EstimateWidth() { return BoxWidth; }
            protected override int EstimateHeight() { return BoxHeight; }
            internal override string Describe() { return string.Format("{0}x{1} {2}", BoxWidth, BoxHeight, Data); }
        }

        public class Barcode : Base
        {
            public class BarAdvanced
            {
            }

            public class BarText
            {
                public bool Enabled { get; set; }
                public int Distance { get; set; }
            }

            public string Type { get; set; }
            public string Data { get; set; }
            public int Height { get; set; } = 100;
            public int WidthEnlargement { get; set; } = 2;
            public BarAdvanced Advanced { get; set; } = new BarAdvanced();
            public BarText Text { get; set; } = new BarText();
            /// <summary>About eleven modules a character.</summary>
            protected override int EstimateWidth() { return (Data ?? string.Empty).Length * 11 * WidthEnlargement; }
            protected override int EstimateHeight() { return Height; }
            internal override string Describe() { return string.Format("{0} {1}", Type, Data); }
        }

        public class Rectangle : Base
        {
            public Rectangle()
            {
            }

            public Rectangle(int x, int y, int width, int height, int lineWidth)
            {
                Point = new Point(x, y);
                Width = width;
                Height = height;
                LineWidth = lineWidth;
            }

            public int Width { get; set; }
            public int Height { get; set; }
            public int LineWidth { get; set; } = 1;
            protected override int EstimateWidth() { return Width; }
            protected override int EstimateHeight() { return Height; }
            internal override string Describe() { return string.Format("{0}x{1} line {2}", Width, Height, LineWidth); }
        }

        public class Ellipse : Base
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public int LineWidth { get; set; } = 1;
            protected override int EstimateWidth() { return Width; }
            protected override int EstimateHeight() { return Height; }
            internal override string Describe() { return string.Format("{0}x{1} line {2}", Width, Height, LineWidth); }
        }

        public class Image : Base
        {
            public Image()
            {
            }

            public Image(int x, int y, string fileName)
            {
                Point = new Point(x, y);
                FileName = fileName;
            }

            public string FileName { get; set; }
            protected override int EstimateWidth() { return 0; }
            protected override int EstimateHeight() { return 0; }
            internal override string Describe() { return FileName; }
        }

        public class Line : Base
        {
            public Point EndPoint { get; set; }
            public int LineWidth { get; set; } = 1;
            protected override int EstimateWidth() { return Math.Abs(EndPoint.X - Point.X); }
            protected override int EstimateHeight() { return Math.Abs(EndPoint.Y - Point.Y); }
            internal override string Describe() { return string.Format("to {0},{1} line {2}", EndPoint.X, EndPoint.Y, LineWidth); }
        }
    }
}
