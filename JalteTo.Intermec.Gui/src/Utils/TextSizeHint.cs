/*
 * Measures text without a canvas by loading fonts through Evas imaging. One loaded font is cached
 * per name and size pair, and nothing in this class ever removes it. GetHint takes the raw
 * measurement and subtracts a per-font width offset and the font size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JalteTo.Logs;

namespace JalteTo.Intermec.Gui.Utils
{
    public static class TextSizeHint
    {
        /// <summary>
        /// Cache key compared by font name and size; Equals casts its argument, so it only works
        /// against other FontCacheInfo keys.
        /// </summary>
        private class FontCacheInfo
        {
            public string FontName { private get; set; }
            public int FontSize { private get; set; }

            public override bool Equals(object obj)
            {
                return Equals((FontCacheInfo) obj);
            }

            private bool Equals(FontCacheInfo other)
            {
                return string.Equals(FontName, other.FontName) && FontSize == other.FontSize;
            }

            public override int GetHashCode()
            {
                return ((FontName != null ? FontName.GetHashCode() : 0)*397) ^ FontSize;
            }
        }

        private class FontHandle
        {
            public int Offset { get; set; }
            public IntPtr Handle { get; set; }
        }

        private static readonly Dictionary<FontCacheInfo, FontHandle> mS_loadedFonts = new Dictionary<FontCacheInfo, FontHandle>();

        private static IntPtr LoadFont(string fontName, int size)
        {
            return NativeMethods.evas_imaging_font_load(fontName, null, size);
        }

        public static void GetHint(string font,int fontSize, string text, out int width, out int height)
        {
            FontHandle fontHandle;
            var cacheKey = new FontCacheInfo {FontName = font, FontSize = fontSize};
            if (!mS_loadedFonts.TryGetValue(cacheKey, out fontHandle))
            {
                var handle = LoadFont(font, fontSize);
                if (handle == IntPtr.Zero)
                    throw new FileLoadException("Can't load font " + font);
                int wW, wH, wW1, wH1;
                NativeMethods.evas_imaging_font_string_size_query(handle, "W", out wW, out wH);
                NativeMethods.evas_imaging_font_string_size_query(handle, "WW", out wW1, out wH1);
                // Offset is how much wider "W" measures alone than half of "WW": widths 20 and 36
                // give 2*20-36 = 4, the extra width each measured string carries once.
                fontHandle = new FontHandle {Handle = handle, Offset = wW * 2 - wW1};
                mS_loadedFonts[cacheKey] = fontHandle;

                Logger.Error($"w {wW}");
            }


            NativeMethods.evas_imaging_font_string_size_query(fontHandle.Handle, text, out width, out height);
            // A raw width of 100 with offset 4 gives 96; the font size is subtracted from the
            // height, so 30 at size 19 gives 11.
            width = width - fontHandle.Offset;
            height = height - fontSize;
        }
    }
}
