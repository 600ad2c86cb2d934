using System;
using System.Collections.Generic;
using Intermec.Printer;

namespace Common.Label
{
    /// <summary>
    /// Names the printer drawing type (Intermec.Printer.Drawing.Name) a label item is printed as;
    /// it is also the item's element name in the project file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DrawingTypeAttribute : Attribute
    {
        public DrawingTypeAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Marks a property that is copied to the printer drawing's property of the same name, or of
    /// TargetProperty when that is set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DrawingPropertyAttribute : Attribute
    {
        public string TargetProperty { get; set; }
    }

    /// <summary>
    /// One label of the project; Kind tells which (Portion or Container).
    /// </summary>
    public class LabelTemplate
    {
        public string Kind { get; set; }

        public List<LabelItem> Items { get; } = new List<LabelItem>();
    }

    public abstract class LabelItem
    {
        public int X { get; set; }
        public int Y { get; set; }
        public Alignment Alignment { get; set; } = Alignment.Left | Alignment.Top;
        /// <summary>Rotation in degrees: 0, 90, 180 or 270.</summary>
        public int Direction { get; set; }
    }

    /// <summary>
    /// An item whose printed data is Data, or the project's current value named by Source.
    /// </summary>
    public abstract class DynamicLabelItem : LabelItem
    {
        internal Project Project { get; set; }

        public string Data { get; set; }
        public string Source { get; set; }

        [DrawingProperty(TargetProperty = "Data")]
        public string Value
        {
            get { return string.IsNullOrEmpty(Source) || Project == null ? Data : Project.GetSourceValue(Source); }
        }
    }

    [DrawingType("Text")]
    public class TextLabelItem : DynamicLabelItem
    {
        [DrawingProperty]
        public string FontName { get; set; }

        [DrawingProperty]
        public int FontSize { get; set; }
    }

    [DrawingType("TextBox")]
    public class TextBoxLabelItem : TextLabelItem
    {
        [DrawingProperty]
        public int BoxWidth { get; set; }

        [DrawingProperty]
        public int BoxHeight { get; set; }
    }

    [DrawingType("Barcode")]
    public class BarcodeLabelItem : DynamicLabelItem
    {
        [DrawingProperty]
        public string Type { get; set; }

        [DrawingProperty]
        public int Height { get; set; }

        [DrawingProperty]
        public int WidthEnlargement { get; set; }

        public BarcodeAdvancedSettings BarcodeAdvanced { get; } = new BarcodeAdvancedSettings();

        public BarcodeTextSettings Text { get; } = new BarcodeTextSettings();
    }

    /// <summary>
    /// Settings copied to the printer's Barcode.BarAdvanced.
    /// </summary>
    public class BarcodeAdvancedSettings
    {
    }

    /// <summary>
    /// The barcode's human-readable text, copied to the printer's Barcode.BarText.
    /// </summary>
    public class BarcodeTextSettings
    {
        [DrawingProperty]
        public bool Enabled { get; set; } = true;

        [DrawingProperty]
        public int Distance { get; set; }
    }

    [DrawingType("Image")]
    public class ImageLabelItem : LabelItem
    {
        public string ImageBase64 { get; set; }

        [DrawingProperty(TargetProperty = "FileName")]
        public string ImageFileName { get; set; }
    }

    [DrawingType("Line")]
    public class LineLabelItem : LabelItem
    {
        public int X1 { get; set; }
        public int Y1 { get; set; }

        [DrawingProperty]
        public int LineWidth { get; set; } = 1;
    }

    [DrawingType("Rectangle")]
    public class RectangleLabelItem : LabelItem
    {
        [DrawingProperty]
        public int Width { get; set; }

        [DrawingProperty]
        public int Height { get; set; }

        [DrawingProperty]
        public int LineWidth { get; set; } = 1;
    }

    [DrawingType("Ellipse")]
    public class EllipseLabelItem : RectangleLabelItem
    {
    }
}
