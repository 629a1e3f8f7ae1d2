/*
 * Dialog that collects a search pattern, a kind of match and a target. After it closes, the caller
 * reads Research and SearchIntoHtml.
 */
using System;
using System.Windows.Forms;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	/// <summary>
	/// Finestra di ricerca: cosa cercare, come e dove
	/// </summary>
	public class FindForm : Form
	{
		private Label patternLabel;
		private TextBox patternTextBox;
		private GroupBox searchByGroupBox;
		private RadioButton byIdRadioButton;
		private RadioButton byTagNameRadioButton;
		private RadioButton freeTextRadioButton;
		private GroupBox searchIntoGroupBox;
		private RadioButton htmlRadioButton;
		private RadioButton analyzesRadioButton;
		private Button okButton;
		private Button cancelButton;

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.patternLabel = new System.Windows.Forms.Label();
			this.patternTextBox = new System.Windows.Forms.TextBox();
			this.searchByGroupBox = new System.Windows.Forms.GroupBox();
			this.byIdRadioButton = new System.Windows.Forms.RadioButton();
			this.byTagNameRadioButton = new System.Windows.Forms.RadioButton();
			this.freeTextRadioButton = new System.Windows.Forms.RadioButton();
			this.searchIntoGroupBox = new System.Windows.Forms.GroupBox();
			this.htmlRadioButton = new System.Windows.Forms.RadioButton();
			this.analyzesRadioButton = new System.Windows.Forms.RadioButton();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.searchByGroupBox.SuspendLayout();
			this.searchIntoGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// patternLabel
			// 
			this.patternLabel.AutoSize = true;
			this.patternLabel.Location = new System.Drawing.Point(12, 15);
			this.patternLabel.Name = "patternLabel";
			this.patternLabel.Size = new System.Drawing.Size(56, 13);
			this.patternLabel.TabIndex = 0;
			this.patternLabel.Text = "Fi&nd what:";
			// 
			// patternTextBox
			// 
			this.patternTextBox.Location = new System.Drawing.Point(80, 12);
			this.patternTextBox.Name = "patternTextBox";
			this.patternTextBox.Size = new System.Drawing.Size(252, 20);
			this.patternTextBox.TabIndex = 1;
			// 
			// searchByGroupBox
			// 
			this.searchByGroupBox.Controls.Add(this.byIdRadioButton);
			this.searchByGroupBox.Controls.Add(this.byTagNameRadioButton);
			this.searchByGroupBox.Controls.Add(this.freeTextRadioButton);
			this.searchByGroupBox.Location = new System.Drawing.Point(12, 42);
			this.searchByGroupBox.Name = "searchByGroupBox";
			this.searchByGroupBox.Size = new System.Drawing.Size(156, 92);
			this.searchByGroupBox.TabIndex = 2;
			this.searchByGroupBox.TabStop = false;
			this.searchByGroupBox.Text = "Search by";
			// 
			// byIdRadioButton
			// 
			this.byIdRadioButton.AutoSize = true;
			this.byIdRadioButton.Checked = true;
			this.byIdRadioButton.Location = new System.Drawing.Point(12, 20);
			this.byIdRadioButton.Name = "byIdRadioButton";
			this.byIdRadioButton.Size = new System.Drawing.Size(36, 17);
			this.byIdRadioButton.TabIndex = 0;
			this.byIdRadioButton.TabStop = true;
			this.byIdRadioButton.Text = "&ID";
			// 
			// byTagNameRadioButton
			// 
			this.byTagNameRadioButton.AutoSize = true;
			this.byTagNameRadioButton.Location = new System.Drawing.Point(12, 43);
			this.byTagNameRadioButton.Name = "byTagNameRadioButton";
			this.byTagNameRadioButton.Size = new System.Drawing.Size(73, 17);
			this.byTagNameRadioButton.TabIndex = 1;
			this.byTagNameRadioButton.Text = "&Tag name";
			// 
			// freeTextRadioButton
			// 
			this.freeTextRadioButton.AutoSize = true;
			this.freeTextRadioButton.Location = new System.Drawing.Point(12, 66);
			this.freeTextRadioButton.Name = "freeTextRadioButton";
			this.freeTextRadioButton.Size = new System.Drawing.Size(66, 17);
			this.freeTextRadioButton.TabIndex = 2;
			this.freeTextRadioButton.Text = "&Free text";
			// 
			// searchIntoGroupBox
			// 
			this.searchIntoGroupBox.Controls.Add(this.htmlRadioButton);
			this.searchIntoGroupBox.Controls.Add(this.analyzesRadioButton);
			this.searchIntoGroupBox.Location = new System.Drawing.Point(176, 42);
			this.searchIntoGroupBox.Name = "searchIntoGroupBox";
			this.searchIntoGroupBox.Size = new System.Drawing.Size(156, 92);
			this.searchIntoGroupBox.TabIndex = 3;
			this.searchIntoGroupBox.TabStop = false;
			this.searchIntoGroupBox.Text = "Search into";
			// 
			// htmlRadioButton
			// 
			this.htmlRadioButton.AutoSize = true;
			this.htmlRadioButton.Checked = true;
			this.htmlRadioButton.Location = new System.Drawing.Point(12, 20);
			this.htmlRadioButton.Name = "htmlRadioButton";
			this.htmlRadioButton.Size = new System.Drawing.Size(87, 17);
			this.htmlRadioButton.TabIndex = 0;
			this.htmlRadioButton.TabStop = true;
			this.htmlRadioButton.Text = "&HTML source";
			// 
			// analyzesRadioButton
			// 
			this.analyzesRadioButton.AutoSize = true;
			this.analyzesRadioButton.Location = new System.Drawing.Point(12, 43);
			this.analyzesRadioButton.Name = "analyzesRadioButton";
			this.analyzesRadioButton.Size = new System.Drawing.Size(67, 17);
			this.analyzesRadioButton.TabIndex = 1;
			this.analyzesRadioButton.Text = "&Analyzes";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(176, 144);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(257, 144);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			// 
			// FindForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(344, 179);
			this.Controls.Add(this.patternLabel);
			this.Controls.Add(this.patternTextBox);
			this.Controls.Add(this.searchByGroupBox);
			this.Controls.Add(this.searchIntoGroupBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Find";
			this.searchByGroupBox.ResumeLayout(false);
			this.searchByGroupBox.PerformLayout();
			this.searchIntoGroupBox.ResumeLayout(false);
			this.searchIntoGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public FindForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Cerca nel sorgente HTML invece che nell'albero delle analisi
		/// </summary>
		public bool SearchIntoHtml
		{
			// HTML is checked by default; false means the search runs in the analyses instead.
			get { return htmlRadioButton.Checked; }
		}

		/// <summary>
		/// La ricerca scelta
		/// </summary>
		public Research Research
		{
			get
			{
				// FreeText is the fallback when neither ID nor tag name is checked; the designer
				// checks ID by default.
				SearchTypes searchType = SearchTypes.FreeText;
				if (byIdRadioButton.Checked)
					searchType = SearchTypes.ByID;
				else if (byTagNameRadioButton.Checked)
					searchType = SearchTypes.ByTagName;
				// The pattern is passed exactly as typed and may be empty.
				return new Research(patternTextBox.Text, searchType);
			}
		}
	}
}
