using System.Drawing;
using System.Windows.Forms;
using Sylavel.ViewStateAnalyzer.WebProfiler;
using Sylavel.ViewStateAnalyzer.VSAToolBand.DiffEngine;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand {
	/// <summary>
	/// Tree node for one ViewStateControl, colored by the status of the diff span it belongs to.
	/// </summary>
	public class DiffTreeNode : TreeNode {
		private ViewStateControl _vsControl;
		private DiffResultSpan _diffResult;
		private int _sourceIndex;
		private int _destIndex;

		#region Constructors
		/// <summary>
		/// Init node
		/// </summary>
		public DiffTreeNode(ViewStateControl vsControl) {
			_vsControl = vsControl;
			// Grays the text of controls without an id.
			RefreshColor();
		}
		#endregion
	
		#region Public properties
		/// <summary>
		/// Get ViewStateControl managed in this node
		/// </summary>
		public ViewStateControl ViewStateControl {
			get {return _vsControl;}
		}
		
        /// <summary>
        /// Get / set source index (used in item 1), used for double click
        /// </summary>
        public int SourceIndex {
            // Set to -1 when the span gives no counterpart; left at 0 when no span covers the
            // node.
            get {
                return _sourceIndex;
            }
            set {
                _sourceIndex = value;
            }
        }
        
        /// <summary>
        /// Get / set destitnation index (used in item 2), used for double click
        /// </summary>
        public int DestIndex {
            get {
                return _destIndex;
            }
            set {
                _destIndex = value;
            }
        }
        
		/// <summary>
		/// Get/set result of comparition of this node
		/// </summary>
		public DiffResultSpan DiffResult {
			get {return _diffResult;}
			set {
				// value must not be null. NoChange leaves the default colors.
				switch (value.Status) {
					case DiffResultSpanStatus.AddDestination:
						this.BackColor = Analyzer.GreenColor;
						ForeColor = Color.White;
						break;
					case DiffResultSpanStatus.Replace:
						this.BackColor = Analyzer.YellowColor;
						ForeColor = Color.Black;
						break;
					case DiffResultSpanStatus.DeleteSource:
						this.BackColor = Analyzer.RedColor;
						ForeColor = Color.White;
						break;
				}
				_diffResult = value;
				// Runs after the status colors so id-less controls keep gray text over any
				// background.
				RefreshColor();
			}
		}
		#endregion
		
		#region Methods
		private void RefreshColor() {
			if (!ViewStateControl.HasId) {
				this.ForeColor = Analyzer.GrayColor;
			}
		}
		#endregion
	}
}
