/*
 * Shows a page's view state either as the raw Base64 field value or as that value decoded to ASCII
 * text, switched by two radio buttons, with the character count of the shown text. SetDocument
 * reads the value with the static GetViewState, which Decoder also uses. It stores both forms and
 * calls SetSource, and the radio handlers call SetSource again to swap the text.
 */
using System;
using System.Text;
using mshtml;
using System.Windows.Forms;
using System.ComponentModel;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
    public class RawViewState : TabPageBase
    {
        #region Fields (5) 

        private string decodedViewState;
        private string rawViewState;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel;
        private XPRichTextBox source;
        private System.Windows.Forms.RadioButton rawButton;
        private System.Windows.Forms.RadioButton decodedButton;
        private Label lengthLabel;

        #endregion Fields 

        #region Constructors (1) 

        public RawViewState(AnalyzerToolBand toolBand) : base(toolBand)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Without visual styles, the transparent label and the themed button backgrounds set
            // by the designer are put back to their plain defaults.
            if (!System.Windows.Forms.VisualStyles.VisualStyleInformation.IsSupportedByOS ||
                !System.Windows.Forms.VisualStyles.VisualStyleInformation.IsEnabledByUser)
            {
                lengthLabel.FlatStyle = FlatStyle.Standard;
                lengthLabel.ResetBackColor();
                decodedButton.ResetBackColor();
                rawButton.ResetBackColor();
            }
        }

        #endregion Constructors 

        #region Methods (8) 

        // Public Methods (2) 

        public void SetDocument(IHTMLDocument2 document)
        {
            // A null result clears the display in SetSource. decodedViewState then keeps its old
            // value but is not shown.
            rawViewState = GetViewState((IHTMLDocument3)document);

            if (rawViewState != null)
            {
                try
                {
                    // Base64 turns every 4 characters into 3 bytes, so "QUJD" becomes the text
                    // "ABC".
                    decodedViewState = ASCIIEncoding.ASCII.GetString(Convert.FromBase64String(rawViewState));
                }
                catch (Exception)
                {
                    // Malformed Base64 lands here and shows a fixed message in the decoded view.
                    decodedViewState = "Invalid ViewState";
                }
            }
            SetSource();
        }

        public static string GetViewState(IHTMLDocument3 document)
        {
            string viewState = null;

            // Search count
            IHTMLElement element = document.getElementById("__VIEWSTATEFIELDCOUNT");
            // ASP.NET can split a long view state across several hidden fields and records how
            // many there are in __VIEWSTATEFIELDCOUNT.
            if (element != null)
            {
                // ASP.NET VIEWSTATE SPLIT
                try
                {
                    // A count that is not a number throws FormatException, which is caught below,
                    // so the result stays null.
                    int count = Convert.ToInt32(element.getAttribute("value", 0));
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    for (int i = 0; i < count; i++)
                    {
                        // Pieces are read in order from __VIEWSTATE, __VIEWSTATE1, __VIEWSTATE2
                        // and so on, so a count of 3 reads those three. Any missing piece makes
                        // the whole result null.
                        element = document.getElementById("__VIEWSTATE" + (i > 0 ? i.ToString() : String.Empty));
                        if (element != null)
                            sb.Append(element.getAttribute("value", 0));
                        else
                            return null;
                    }
                    viewState = sb.ToString();
                }
                catch (FormatException)
                {
                }
            }
            else
            {
                element = document.getElementById("__VIEWSTATE");
                if (element != null)
                    viewState = element.getAttribute("value", 0) as string;
            }
            return viewState;
        }
        // Private Methods (3) 

        private void SetSource()
        {
            // Testing rawViewState rather than decodedViewState keeps a stale decoded text from
            // being shown.
            if (rawViewState != null)
            {
                if (rawButton.Checked)
                {
                    source.Text = rawViewState;
                    // Length counts the characters shown, so the raw and decoded lengths differ: 4
                    // Base64 characters decode to 3.
                    lengthLabel.Text = string.Format("Length: {0}", rawViewState.Length);
                }
                else
                {
                    source.Text = decodedViewState;
                    lengthLabel.Text = string.Format("Length: {0}", decodedViewState.Length);
                }
            }
            else
            {
                source.ResetText();
                lengthLabel.ResetText();
            }
        }

        private void RawButton_CheckedChanged(object sender, EventArgs e)
        {
            // Switching the option fires CheckedChanged on both buttons, so SetSource runs twice.
            // It only reads state, so the second run shows the same text.
            SetSource();
        }

        private void DecodedButton_CheckedChanged(object sender, EventArgs e)
        {
            SetSource();
        }

        #endregion Methods 

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel = new System.Windows.Forms.Panel();
            this.lengthLabel = new System.Windows.Forms.Label();
            this.decodedButton = new System.Windows.Forms.RadioButton();
            this.rawButton = new System.Windows.Forms.RadioButton();
            this.source = new XPRichTextBox();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Controls.Add(this.lengthLabel);
            this.panel.Controls.Add(this.decodedButton);
            this.panel.Controls.Add(this.rawButton);
            this.panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(589, 25);
            this.panel.TabIndex = 0;
            // 
            // lengthLabel
            // 
            this.lengthLabel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.lengthLabel.BackColor = System.Drawing.Color.Transparent;
            this.lengthLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lengthLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.lengthLabel.Location = new System.Drawing.Point(230, 5);
            this.lengthLabel.Name = "lengthLabel";
            this.lengthLabel.Size = new System.Drawing.Size(353, 16);
            this.lengthLabel.TabIndex = 2;
            // 
            // decodedButton
            // 
            this.decodedButton.AutoSize = true;
            this.decodedButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.decodedButton.Location = new System.Drawing.Point(109, 3);
            this.decodedButton.Name = "decodedButton";
            this.decodedButton.Size = new System.Drawing.Size(126, 18);
            this.decodedButton.TabIndex = 1;
            this.decodedButton.Text = "Decoded view state";
            this.decodedButton.UseVisualStyleBackColor = true;
            this.decodedButton.CheckedChanged += new System.EventHandler(this.DecodedButton_CheckedChanged);
            // 
            // rawButton
            // 
            this.rawButton.AutoSize = true;
            this.rawButton.Checked = true;
            this.rawButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rawButton.Location = new System.Drawing.Point(3, 3);
            this.rawButton.Name = "rawButton";
            this.rawButton.Size = new System.Drawing.Size(104, 18);
            this.rawButton.TabIndex = 0;
            this.rawButton.Text = "Raw view state";
            this.rawButton.UseVisualStyleBackColor = true;
            this.rawButton.CheckedChanged += new System.EventHandler(this.RawButton_CheckedChanged);
            // 
            // source
            // 
            this.source.BackColor = System.Drawing.SystemColors.Window;
            this.source.DetectUrls = false;
            this.source.Dock = System.Windows.Forms.DockStyle.Fill;
            this.source.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.source.HideSelection = false;
            this.source.Location = new System.Drawing.Point(0, 25);
            this.source.Name = "source";
            this.source.ReadOnly = true;
            this.source.Size = new System.Drawing.Size(589, 88);
            this.source.TabIndex = 1;
            this.source.Text = "";
            // 
            // RawViewState
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.source);
            this.Controls.Add(this.panel);
            this.Name = "RawViewState";
            this.Size = new System.Drawing.Size(589, 113);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
