/*
 * Defines the two concrete primitives built on Primitive. Rectangle adds nothing and can only be
 * created inside this assembly. TextBlock puts a single-line string and a font on its native text
 * object and keeps a cached measured size. Any change to the text, font name or font size marks
 * that size stale, and the next GetSizeHint call recomputes it through TextSizeHint.
 */
using System;
using System.Runtime.InteropServices;
using JalteTo.Logs;

namespace JalteTo.Intermec.Gui.Primitives
{
    public class Rectangle : Primitive
    {
        internal Rectangle(Canvas canvas, IntPtr handle) : base(canvas, handle) { }
    }

    /// <summary>
    /// A single-line text object. Its measured size is cached until the text or font changes.
    /// </summary>
    public class TextBlock : Primitive
    {
        public const string DefaultFontName = "Andale Mono Bold";

        public const int DefaultSize = 19;
        private string m_text;
        private string m_fontName;
        private int m_fontSize;
        private int m_hintWidth;
        private int m_hintHeight;
        private bool m_sizeHintInvalid;

        /// <summary>
        /// Every shorter constructor fills in DefaultFontName and/or DefaultSize and ends in the
        /// five-argument one.
        /// </summary>
        public TextBlock(Canvas canvas, IntPtr handle) : this(canvas, handle, string.Empty, DefaultFontName, DefaultSize) { }

        public TextBlock(Canvas canvas, IntPtr handle, string text, string fontName) : this(canvas, handle, text, fontName, DefaultSize) { }

        public TextBlock(Canvas canvas, IntPtr handle, string text) : this(canvas, handle, text, DefaultFontName, DefaultSize) { }

        public TextBlock(Canvas canvas, IntPtr handle, string text, int size) : this(canvas, handle, text, DefaultFontName, size) { }

        /// <summary>
        /// The size passed here is not range-checked; only the FontSize setter calls CheckSize.
        /// </summary>
        public TextBlock(Canvas canvas, IntPtr handle, string text, string fontName, int fontSize) : base(canvas, handle)
        {
            m_text = text;
            m_fontName = fontName;
            m_fontSize = fontSize;
            // SetText runs here, so the size hint starts stale and the first GetSizeHint call
            // measures.
            SetText();
            NativeMethods.evas_object_text_font_set(Handle, m_fontName, m_fontSize);
        }

        private void SetText()
        {
            // Null or empty text is sent as a single space. The UTF-8 bytes are copied into a
            // zeroed block one byte longer, so the native call receives a zero-terminated string,
            // and the block is freed right after the call.
            var txt_arr = System.Text.Encoding.UTF8.GetBytes(string.IsNullOrEmpty(m_text) ? " " : m_text);
            var txt_ptr = Marshal.AllocHGlobal(txt_arr.Length+1);
            Marshal.Copy(new byte[txt_arr.Length + 1], 0, txt_ptr, txt_arr.Length + 1);
            Marshal.Copy(txt_arr, 0, txt_ptr, txt_arr.Length);
            NativeMethods.evas_object_text_text_set(Handle, txt_ptr);
            Marshal.FreeHGlobal(txt_ptr);
            // A text change invalidates the size hint, as a font name or size change does.
            m_sizeHintInvalid = true;
        }

        private void CheckSize(int size)
        {
            // Allows 0 through 100 inclusive; -1 or 101 throws.
            if (0 > size || size > 100)
                throw new ArgumentOutOfRangeException("size", string.Format("Size must be [0-100], but {0} given", size));
        }

        public string Text
        {
            get { return m_text; }
            set
            {
                if (value == m_text)
                    return;
                m_text = value;
                SetText();
            }
        }

        public int FontSize
        {
            get { return m_fontSize; }
            set
            {
                if (value == m_fontSize)
                    return;
                CheckSize(value);
                m_fontSize = value;
                // The font is always set from both stored values, so changing the size keeps the
                // current name, and the FontName setter likewise keeps the current size.
                NativeMethods.evas_object_text_font_set(Handle, m_fontName, m_fontSize);
                m_sizeHintInvalid = true;
            }
        }

        public string FontName
        {
            get { return m_fontName; }
            set
            {
                if (value == m_fontName)
                    return;
                m_fontName = value;
                NativeMethods.evas_object_text_font_set(Handle, m_fontName, m_fontSize);
                m_sizeHintInvalid = true;
            }
        }

        public void GetSizeHint(out int width, out int height)
        {
            if (m_sizeHintInvalid)
            {
                // Measurement uses m_text as stored, while the native object shows a space for
                // null or empty text.
                Utils.TextSizeHint.GetHint(FontName, FontSize, m_text, out m_hintWidth, out m_hintHeight);
                m_sizeHintInvalid = false;
            }
            width = m_hintWidth;
            height = m_hintHeight;
        }
    }
}
