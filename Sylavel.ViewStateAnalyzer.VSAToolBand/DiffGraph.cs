/*
 * Draws a narrow strip of colored horizontal lines, one for each changed node, at a height
 * proportional to the node's number out of maxIndex. The two dictionaries of node numbers and
 * statuses are merged once at construction, and the strip is redrawn on every resize.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Sylavel.ViewStateAnalyzer.VSAToolBand.DiffEngine;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand {
	/// <summary>
	/// Grafico colloca sul lato dello snapshot viewer un grafico che mostra
	/// le differenze
	/// </summary>
	public class DiffGraph : UserControl {
		private Dictionary<int,DiffResultSpanStatus> diff;
		private int maxIndex;
		
		private System.ComponentModel.IContainer components = null;

		public DiffGraph(int maxIndex, Dictionary<int,DiffResultSpanStatus> diff, Dictionary<int,DiffResultSpanStatus> diff2) {
			this.diff = diff;
			this.maxIndex = maxIndex;
			// Entries are added to the dictionary passed as diff itself; when a key is in both,
			// the status from the first dictionary is kept.
			foreach(KeyValuePair<int,DiffResultSpanStatus> pair in diff2) {
				if (!this.diff.ContainsKey(pair.Key)) {
					this.diff.Add(pair.Key, pair.Value);
				}
			}

			InitializeComponent();
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			// Line positions scale with the height, so any resize needs a full repaint.
			Invalidate();
		}		
		
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint (e);
			int h = this.ClientRectangle.Height;
			int y;
			foreach(KeyValuePair<int,DiffResultSpanStatus> pair in diff) {
				// Uses integer scaling: key 5, height 200 and maxIndex 50 give 5*200/50+1 = 21.
				y = pair.Key * h / maxIndex + 1;
				// NoChange, or any other status not listed, draws nothing.
				switch(pair.Value) {
					case DiffResultSpanStatus.DeleteSource:
						DrawDelete(y, e.Graphics);
						break;
					case DiffResultSpanStatus.AddDestination:
						DrawAdd(y, e.Graphics);
						break;
					case DiffResultSpanStatus.Replace:
						DrawReplace(y, e.Graphics);
						break;
				}
			}
		}

		private void DrawDelete(int y, Graphics graphics) {
			DrawLine(Analyzer.RedColor, y, graphics);
		}

		private void DrawReplace(int y, Graphics graphics) {
			DrawLine(Analyzer.YellowColor, y, graphics);
		}

		private void DrawAdd(int y, Graphics graphics) {
			DrawLine(Analyzer.GreenColor, y, graphics);
		}

		private void DrawLine(Color color, int y, Graphics graphics) {
			using(Pen pen = new Pen(color)) {
				// The line is inset 2 pixels from the left and 4 from the right of the client
				// area.
				graphics.DrawLine(pen, this.ClientRectangle.X + 2, y, this.ClientRectangle.Right - 4, y);
			}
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

		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// DiffGraph
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "DiffGraph";
			this.Size = new System.Drawing.Size(20, 281);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
