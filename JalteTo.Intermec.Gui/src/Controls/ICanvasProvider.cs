namespace JalteTo.Intermec.Gui.Controls
{
    /// <summary>
    /// Classes that implement this interface provide access to canvas functionality
    /// </summary>
    public interface ICanvasProvider
    {
        /// <summary>
        /// Canvas that controls draw on; Invalidate should follow any change to a control.
        /// </summary>
        Canvas Canvas { get; }

        /// <summary>
        /// You should call this method whenever you modify properties of some control e.g. text
        /// </summary>
        void Invalidate();

        /// <summary>
        /// Forces update a canvas
        /// </summary>
        void Update();
    }
}
