/*
 * Lists request variables with their values and lets the user edit one by tapping it, through a
 * numeric input prefilled with the current value. Show wraps each Variable in a private item and
 * opens the list with nothing preselected.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Forms;


namespace SimplePackingPrinter
{
    /// <summary>
    /// Форма редактирования переменных запроса
    /// </summary>
    public class VariableCollectionEditorForm:ListViewForm
    {
        public static void Show(Form owner, string collectionName, IEnumerable<Variable> variables)
        {
            var list = variables.Select(x => new VariableListViewItem { Variable = x }).ToList();
            Show(owner, new VariableCollectionEditorForm($"ПЕРЕМЕННЫЕ {collectionName}", list.Cast<object>().ToList(), -1));
        }

        private VariableCollectionEditorForm(string caption, List<object> objects, int selectedObjectIdx) : base(caption, objects, selectedObjectIdx)
        {
        }

        protected override bool OnListViewItemClick(object o)
        {
			VariableListViewItem variableListViewItem = (VariableListViewItem)o;
			// The cast requires Value to hold a boxed decimal; any other type throws
			// InvalidCastException.
			decimal value = (decimal)variableListViewItem.Variable.Value;
            decimal val = NumericInputForm.GetDecimal(this, $"ПЕРЕННАЯ: {variableListViewItem.Variable.Name}", value);
            // The entered decimal is written back even when it is unchanged.
            variableListViewItem.Variable.Value = val;
            return true;
        }



        private class VariableListViewItem
        {
            public Variable Variable { get; set; }

            public override string ToString()
            {
                return $"{Variable.Name}: {Variable.Value}";
            }
        }




    }

    public class VariableAndCountersForm
    {
        public VariableAndCountersForm()
        {
        }
    }
}
