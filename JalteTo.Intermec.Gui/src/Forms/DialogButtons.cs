/*
 * Button sets a dialog can offer: Ok alone, Yes/No, or Ok/Cancel.
 */
namespace JalteTo.Intermec.Gui.Forms
{
    public enum DialogButtons
    {
        Ok,

        YesNo,

        OkCancel
    }
}
