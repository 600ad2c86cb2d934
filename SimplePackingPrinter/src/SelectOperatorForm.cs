using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Common;
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Forms;
using JalteTo.Intermec.Gui.Events;

namespace SimplePackingPrinter
{
    /// <summary>
    /// Диалоговая форма выбора оператора для системы "Производство"
    /// </summary>
    public class SelectOperatorForm:ListViewForm
    {
        /// <summary>
        /// Переопределяем обработчик события OnEvent,чтобы сработал выбор кода оператора со сканера
        /// </summary>
        /// <param name="evt">Событие от сканера</param>
        protected override bool OnEvent(IEvent evt)
        {
            // Scanned codes are matched against the Identifier column. Equals needs the scanned
            // data and the cell value to be of the same type.
            if (evt is ScannerEvent scannerEvent)
            {
                //ищем код оператора в списке
                var operatorListViewItem = Items.Cast<OperatorListViewItem>().FirstOrDefault(x => x.DataRow["Identifier"].Equals(scannerEvent.Data));
                //если код оператора найден, возвращаем результат формы
                if (operatorListViewItem != null)
                {
                    SelectedObject=operatorListViewItem;
                    Close();
                }
                // Scans are consumed even when no operator matches, so they never reach the base
                // list handling.
                return true;
            }
            return base.OnEvent(evt);
        }

        private SelectOperatorForm(List<object> objects, int selectedObjectIdx) : base("СМЕНА ОПЕРАТОРА", objects, selectedObjectIdx)
        {
            MustSelect = true;
        }

        /// <summary>
        /// Отображает форму. Выбранный работник записывается в SelectedOperator проекта
        /// </summary>
        /// <param name="canvasProvider">Владелец окна</param>
        /// <param name="project">Проект</param>
        public static void Show(ICanvasProvider canvasProvider, Project project)
        {
            // Every row of the Operators table is listed, in table order.
            var list = project.DataSet.Tables["Operators"].AsEnumerable().Select(x => new OperatorListViewItem(x)).ToList();
            var idx = -1;
            // Preselects the current operator by Id. With no operator, or no row with that Id, idx
            // stays -1.
            if (project.SelectedOperator != null)
                idx = list.IndexOf(list.FirstOrDefault(x => x.DataRow["Id"].Equals(project.SelectedOperator["Id"])));

            var result = (OperatorListViewItem)Show(canvasProvider, new SelectOperatorForm(list.Cast<object>().ToList(), idx));
            // Stores the row object from the table, which is the reference BoxMenuForm compares.
            project.SelectedOperator = result.DataRow;
        }

        

        private class OperatorListViewItem
        {

            public DataRow DataRow { get; private set; }

            public OperatorListViewItem(DataRow dataRow)
            {
                DataRow = dataRow;
            }

            public override string ToString()
            {
                // The cast throws InvalidCastException if Name is DBNull.
                return (string)DataRow["Name"];
            }

        }
    }


}
