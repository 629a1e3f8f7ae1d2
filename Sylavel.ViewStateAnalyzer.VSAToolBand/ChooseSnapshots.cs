/*
 * Dialog that fills both drop-down lists with the same snapshots, in the order given. After the
 * dialog returns OK, the caller reads the two choices through FirstSnapshot and SecondSnapshot.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand {
	/// <summary>
	/// Lets the user pick the two snapshots to compare
	/// </summary>
	public class ChooseSnapshots : System.Windows.Forms.Form {
		/// <summary>
		/// Stays null unless the designer adds components; Dispose checks for that.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label firstLabel;
		private System.Windows.Forms.ComboBox firstComboBox;
		private System.Windows.Forms.Label secondLabel;
		private System.Windows.Forms.ComboBox secondComboBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		public ChooseSnapshots(List<SnapshotItem> snapshots) {
			InitializeComponent();

			// The same instances go into both lists, and each item's ToString gives its display
			// text.
			foreach (SnapshotItem item in snapshots) {
				firstComboBox.Items.Add(item);
				secondComboBox.Items.Add(item);
			}
		}

		public SnapshotItem FirstSnapshot {
			// Null when nothing was chosen, since the list starts with no selection.
			get {return (SnapshotItem) firstComboBox.SelectedItem;}
		}

		public SnapshotItem SecondSnapshot {
			get {return (SnapshotItem) secondComboBox.SelectedItem;}
		}

		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Codice generato da Progettazione Windows Form
		private void InitializeComponent() {
			this.firstLabel = new System.Windows.Forms.Label();
			this.firstComboBox = new System.Windows.Forms.ComboBox();
			this.secondLabel = new System.Windows.Forms.Label();
			this.secondComboBox = new System.Windows.Forms.ComboBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// firstLabel
			// 
			this.firstLabel.AutoSize = true;
			this.firstLabel.Location = new System.Drawing.Point(12, 15);
			this.firstLabel.Name = "firstLabel";
			this.firstLabel.Size = new System.Drawing.Size(74, 13);
			this.firstLabel.TabIndex = 0;
			this.firstLabel.Text = "&First snapshot:";
			// 
			// firstComboBox
			// 
			this.firstComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.firstComboBox.Location = new System.Drawing.Point(110, 12);
			this.firstComboBox.Name = "firstComboBox";
			this.firstComboBox.Size = new System.Drawing.Size(190, 21);
			this.firstComboBox.TabIndex = 1;
			// 
			// secondLabel
			// 
			this.secondLabel.AutoSize = true;
			this.secondLabel.Location = new System.Drawing.Point(12, 42);
			this.secondLabel.Name = "secondLabel";
			this.secondLabel.Size = new System.Drawing.Size(92, 13);
			this.secondLabel.TabIndex = 2;
			this.secondLabel.Text = "&Second snapshot:";
			// 
			// secondComboBox
			// 
			this.secondComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.secondComboBox.Location = new System.Drawing.Point(110, 39);
			this.secondComboBox.Name = "secondComboBox";
			this.secondComboBox.Size = new System.Drawing.Size(190, 21);
			this.secondComboBox.TabIndex = 3;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(144, 72);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(225, 72);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			// 
			// ChooseSnapshots
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(312, 107);
			this.Controls.Add(this.firstLabel);
			this.Controls.Add(this.firstComboBox);
			this.Controls.Add(this.secondLabel);
			this.Controls.Add(this.secondComboBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChooseSnapshots";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Compare snapshots";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
