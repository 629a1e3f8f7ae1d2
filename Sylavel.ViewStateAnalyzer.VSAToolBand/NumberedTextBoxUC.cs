using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	/// <summary>
	/// Sorgente in sola lettura con i numeri di riga a fianco
	/// </summary>
	public class NumberedTextBoxUC : UserControl
	{
		private Panel numbersPanel;
		private SourceTextBox textBox;

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.numbersPanel = new System.Windows.Forms.Panel();
			this.textBox = new SourceTextBox();
			this.SuspendLayout();
			// 
			// numbersPanel
			// 
			this.numbersPanel.BackColor = System.Drawing.SystemColors.Control;
			this.numbersPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.numbersPanel.Location = new System.Drawing.Point(0, 0);
			this.numbersPanel.Name = "numbersPanel";
			this.numbersPanel.Size = new System.Drawing.Size(40, 145);
			this.numbersPanel.TabIndex = 1;
			this.numbersPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.NumbersPanel_Paint);
			// 
			// textBox
			// 
			this.textBox.BackColor = System.Drawing.SystemColors.Window;
			this.textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox.Font = new System.Drawing.Font("Courier New", 8.25F);
			this.textBox.HideSelection = false;
			this.textBox.Location = new System.Drawing.Point(40, 0);
			this.textBox.Name = "textBox";
			this.textBox.ReadOnly = true;
			this.textBox.Size = new System.Drawing.Size(423, 145);
			this.textBox.TabIndex = 0;
			this.textBox.WordWrap = false;
			this.textBox.TextChanged += new System.EventHandler(this.TextBox_Changed);
			this.textBox.VScroll += new System.EventHandler(this.TextBox_Changed);
			this.textBox.Resize += new System.EventHandler(this.TextBox_Changed);
			// 
			// NumberedTextBoxUC
			// 
			this.Controls.Add(this.textBox);
			this.Controls.Add(this.numbersPanel);
			this.Name = "NumberedTextBoxUC";
			this.Size = new System.Drawing.Size(463, 145);
			this.ResumeLayout(false);
		}
		#endregion

		public NumberedTextBoxUC()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Il testo del sorgente
		/// </summary>
		public RichTextBox TextBox
		{
			get { return textBox; }
		}

		private void TextBox_Changed(object sender, EventArgs e)
		{
			numbersPanel.Invalidate();
		}

		/// <summary>
		/// Scrive il numero di ogni riga visibile all'altezza della riga stessa
		/// </summary>
		private void NumbersPanel_Paint(object sender, PaintEventArgs e)
		{
			int first = textBox.GetLineFromCharIndex(textBox.GetCharIndexFromPosition(new Point(0, 0)));
			int last = textBox.GetLineFromCharIndex(textBox.GetCharIndexFromPosition(new Point(0, textBox.ClientSize.Height)));
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Far;
				for (int line = first; line <= last; line++)
				{
					int y = textBox.GetPositionFromCharIndex(textBox.GetFirstCharIndexFromLine(line)).Y;
					e.Graphics.DrawString((line + 1).ToString(), textBox.Font, SystemBrushes.GrayText, new RectangleF(0, y, numbersPanel.Width - 2, textBox.Font.Height), format);
				}
			}
		}

		/// <summary>
		/// Tiene i fine riga come un solo "\n", come fa la RichTextBox di Windows
		/// </summary>
		private class SourceTextBox : XPRichTextBox
		{
			public override string Text
			{
				get { return base.Text; }
				set { base.Text = value.Replace("\r\n", "\n"); }
			}
		}
	}
}
