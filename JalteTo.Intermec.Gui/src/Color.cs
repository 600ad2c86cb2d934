namespace JalteTo.Intermec.Gui {
	/// <summary>
	/// Цвет
	/// </summary>
    public struct Color {
		/// <summary>
		/// Красный компонент цвета. Значение: [0,255]
		/// </summary>
        public int R { get; set; }
		/// <summary>
		/// Зелёный компонент цвета. Значение: [0,255]
		/// </summary>
        public int G { get; set; }
		/// <summary>
		/// Синий компонент цвета. Значение: [0,255]
		/// </summary>
        public int B { get; set; }
		/// <summary>
		/// Альфа канал цвета. Значение: [0,255]
		/// </summary>
        public int A { get; set; }

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="r">Красный компонент цвета</param>
		/// <param name="g">Зелёный компонент цвета</param>
		/// <param name="b">Синий компонент цвета</param>
		/// <param name="a">Альфа канал цвета</param>
        public Color( int r, int g, int b, int a ) {
            R = r;
            G = g;
            B = b;
            A = a;
        }

		/// <summary>
		/// Чёрный цвет
		/// </summary>
        public static Color Black = new Color( 0, 0, 0, 255 );
		/// <summary>
		/// Красный цвет
		/// </summary>
        public static Color Red = new Color( 255, 0, 0, 255 );
		/// <summary>
		/// Зелёный цвет
		/// </summary>
        public static Color Green = new Color( 0, 255, 0, 255 );
		/// <summary>
		/// Белый цвет
		/// </summary>
        public static Color White = new Color( 255, 255, 255, 255 );
    }
}
