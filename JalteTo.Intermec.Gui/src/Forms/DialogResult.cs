/*
 * Dialog outcomes; the four values cover every button named in DialogButtons.
 */
namespace JalteTo.Intermec.Gui.Forms
{
    public enum DialogResult
    {
        Yes,

        No,

        Ok,

        Cancel
    }
}
