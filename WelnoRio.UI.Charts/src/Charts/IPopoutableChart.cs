namespace WelnoRio.UI.Charts
{
    /// <summary>
    /// Classes wishing to have the popout ability on a <see cref="System.Windows.Forms.DataVisualization.Charting.Chart"/> should
    /// inherit this interface in their properties/methods and forward message calls to this <see cref="IPopoutableChart"/> object.
    /// </summary>
    public interface IPopoutableChart
    {
        /// <summary>
        /// Read by the dialog, which repositions then disables and hides this button while shown,
        /// and re-enables and shows it when closing.
        /// </summary>
        PopoutButton PopoutButton { get; set; }
        bool EnablePopout { get; set; }
        void UpdateButtonPosition();

        /// <summary>
        /// Returns the title for a popout window to use.
        /// </summary>
        string PopoutTitle { get; set; }
    }
}
