/*
 * Lists the given counters, each shown as its name and current value, and offers to reset one when
 * it is tapped. Show wraps every counter in a private list item and opens the form with nothing
 * preselected.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Forms;


namespace SimplePackingPrinter
{
    public class CountersEditorForm:ListViewForm
    {
        public static void Show(Form owner, string collectionName, IEnumerable<Counter> counters)
        {
            var list = counters.Select(x => new CounterListViewItem { Counter = x }).ToList();
            Show(owner, new CountersEditorForm(collectionName, list.Cast<object>().ToList(), -1));
        }


        private CountersEditorForm(string caption, List<object> objects, int selectedObjectIdx) : base(caption, objects, selectedObjectIdx)
        {
        }

        protected override bool OnListViewItemClick(object obj)
        {
			CounterListViewItem counterListViewItem = (CounterListViewItem)obj;
			// The counter is reset only on a Yes answer; the click is reported as handled either
			// way.
			if (Dialog.ShowDialog(this, "Сбросить счетчик?", DialogButtons.YesNo) == DialogResult.Yes)
			{
				counterListViewItem.Counter.Reset();
			}
			return true;
        }


        private class CounterListViewItem
        {
            public Counter Counter { get; set; }

            public override string ToString()
            {
                return $"{Counter.Name}: {Counter.Value}";
            }
        }
    }
}
