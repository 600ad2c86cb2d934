/*
 * Holds one laid-out control together with its 1-based grid row, starting column and column span,
 * as recorded by Form's layout builder.
 */
using System;
using JalteTo.Intermec.Gui.Controls;

namespace JalteTo.Intermec.Gui.Forms
{
    internal class FormItem
    {
        public FormItem(Control control, int row, int column, int columnSpan)
        {
            Control = control;
            Row = row;
            Column = column;
            ColumnSpan = columnSpan;
        }

        public int Row { get; private set; }
        public int Column { get; private set; }
        public int ColumnSpan { get; private set; }

        public Control Control { get; private set; }

        /// <summary>
        /// Returns null when there is no control, and throws InvalidCastException when the control
        /// is not a T, so a type mismatch fails instead of looking like an absent control.
        /// </summary>
        public T GetControl<T>() where T : Control
        {
            if (Control == null)
            {
                return default(T);
            }
            var result = Control as T;
            if (result == null)
            {
                throw new InvalidCastException($"Can't cast {Control?.GetType().ToString() ?? "null"} to {typeof(T)}");
            }
            return result;
        }
    }
}
