/*
 * Checks the list picker. Up and Down move the selection among the items, OK returns the selected
 * object and Back returns the object that was passed in. An empty list opens without an owner
 * form, and a subclass's handled click keeps the form open and redraws the item from its ToString.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalteTo.Intermec.Gui;
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Forms;
using Xunit;
using static Tests.Gui.GuiHost;

namespace Tests.Gui
{
    public class ListViewFormTests
    {
        private static readonly List<object> Fruits = new List<object> { "Яблоко", "Груша", "Слива", "Вишня" };

        private static object Pick(HostForm host, object selected, params Keys[] keys)
        {
            object result = null;
            var shown = Begin(() => result = ListViewForm.Show(host, "ФРУКТЫ", Fruits, selected));
            WaitForScreen("ФРУКТЫ");
            // With no selected object the first item starts with the focus.
            WaitFocused(host, (string)(selected ?? Fruits[0]));
            Press(keys);
            End(shown);
            return result;
        }

        [Fact]
        public void UpDownMoveTheSelectionOkReturnsBackGivesTheGivenObject()
        {
            Run(() => new HostForm(), host =>
            {
                // Starting at the first item, two Downs reach the third.
                Assert.Equal("Слива", Pick(host, null, Keys.Down, Keys.Down, Keys.BlueButton));
                Assert.Equal("Груша", Pick(host, "Вишня", Keys.Up, Keys.Up, Keys.BlueButton));
                // The last item is already selected, so Down stays on it.
                Assert.Equal("Вишня", Pick(host, "Вишня", Keys.Down, Keys.BlueButton));
                // Back returns the object passed in, whatever the selection has moved to.
                Assert.Equal("Груша", Pick(host, "Груша", Keys.Down, Keys.Back));
                Press(Keys.Back);
            });
        }

        /// <summary>An owner with nothing to redraw.</summary>
        private class NoOwner : ICanvasProvider
        {
            /// <summary>
            /// A null canvas and empty Invalidate and Update let the form run with no host form to
            /// redraw.
            /// </summary>
            public Canvas Canvas => null;
            public void Invalidate() { }
            public void Update() { }
        }

        [Fact]
        public void EmptyListOpensIgnoresMovesAndOkAndBackGivesNothing()
        {
            // No Run host is used here, so the application is initialised directly before Show.
            Application.Init();
            // Show blocks this thread, so the keys come from a task, and Wait passes on any
            // failure of that task.
            var keys = Task.Run(() =>
            {
                WaitForScreen("ПУСТО");
                Press(Keys.Down, Keys.Up, Keys.BlueButton, Keys.Back);
            });
            // With no items, the moves and OK change nothing, and Back gives null because null was
            // passed as the selection.
            Assert.Null(ListViewForm.Show(new NoOwner(), "ПУСТО", new List<object>(), null));
            keys.Wait();
        }

        private class Counter
        {
            public int Clicks;

            public override string ToString()
            {
                return "Нажато " + Clicks;
            }
        }

        private class ClickCountingForm : ListViewForm
        {
            public ClickCountingForm(List<object> items) : base("СЧЁТ", items, -1)
            {
            }

            /// <summary>
            /// Returning true marks the click as handled. The form stays open and the counted item
            /// is shown again.
            /// </summary>
            protected override bool OnListViewItemClick(object o)
            {
                ((Counter)o).Clicks++;
                return true;
            }
        }

        [Fact]
        public void HandledClickKeepsTheFormOpenAndRefreshesTheItem()
        {
            var counter = new Counter();
            Run(() => new HostForm(), host =>
            {
                object result = "none";
                var shown = Begin(() => result = ListViewForm.Show(host, new ClickCountingForm(new List<object> { counter })));
                WaitForScreen("Нажато 0");
                Press(Keys.BlueButton, Keys.BlueButton);
                // The shown text comes from ToString, so it follows the counter after the two
                // clicks.
                WaitForScreen("Нажато 2");
                // The form is still open after both handled clicks.
                Assert.False(shown.Done.IsSet);
                Press(Keys.Back);
                End(shown);
                // Back leaves with no selected object, so Show returns null and replaces the
                // "none" the test started with.
                Assert.Null(result);
                Press(Keys.Back);
            });
        }
    }
}
