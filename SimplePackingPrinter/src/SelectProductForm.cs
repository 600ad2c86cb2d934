/*
 * Declares a class with only an empty constructor and no other members.
 */
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Forms;
using JalteTo.Intermec.Gui.Events;

namespace SimplePackingPrinter
{
    public class SelectProductForm
	{

        public SelectProductForm()
		{
		}

  
    }
}
