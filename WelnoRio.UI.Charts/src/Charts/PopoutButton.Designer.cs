namespace WelnoRio.UI.Charts
{
    [System.ComponentModel.DesignerCategory("Code")]
    /// <summary>
    /// Represents the <see cref="System.Windows.Forms.Button"/> used to launch a pop out window
    /// for a <see cref="PopoutableChart"/>.
    /// </summary>
    public class PopoutButton : System.Windows.Forms.Button
    {
        // Tunables
        private const int DefaultGap = 8;
        private const int DefaultWidth = 15;
        private const int DefaultHeight = 15;

        /// <summary>
        /// Represents the amount of padding/gap between the button and chart borders. This property
        /// represents device independent units.
        /// </summary>
        public int Gap { get; set; } = DefaultGap;

        /// <summary>
        /// Initializes a new instance of the <see cref="PopoutButton"/> class.
        /// </summary>
        public PopoutButton(int width = DefaultWidth, int height = DefaultHeight, int gap = DefaultGap)
        {
            Initialize(width, height, gap);
        }

        /// <summary>
        /// Initializes the control.
        /// </summary>
        private void Initialize(int width, int height, int gap)
        {
            Gap = this.LogicalToDeviceUnits(gap);
            Size = new System.Drawing.Size(this.LogicalToDeviceUnits(width), this.LogicalToDeviceUnits(height));
            BackColor = System.Drawing.Color.Transparent;
            BackgroundImage = Charts.Resources.pop_out_100x100;
            BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            UseVisualStyleBackColor = false;
            Visible = true;
        }


        /// <summary>
        /// Repositions the button.
        /// </summary>
        public void Reposition()
        {
            Location = new System.Drawing.Point(Parent.Width - Width - Gap, Gap);
            BringToFront();
        }
    }
}
