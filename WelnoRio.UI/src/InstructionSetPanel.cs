/*
 * Steps through an InstructionSet one node at a time, showing the current node's Title in a label
 * and its Text in a read-only rich text box. Start must run before either button is pressed, since
 * the handlers and SetCurrentNode read the set. Each button moves the stored index, and
 * SetCurrentNode clamps it before the panel is redrawn.
 */
using System;
using WelnoRio.Base;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoRio.UI
{
    public class InstructionSetPanel : UserControl
    {
        InstructionSet m_set;
        int m_nCurrentNodeIndex;

        private IContainer components = null;
        private Button m_buttonPrevious;
        private Button m_buttonNext;
        private RichTextBox m_rtbText;
        private Label m_labelTitle;

        public InstructionSetPanel()
        {
            InitializeComponent();
        }

        public void Start(InstructionSet set)
        {
            m_set = set;
            SetCurrentNode(0);
        }

        void Finish()
        {

        }

        /// <summary>
        /// Clamps n into range and sets the button states; with three nodes, Next from index 2
        /// passes 3, which becomes 2 and disables Next.
        /// </summary>
        void SetCurrentNode(int n)
        {
            // An empty set leaves the buttons and text as they are.
            if (m_set.Count() == 0)
                return;

            if (n >= m_set.Count())
            {
                n = m_set.Count() - 1;
                m_buttonNext.Enabled = false;
                Finish();
            }
            else
            {
                m_buttonNext.Enabled = true;
            }

            if (n < 0)
            {
                n = 0;
                m_buttonPrevious.Enabled = false;
            }
            else
            {
                m_buttonPrevious.Enabled = true;
            }

            m_nCurrentNodeIndex = n;

            UpdatePanel();
        }

        void UpdatePanel()
        { 
            // Runs only after SetCurrentNode has clamped the index, so both reads stay within the
            // set.
            m_labelTitle.Text = m_set[m_nCurrentNodeIndex].Title;
            m_rtbText.Text = m_set[m_nCurrentNodeIndex].Text;
        }


        private void m_buttonPrevious_Click(object sender, EventArgs e)
        {
            m_nCurrentNodeIndex--;
            SetCurrentNode(m_nCurrentNodeIndex);
        }

        private void m_buttonNext_Click(object sender, EventArgs e)
        {
            m_nCurrentNodeIndex++;
            SetCurrentNode(m_nCurrentNodeIndex);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_buttonPrevious = new Button();
            this.m_buttonNext = new Button();
            this.m_rtbText = new RichTextBox();
            this.m_labelTitle = new Label();
            this.SuspendLayout();
            // 
            // m_buttonPrevious
            // 
            this.m_buttonPrevious.Location = new Point(20, 300);
            this.m_buttonPrevious.Name = "m_buttonPrevious";
            this.m_buttonPrevious.Size = new Size(106, 40);
            this.m_buttonPrevious.TabIndex = 0;
            this.m_buttonPrevious.Text = "< Previous";
            this.m_buttonPrevious.UseVisualStyleBackColor = true;
            this.m_buttonPrevious.Click += new EventHandler(this.m_buttonPrevious_Click);
            // 
            // m_buttonNext
            // 
            this.m_buttonNext.Location = new Point(217, 300);
            this.m_buttonNext.Name = "m_buttonNext";
            this.m_buttonNext.Size = new Size(106, 40);
            this.m_buttonNext.TabIndex = 1;
            this.m_buttonNext.Text = "Next >";
            this.m_buttonNext.UseVisualStyleBackColor = true;
            this.m_buttonNext.Click += new EventHandler(this.m_buttonNext_Click);
            // 
            // m_rtbText
            // 
            this.m_rtbText.BorderStyle = BorderStyle.FixedSingle;
            this.m_rtbText.Location = new Point(20, 39);
            this.m_rtbText.Name = "m_rtbText";
            this.m_rtbText.ReadOnly = true;
            this.m_rtbText.Size = new Size(303, 198);
            this.m_rtbText.TabIndex = 2;
            this.m_rtbText.Text = "";
            // 
            // m_labelTitle
            // 
            this.m_labelTitle.AutoSize = true;
            this.m_labelTitle.Location = new Point(20, 13);
            this.m_labelTitle.Name = "m_labelTitle";
            this.m_labelTitle.Size = new Size(35, 13);
            this.m_labelTitle.TabIndex = 3;
            this.m_labelTitle.Text = "label1";
            // 
            // InstructionSetPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_labelTitle);
            this.Controls.Add(this.m_rtbText);
            this.Controls.Add(this.m_buttonNext);
            this.Controls.Add(this.m_buttonPrevious);
            this.Name = "InstructionSetPanel";
            this.Size = new Size(342, 357);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
