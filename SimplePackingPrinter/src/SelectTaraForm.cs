/*
 * Shows a list of tara rows headed by a default entry and returns the chosen row, or null for the
 * default. Scanning an identifier selects the matching row in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Forms;

namespace SimplePackingPrinter
{
	public class SelectTaraForm : ListViewForm
	{
		private class TaraListViewItem
		{
			public System.Data.DataRow DataRow { get; private set; }

			public TaraListViewItem(System.Data.DataRow dataRow)
			{
				DataRow = dataRow;
			}

			public override string ToString()
			{
				return (string)DataRow["Name"];
			}
		}

		protected override bool OnEvent(JalteTo.Intermec.Gui.Events.IEvent evt)
		{
			ScannerEvent scannerEvent = evt as ScannerEvent;
			if (scannerEvent != null)
			{
				// OfType skips the default entry, which is a string with no DataRow; a Cast here
				// would throw on it.
				TaraListViewItem taraListViewItem = Items.OfType<TaraListViewItem>().FirstOrDefault(x => x.DataRow["Identifier"].Equals(scannerEvent.Data));
				if (taraListViewItem != null)
				{
					SelectedObject = taraListViewItem;
				}
				// Every scan is consumed, matched or not, so the base form never handles it.
				return true;
			}
			return base.OnEvent(evt);
		}

		public SelectTaraForm(string caption, List<object> objects, int selectedObjectIdx) : base(caption, objects, selectedObjectIdx)
		{
		}

		public static System.Data.DataRow GetUserSelectedTara(ICanvasProvider owner, string caption, List<System.Data.DataRow> collection, System.Data.DataRow selected)
		{
			List<TaraListViewItem> taraItems = collection.Select(x => new TaraListViewItem(x)).ToList();
			int selectedObjectIdx = -1;
			if (selected != null)
			{
				// Matches by reference, so only the same DataRow instance is preselected.
				selectedObjectIdx = taraItems.IndexOf(taraItems.FirstOrDefault(x => x.DataRow == selected));
			}
			List<object> list = taraItems.Cast<object>().ToList();
			// The inserted default entry shifts indices by one: a row at index 2 is preselected at
			// 3, and no match selects the default at 0.
			list.Insert(0, "По умолчанию");
			if (selectedObjectIdx != -1)
			{
				selectedObjectIdx++;
			}
			else
			{
				selectedObjectIdx = 0;
			}
			object obj = Show(owner, new SelectTaraForm(caption, list, selectedObjectIdx));
			owner.Update();
			// The default entry comes back as its string and maps to null, as does a null result
			// below.
			if (obj is string)
			{
				return null;
			}
			TaraListViewItem taraListViewItem = (TaraListViewItem)obj;
			return (taraListViewItem != null) ? taraListViewItem.DataRow : null;
		}
	}
}
