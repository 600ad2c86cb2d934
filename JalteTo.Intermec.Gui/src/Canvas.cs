using System;
using JalteTo.Intermec.Gui.Surface;
using JalteTo.Intermec.Gui.Primitives;

namespace JalteTo.Intermec.Gui {
	/// <summary>
	/// Поверхность рисования
	/// </summary>
    public class Canvas : IDisposable {
        /// <summary>
        /// Ширина
        /// </summary>
        public int Width { get; private set; }
        /// <summary>
        /// Высота
        /// </summary>
        public int Height { get; private set; }
        /// <summary>
        /// Помечена ли поверхность на перерисовку
        /// </summary>
        public bool Invalidated { get; private set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="surface">Элемент поверхности Evas <see cref="IEvasSurface"/></param>
        /// <param name="width">Ширина</param>
        /// <param name="height">Высота</param>
        public Canvas(IEvasSurface surface, int width, int height) {
            // A Canvas can only be built on the main thread recorded by Application.Init.
            Application.EnsureMainThread();

            m_evasSurface = surface;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Обновляет экран. Использовать в случае, когда поверхность рисования не была помечена <see cref="Invalidated"/>
        /// </summary>
        public void Update() {
            m_evasSurface.Update();
            Invalidated = false;
        }

        /// <summary>
        /// Создает прямоугольник
        /// </summary>
        /// <returns>Созданный прямоугольник <see cref="Rectangle" /></returns>
        public Rectangle CreateRectangle() {
            // The native object belongs to this canvas's Evas surface and needs that surface to be
            // alive.
            var handle = NativeMethods.evas_object_rectangle_add(m_evasSurface.EvasHandle);
            return new Rectangle(this, handle);
        }

        /// <summary>
        /// Создает текст 
        /// </summary>
        /// <returns>Созданный <see cref="TextBlock" /></returns>
        public TextBlock CreateTextBlock() {
            // Every overload creates a new native text object; none is shared between blocks.
            return new TextBlock(this,NativeMethods.evas_object_text_add(m_evasSurface.EvasHandle),string.Empty); }

       /// <summary>
       /// Создает текст 
       /// </summary>
       /// <param name="text">текст</param>
       /// <returns>Созданный <see cref="TextBlock" /></returns>
        public TextBlock CreateTextBlock( string text ) {
            return new TextBlock( this, NativeMethods.evas_object_text_add(m_evasSurface.EvasHandle), text );
        }

        /// <summary>
        /// Создает текст 
        /// </summary>
        /// <param name="text">текст</param>
        /// <param name="fontName">Имя шрифта</param>
        /// <returns>Созданный <see cref="TextBlock" /></returns>
        public TextBlock CreateTextBlock( string text, string fontName ) {
            return new TextBlock( this, NativeMethods.evas_object_text_add(m_evasSurface.EvasHandle), text, fontName );
        }

        /// <summary>
        /// Создает текст 
        /// </summary>
        /// <param name="text">текст</param>
        /// <param name="size">Размер шрифта</param>
        /// <returns>Созданный <see cref="TextBlock" /></returns>
       public TextBlock CreateTextBlock( string text, int size ) {
           return new TextBlock( this, NativeMethods.evas_object_text_add(m_evasSurface.EvasHandle), text, size );
       }

       /// <summary>
       /// Создает текст 
       /// </summary>
       /// <param name="text">текст</param>
       /// <param name="fontName">Имя шрифта</param>
       /// <param name="size">Размер шрифта</param>
       /// <returns>Созданный <see cref="TextBlock" /></returns>
        public TextBlock CreateTextBlock( string text, string fontName, int size ) {
            return new TextBlock( this, NativeMethods.evas_object_text_add(m_evasSurface.EvasHandle), text, fontName, size );
        }

		/// <summary>
		/// Освобождает ресурсы, которые используются поверхностью
		/// </summary>
		public void Dispose() { m_evasSurface.Dispose(); }

        /// <summary>
        /// Помечает метку "Invalidated"
        /// </summary>
        public void Invalidate() { Invalidated = true; }

        /// <summary>
        /// Перерисовка экрана, если поверхность была помечена на перерисовку
        /// </summary>
        public void Render() {
            // Calling Render repeatedly redraws only once per Invalidate, e.g. three Invalidate
            // calls then two Render calls give one update.
            if ( Invalidated ) {
                m_evasSurface.Update();
                Invalidated = false;
            }
        }

        private readonly IEvasSurface m_evasSurface;
	}
}
