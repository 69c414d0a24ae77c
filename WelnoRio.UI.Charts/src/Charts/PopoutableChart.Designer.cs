namespace WelnoRio.UI.Charts
{
    [System.ComponentModel.DesignerCategory("Code")]
    /// <summary>
    /// Variant of the base <see cref="System.Windows.Forms.DataVisualization.Charting.Chart"/> Control. Supports pop ups via buttons.
    /// </summary>
    public class PopoutableChart : System.Windows.Forms.DataVisualization.Charting.Chart, IPopoutableChart
    {
        /**
         *   PROPERTIES
         */
        public PopoutButton PopoutButton { get; set; }
        public bool EnablePopout { get; set; }

        public event System.EventHandler PopoutButtonClick;
        public string PopoutTitle { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PopoutableChart"/> class.
        /// </summary>
        public PopoutableChart()
        {
            Resize += OnResize;
        }

        private void OnResize(object sender, System.EventArgs e)
        {
            UpdateButtonPosition();
        }

        /// <summary>
        /// Repositions the button.
        /// </summary>
        public void UpdateButtonPosition()
        {
            if (PopoutButton != null && EnablePopout)
            {
                PopoutButton.Reposition();
            }
        }

        /// <summary>
        /// Initializes the popout button for use on the chart.
        /// </summary>
        public void InitializePopoutButton()
        {
            PopoutButton = new PopoutButton();
            Controls.Add(PopoutButton);
            PopoutButton.Click += (s, e) => PopoutButtonClick?.Invoke(s, e);
            PopoutButton.Reposition();
            PopoutButton.Visible = EnablePopout;
            PopoutButton.Enabled = EnablePopout;
        }
    }
}
