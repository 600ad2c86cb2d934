/*
 * Turns label templates into printer drawings and prints them through the printer library, with
 * one engine instance for the process. On the first print of a template, Cache builds a drawing
 * from its items: a type attribute on each label item names the drawing class, CopyProperties
 * fills it from attributed properties, and Y coordinates are flipped against the drawing height.
 * Later prints reuse that drawing and only write current values of dynamic items into their
 * drawing objects. A long, unchanged text box can be swapped for a PNG exported to the cache
 * folder and installed through a function loaded from a native library. The last drawing sent is
 * kept for RepeatLast.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;

using Intermec.Printer;
using static Intermec.Printer.Drawing;

using JalteTo.Logs;
using Common.Label;

namespace SimplePackingPrinter.Print
{
    /// <summary>
    /// Shared state is the print control, the per-template drawing cache and the last printed
    /// drawing. Callers reach it only through Instance, since the constructor is private.
    /// </summary>
    public class Engine : IDisposable
    {
        /// <summary>
        /// Standard dlopen flag that resolves all symbols when the library is loaded.
        /// </summary>
        const int RTLD_NOW = 2;

        /// <summary>
        /// dlopen and dlsym are bound from the system dynamic linking library so a native function
        /// can be looked up at run time.
        /// </summary>
        [DllImport("/lib/libdl-2.10.1.so", EntryPoint = "dlopen")]
        private static extern IntPtr dlopen(string filename, int flags);

        [DllImport("/lib/libdl-2.10.1.so", EntryPoint = "dlsym")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        /// <summary>
        /// Signature of the native imgInstallImage: takes a file path and returns an int status,
        /// which CacheTextBoxField only logs.
        /// </summary>
        private delegate int imgInstallImageDelegate(string filePath);
        /// <summary>
        /// Static and set by the constructor; it stays null when the library or symbol cannot be
        /// found.
        /// </summary>
        private static imgInstallImageDelegate InstallImage;
        
        private readonly Intermec.Printer.PrintControl m_printControl;
        private readonly Dictionary<LabelTemplate, CacheItem> m_cache = new Dictionary<LabelTemplate, CacheItem>();
        /// <summary>
        /// Drawing most recently sent by PrintInternal; RepeatLast reprints it, and ClearCache and
        /// ClearDrawing set it to null.
        /// </summary>
        private Intermec.Printer.Drawing m_lastPrinted;
        public bool DemoMode { get; set; }
        /// <summary>
        /// Counter for cache file names, incremented before use so the first file is 1.png; nothing
        /// resets it.
        /// </summary>
        private int m_cacheIdx;
        const string CacheDir = "/home/user/.sp/cache";
        /// <summary>
        /// Runs once, from the static field initializer, so its side effects (loading the native
        /// function, clearing the cache folder) happen before Instance is first used.
        /// </summary>
        private Engine()
        {
            Logger.Trace("Engine.ctor begin");

            m_printControl = new Intermec.Printer.PrintControl();
            m_printControl.BatchOptimization = false;

            // Load imgInstallImage function 
            IntPtr handle = dlopen("/system/usr/lib/libimage.so.0.0.0", RTLD_NOW);
            if (handle != IntPtr.Zero)
            {
                Logger.Trace("libimage.so loaded");
                // The library stays loaded, since InstallImage keeps a pointer into it.
                IntPtr funcAddress = dlsym(handle, "imgInstallImage");
                if (funcAddress != IntPtr.Zero)
                {
                    // Wraps the native address in a delegate so CacheTextBoxField can call it like
                    // a managed method.
                    InstallImage = (imgInstallImageDelegate)Marshal.GetDelegateForFunctionPointer(funcAddress, typeof(imgInstallImageDelegate));
                    Logger.Trace("imgInstallImage initialized");
                }
                else Logger.Error("Can't find imgInstallImage in libimage.so");
            }
            else Logger.Error("Can't load libimage.so");

            // A failure of this query is logged and does not stop construction.
            try { m_printControl.GetLabelTaken(); } catch (Exception e) { Logger.Error(e); }

            var cacheDir = new DirectoryInfo(CacheDir);
            // An existing cache folder is deleted with its contents and not recreated here;
            // CacheTextBoxField creates it again before writing a file.
            if (cacheDir.Exists)
            {
                cacheDir.Delete(true);
                Logger.Trace("Cache dir cleared");
            }
            else
            {
                cacheDir.Create();
 		        Logger.Trace("Cache dir created");
            }

            Logger.Trace("Engine.ctor end");
            // New engines start in demo mode, in which Cache draws a text item in place of each
            // barcode.
            DemoMode = true;
        }

        public int PrintHeadDPI
        {
            get { return m_printControl.PrintheadResolution; }
        }

        #region IDisposable
        /// <summary>
        /// Disposes each cached drawing, then the print control.
        /// </summary>
        public void Dispose()
        {
            // clear cache
            m_cache.Values.Select(x => x.DrawingObj).ToList().ForEach(x => x.Dispose());
            m_cache.Clear();           
            m_printControl.Dispose();
        }
        #endregion IDisposable

        #region singleton

        // static initializer guarantees thread safety and lazy instantiation
        private static Engine mS_engine = new Engine();
        /// <summary>
        /// Returns the one engine built by the static field initializer.
        /// </summary>
        public static Engine Instance { get { return mS_engine; } }
        #endregion singleton

        #region private members
        /// <summary>
        /// Copies values from a label model into a drawing object: first every property marked with
        /// DrawingPropertyAttribute, then position and alignment, then the barcode and line extras.
        /// For barcodes it recurses into the nested advanced and text settings.
        /// </summary>
        void CopyProperties(object source, object target)
        {
            // Copy only static properties [with DrawingPropertyAttribute]
            var targetProperties = target.GetType().GetProperties().ToList();
            var drawingPropertyAttribute = typeof(DrawingPropertyAttribute);
            // The attribute must be exactly DrawingPropertyAttribute, not a subclass. A target
            // property matches by the attribute's TargetProperty name or by the source property's
            // own name; the first such target wins, and sources with no match are dropped.
            var dpProperties = source.GetType().GetProperties().Select(p => new
            {
                Property = p,
                 DrawingPropertyAttribute = p.GetCustomAttributes(true).FirstOrDefault(attr => attr.GetType() == drawingPropertyAttribute)
                    as DrawingPropertyAttribute
            })
            .Where(p => p.DrawingPropertyAttribute != null)
            .Select(p => new
            {
                SourceProperty = p.Property,
                TargetProperty = targetProperties.FirstOrDefault(tp => tp.Name == p.DrawingPropertyAttribute.TargetProperty || tp.Name == p.Property.Name)
            })
            .Where(x => x.TargetProperty != null)
            .ToList();
            // Values are set as they come, with no conversion, so source and target property types
            // must be compatible.
            foreach (var di in dpProperties)
            {
                var value = di.SourceProperty.GetValue(source, null);
                di.TargetProperty.SetValue(target, value, null);
            }
            // base properties
            if (target is Intermec.Printer.Drawing.Base && source is LabelItem)
            {
                ((Intermec.Printer.Drawing.Base)target).Point = new Intermec.Printer.Point((source as LabelItem).X, (source as LabelItem).Y);
                ((Intermec.Printer.Drawing.Base)target).Alignment = (source as LabelItem).Alignment;
            }
            // barcode
            var barcode = source as BarcodeLabelItem;
            // BarAdvanced and BarText objects are created fresh and filled by recursive calls;
            // these sources are not LabelItems, so the position step is skipped for them.
            if (barcode != null)
            {
                var dr = target as Intermec.Printer.Drawing.Barcode;
                dr.Advanced = new Intermec.Printer.Drawing.Barcode.BarAdvanced();
                CopyProperties(barcode.BarcodeAdvanced, dr.Advanced);
                dr.Text = new Intermec.Printer.Drawing.Barcode.BarText();
                CopyProperties(barcode.Text, dr.Text);
            }
            var line = source as LineLabelItem;
            // A line's end point comes from X1 and Y1 of the label item.
            if (line != null)
            {
                (target as Intermec.Printer.Drawing.Line).EndPoint = new Intermec.Printer.Point(line.X1, line.Y1);
            }
        }
        /// <summary>
        /// Builds the drawing object for a label item, or returns null when its class has no
        /// DrawingTypeAttribute, in which case Cache leaves the item out.
        /// </summary>
        Base DrawingForLabelItem(LabelItem labelItem)
        {
            // get type from attribute
            var drawingTypeAttr = typeof(DrawingTypeAttribute);
            // Inheritance is off, so the attribute must sit on the item's own class, not on a base
            // class.
            var drawingTypeAttribute = labelItem.GetType().GetCustomAttributes(false).FirstOrDefault(attr => attr.GetType() == drawingTypeAttr);
            if (drawingTypeAttribute == null) return null;
            string typeName = ((DrawingTypeAttribute)drawingTypeAttribute).Name;
            // create instance
            var drawingBaseType = typeof(Base);
            // The attribute's name is matched against simple type names in the drawing library's
            // assembly, limited to subclasses of Base. The match is created with its parameterless
            // constructor.
            Base drawingItem = Activator.CreateInstance(
                drawingBaseType.Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName && t.IsSubclassOf(drawingBaseType))
                ) as Base;
            if (drawingItem != null)
            {
                // Copy drawing property values from LabelItem
                CopyProperties(labelItem, drawingItem);
            }
            return drawingItem;
        }
        /// <summary>
        /// Renders a text box alone into a PNG in the cache folder, registers the file through the
        /// native InstallImage, and returns an Image drawing placed where the text box was.
        /// </summary>
        Image CacheTextBoxField(TextBox textBox)
        {
            Image image;
            using(var config = new Intermec.Printer.Configuration())
            {
                // The media length setting is read before the drawing is built and written back
                // after it is disposed, so the setting ends as it began.
                string printArea = config.GetParameter(@"Printing,Media,Print Area,Media Length");
                using(var dr = new Intermec.Printer.Drawing(textBox.BoxWidth, textBox.BoxHeight))
                {
                    var pnt = textBox.Point;
                    // The text box is moved to the origin so it fills the BoxWidth by BoxHeight
                    // drawing, then moved back after export.
                    textBox.Point = new Intermec.Printer.Point(0, 0);
                    dr.DrawingObjects.Add(textBox);
                    var cacheDir = new System.IO.DirectoryInfo(CacheDir);
                    if (!cacheDir.Exists) cacheDir.Create();
                    // Names run 1.png, 2.png and so on from m_cacheIdx, so each call writes a new
                    // file.
                    var name = System.IO.Path.Combine(cacheDir.FullName, (++m_cacheIdx).ToString() + ".png");
                    dr.Export(name);
                    int res = InstallImage(name);
                    Logger.Trace(string.Format("Cache item \"{0}\" created. Install res {1}", name, res));
                    textBox.Point = pnt;
                    image = new Intermec.Printer.Drawing.Image(textBox.Point.X, textBox.Point.Y, name);
                }
                config.SetParameter(@"Printing,Media,Print Area,Media Length", printArea);
            }
            return image;
        }
        /// <summary>
        /// Makes sure the template has a cached drawing, writes the current values of its dynamic
        /// items into their drawing objects, then prints the drawing and records it for RepeatLast.
        /// </summary>
        void PrintInternal(LabelTemplate labelTemplate, int repeats)
        {
            // check first (cache)
            if (!m_cache.ContainsKey(labelTemplate)) Cache(labelTemplate);
            var cacheItem = m_cache[labelTemplate];
            // replace dynamic fields from cached labels
            foreach (var dfield in labelTemplate.Items.OfType<DynamicLabelItem>())
            {
                // Dynamic items with no cache entry, such as barcodes replaced by demo text, keep
                // no drawing to update and are skipped.
                if (cacheItem.Items.ContainsKey(dfield))
                {
                    Tuple<Base, Image> tuple = cacheItem.Items[dfield];
                    var tbd = tuple.Item1;
                    string value = dfield.Value;
                    if (tbd is Text) ((Text)tbd).Data = value;
                    else if (tbd is TextBox)
                    {
                        var txtbx = (TextBox)tbd;
                        // The text box is always taken out first; one of the branches below puts
                        // back either the text box or its image.
                        cacheItem.DrawingObj.RemoveObject(tbd);
                        // Only text longer than 100 characters that equals the box's current data
                        // uses the image. For example, an unchanged 150-character value is
                        // exported once; later prints find Item2 set and add nothing, so the image
                        // stays in place of the text box.
                        if (txtbx.Data.Equals(value) && value?.Length > 100)
                        {
                            if (tuple.Item2 == null)
                            {
                                tuple.Item2 = CacheTextBoxField(txtbx);
                                cacheItem.DrawingObj.AddObject(tuple.Item2);
                            }
                        }
                        else
                        {
                            // Any other value drops the image, deletes its file and disposes it,
                            // then returns the text box with the new data.
                            if (tuple.Item2 != null)
                            {
                                cacheItem.DrawingObj.RemoveObject(tuple.Item2);
                                try
                                { File.Delete(tuple.Item2.FileName); }
                                catch (Exception e) { Logger.Warning(string.Format("Can't delete file {0}. {1}", tuple.Item2.FileName, Logger.FormatException(e))); }
                                tuple.Item2.Dispose();
                                tuple.Item2 = null;
                            }
                            txtbx.Data = value;
                            cacheItem.DrawingObj.AddObject(tbd);
                        }
                    }
                    else if (tbd is Barcode)
                    {
                        ((Barcode)tbd).Data = value;
                    }
                }
            }
            // Recorded before printing, so RepeatLast can reprint it even if this print throws.
            m_lastPrinted = cacheItem.DrawingObj;
            // Repeats below 1 are raised to 1; for example, -3 prints one label.
            var status = m_printControl.PrintFeed(cacheItem.DrawingObj, (repeats < 1 ? 1 : repeats));
            // Only OKAY and PARTIAL_GO count as success; any other state throws PrintException
            // after being written to the console.
            switch(status)
            {
                case Intermec.Printer.State.OKAY:
                case Intermec.Printer.State.PARTIAL_GO: break;
                default:
                    Console.WriteLine(string.Format("State {0}", status));
                    throw new PrintException(status);
            }
        }
        #endregion private members

        #region IPrintEngine
        /// <summary>
        /// Print label
        /// </summary>
        /// <param name="labelTemplate">Label template</param>
        public void Print(LabelTemplate labelTemplate, int repeats)
        {
            Logger.Trace(string.Format("Engine.Print = {0}", repeats));
            int t0 = Environment.TickCount;
            // Zero repeats return before anything is cached or printed; negative values still
            // print once.
            if (repeats == 0) return;
            // запустить на печать (кешированный drawing)
            PrintInternal(labelTemplate, repeats);
            int t1 = Environment.TickCount;
            // TickCount is in milliseconds, so a difference of 1500 is logged as 1.5 seconds.
            Logger.Trace(string.Format("Printed in {0} sec", (t1 - t0) * 0.001));
        }
        /// <summary>
        /// Clear rendered label cache
        /// </summary>
        public void ClearCache()
        {
            // Each cached drawing is emptied and disposed before the dictionary is cleared, so the
            // next Print of any template rebuilds its drawing.
            m_cache.Values.ToList().ForEach(x => 
            {
                x.DrawingObj.Clear();
                x.DrawingObj.Dispose();
            });
            m_cache.Clear();
            // Cleared with the cache so RepeatLast never prints a disposed drawing.
            m_lastPrinted = null;
        }
        public void ClearDrawing()
        {
            m_lastPrinted = null;
        }
        public void RepeatLast()
        {
            // Does nothing until a label has been printed, or after ClearCache or ClearDrawing.
            if (m_lastPrinted == null) return;
            // Reprints one copy of the drawing, including the dynamic values last written into it.
            var status = m_printControl.PrintFeed(m_lastPrinted, 1);
            switch (status)
            {
                case Intermec.Printer.State.OKAY:
                case Intermec.Printer.State.PARTIAL_GO: break;
                default:
                    Console.WriteLine(string.Format("State {0}", status));
                    throw new PrintException(status);
            }
        }
        #endregion IPrintEngine

        /// <summary>
        /// Cache label
        /// </summary>
        /// <param name="labelTemplate">Label template</param>
        void Cache(LabelTemplate labelTemplate)
        {
            // Builds and stores the drawing for a template. waitDrawing exists only to measure
            // barcodes and is disposed at the end; printDrawing is kept in the cache.
            using (var waitDrawing = new Drawing())
            {
                waitDrawing.PartialRendering = true;
                var printDrawing = new Drawing();
                printDrawing.PartialRendering = true;
                var cachedDrawing = new CacheItem();
                cachedDrawing.DrawingObj = printDrawing;
                // fill cache drawing
                foreach (var labelItem in labelTemplate.Items)
                {
                    // CopyProperties runs again on the object DrawingForLabelItem already filled,
                    // and then the position adjustments below are applied once to that result.
                    var drawingItem = DrawingForLabelItem(labelItem);
                    if (drawingItem != null)
                    {
                        // copy labelItem values to drawingItem
                        CopyProperties(labelItem, drawingItem);

                        // Y is flipped against the drawing height, and the box height shifts the
                        // point by direction. For example, with a height of 600, Y 100 and box
                        // height 50, direction 0 gives Y 450, and direction 90 moves X left by 50
                        // and gives Y 500.
                        if (drawingItem is TextBox)
                        {
                            switch (labelItem.Direction)
                            {
                                case 90: // по часовой стрелке
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X - ((TextBox)drawingItem).BoxHeight, printDrawing.Height - drawingItem.Point.Y); break;
                                case 180:
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X, printDrawing.Height - drawingItem.Point.Y + ((TextBox)drawingItem).BoxHeight); break;
                                case 270:
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X + ((TextBox)drawingItem).BoxHeight, printDrawing.Height - drawingItem.Point.Y); break;
                                case 0:
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X, printDrawing.Height - drawingItem.Point.Y - ((TextBox)drawingItem).BoxHeight); break;
                                default: break;
                            }
                        } 
                        else if (drawingItem is Rectangle)
                        {
                            switch (labelItem.Direction)
                            {
                                case 90: // по часовой стрелке
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X - ((Rectangle)drawingItem).Height, printDrawing.Height - drawingItem.Point.Y); break;
                                case 180:
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X, printDrawing.Height - drawingItem.Point.Y + ((Rectangle)drawingItem).Height); break;
                                case 270: 
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X + ((Rectangle)drawingItem).Height, printDrawing.Height - drawingItem.Point.Y); break;
                                case 0:
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X, printDrawing.Height - drawingItem.Point.Y - ((Rectangle)drawingItem).Height); break;
                                default: break;
                            }

                        } 
                        else if (drawingItem is Ellipse)
                        {
                            switch (labelItem.Direction)
                            {
                                case 90: // по часовой стрелке
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X - ((Ellipse)drawingItem).Height, printDrawing.Height - drawingItem.Point.Y); break;
                                case 180:
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X, printDrawing.Height - drawingItem.Point.Y + ((Ellipse)drawingItem).Height); break;
                                case 270:
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X + ((Ellipse)drawingItem).Height, printDrawing.Height - drawingItem.Point.Y); break;
                                case 0:
                                    drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X, printDrawing.Height - drawingItem.Point.Y - ((Ellipse)drawingItem).Height); break;
                                default: break;
                            }
                        }
                        else if(drawingItem is Image)
                        {
                            // Images get a left-top anchor and only the flipped Y, with no size
                            // offset.
                            drawingItem.Alignment = Alignment.Left | Alignment.Top;
                            drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X, printDrawing.Height - drawingItem.Point.Y);                                
                        }
                        else
                        {
                            // In demo mode a Univers text item is drawn at the barcode's unflipped
                            // point, and the barcode is neither stored nor added.
                            if (DemoMode && drawingItem is Barcode)
                            {
                                var demo = new Text(drawingItem.Point.X, drawingItem.Point.Y, "Univers", "Демо");
                                demo.PartialRendering = true;
                                printDrawing.AddObject(demo);
                                continue;
                            }

                            if(drawingItem is Barcode)
                            {
                                var bc = (Barcode)drawingItem;
                                // For INT2OF5, the barcode is rendered once with sample data and
                                // no text to measure it, and a rectangle is drawn around it. The
                                // rectangle starts 10 percent of the rendered width to the left
                                // and is 120 percent as wide; for a rendered width of 200 it
                                // starts 20 left and is 240 wide.
                                if(bc.Type == "INT2OF5")
                                {
                                    bool txtEnabled = bc.Text.Enabled;
                                    // This sample data stays until PrintInternal writes the item's
                                    // dynamic value.
                                    bc.Data = "12345678901234";
                                    bc.Text.Enabled = false;
                                    waitDrawing.AddObject(bc);
                                    waitDrawing.Render();
                                    waitDrawing.RemoveObject(bc);
                                    int rh = drawingItem.GetRenderedHeight();
                                    int rw = (int)(drawingItem.GetRenderedWidth() * 1.2);
                                    var rect = new Rectangle(drawingItem.Point.X - (int)(drawingItem.GetRenderedWidth() * 0.1), 
                                         printDrawing.Height - drawingItem.Point.Y - rh, 
                                        rw,
                                        rh,
                                        bc.WidthEnlargement * 2); // HACK
                                    rect.PartialRendering = true;
                                    printDrawing.AddObject(rect);
                                    bc.Text.Enabled = txtEnabled;
                                    // Moves the barcode text further out by the width enlargement,
                                    // keeping it clear of the rectangle.
                                    bc.Text.Distance += bc.WidthEnlargement;
                                }

                                // Barcodes use the flipped Y with a left-top anchor.
                                drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X, printDrawing.Height - drawingItem.Point.Y);
                                drawingItem.Alignment = Alignment.Left | Alignment.Top;
                            }
                            else if(drawingItem is Line)
                            {
                                var line = (Intermec.Printer.Drawing.Line)drawingItem;
                                drawingItem.Point = new Intermec.Printer.Point(drawingItem.Point.X, printDrawing.Height - drawingItem.Point.Y);
                                // Both line ends are flipped against the drawing height.
                                line.EndPoint = new Intermec.Printer.Point(line.EndPoint.X, printDrawing.Height - line.EndPoint.Y);
                            }
                        }
                        drawingItem.PartialRendering = true;

                        // Dictionary.Add throws if the same label item object appears twice in the
                        // template.
                        cachedDrawing.Items.Add(labelItem, new Tuple<Base, Image>(drawingItem, null));
                        printDrawing.AddObject(drawingItem);
                    }
                }
                // The cache is keyed by template reference; a changed template keeps its old
                // drawing until ClearCache is called.
                m_cache.Add(labelTemplate, cachedDrawing);
            }
        }

        /// <summary>
        /// Feeds one form; unlike printing, only OKAY counts as success.
        /// </summary>
        public void FormFeed()
        {
            var status = m_printControl.FormFeed();
            if (status != Intermec.Printer.State.OKAY)
            {
                Console.WriteLine(string.Format("State {0}", status));
                throw new PrintException(status);
            }
        }

        // cache
        class Tuple<T, T1>
        {
            public T Item1 { get; set; }
            public T1 Item2 { get; set; }

            /// <summary>
            /// Inside Engine this name hides System.Tuple; its settable Item2 lets PrintInternal
            /// replace a cached image in place.
            /// </summary>
            public Tuple(T t, T1 t1) { Item1 = t; Item2 = t1; }
        }

        /// <summary>
        /// Cache entry for one template: the assembled drawing, plus the drawing object and
        /// optional pre-rendered image for each label item.
        /// </summary>
        class CacheItem
        {
            public readonly Dictionary<LabelItem, Tuple<Base, Image>> Items = new Dictionary<LabelItem, Tuple<Base, Image>>();
            public Intermec.Printer.Drawing DrawingObj;
        }
    }
}
