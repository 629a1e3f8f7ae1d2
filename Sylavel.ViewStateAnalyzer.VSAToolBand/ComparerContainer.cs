using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand {
	public class ComparerContainer : System.Windows.Forms.Form {
		private Panel originalPanel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Panel mainPanel;

		/// <summary>
		/// Borrows every control of mainPanel while the form is open; FormClosing hands them back
		/// to the same panel.
		/// </summary>
		public ComparerContainer(Panel mainPanel) {
			InitializeComponent();
			originalPanel = mainPanel;

			// Sposto i controlli
			while(originalPanel.Controls.Count > 0) {
				// Prendo sempre il primo che si sposta in continuazione
				// Index 0 each time, because removing it shifts the rest down; the controls keep
				// their order.
				Control c=originalPanel.Controls[0];

				originalPanel.Controls.RemoveAt(0);
				this.mainPanel.Controls.Add(c);
			}

			// Needs at least three controls: the middle one keeps its width and the outer two
			// share the rest, e.g. (714 - 20) / 2 = 347 each.
			ResizeComparers();
			this.Resize += new System.EventHandler(this.ComparerContainer_Resize);
		}

		/// <summary>
		/// Pulisce le risorse in uso.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Codice generato da Progettazione Windows Form
		/// <summary>
		/// Metodo necessario per il supporto della finestra di progettazione. Non modificare
		/// il contenuto del metodo con l'editor di codice.
		/// </summary>
		private void InitializeComponent() {
			this.panel = new System.Windows.Forms.Panel();
			this.closeButton = new System.Windows.Forms.Button();
			this.mainPanel = new System.Windows.Forms.Panel();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel
			// 
			this.panel.Controls.Add(this.closeButton);
			this.panel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel.Location = new System.Drawing.Point(0, 433);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(714, 29);
			this.panel.TabIndex = 0;
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.closeButton.Location = new System.Drawing.Point(636, 3);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 0;
			this.closeButton.Text = "&Close";
			this.closeButton.UseVisualStyleBackColor = true;
			// 
			// mainPanel
			// 
			this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainPanel.Location = new System.Drawing.Point(0, 0);
			this.mainPanel.Name = "mainPanel";
			this.mainPanel.Size = new System.Drawing.Size(714, 433);
			this.mainPanel.TabIndex = 1;
			// 
			// ComparerContainer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(714, 462);
			this.Controls.Add(this.mainPanel);
			this.Controls.Add(this.panel);
			this.Name = "ComparerContainer";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Snapshots comparer";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ComparerContainer_FormClosing);
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Window is closing, I must reset all controls in main panel
		/// </summary>
		private void ComparerContainer_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
			// Ripristino i controlli
			while(mainPanel.Controls.Count > 0) {
				// Prendo sempre il primo che si sposta in continuazione
				Control c=mainPanel.Controls[0];

				mainPanel.Controls.RemoveAt(0);
				originalPanel.Controls.Add(c);
			}
		}

		private void ComparerContainer_Resize(object sender, System.EventArgs e) {
			ResizeComparers();
		}

		private void ResizeComparers() {
			int size = (mainPanel.ClientRectangle.Width-mainPanel.Controls[1].Width)/2;
			
			mainPanel.Controls[0].Width = size;
			mainPanel.Controls[2].Width = size;
		}	
	}
}
