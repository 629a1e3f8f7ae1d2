/*
 * Shows one side of a snapshot comparison as a tree of controls, coloring each child by the diff
 * span in results that covers its position on this side. Children matched by a NoChange span are
 * compared in turn. The source side runs the difference engine on their child lists and stores the
 * report on the source child. The destination side reuses that stored report, so the source
 * comparer must be built first. Diff and Count record the changed node numbers and the total node
 * count.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using Sylavel.ViewStateAnalyzer.WebProfiler;
using Sylavel.ViewStateAnalyzer.VSAToolBand.DiffEngine;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand {
	/// <summary>
	/// Control for snapshot comparer
	/// </summary>
	public class SnapshotComparer : UserControl {
		private SnapshotItem _item1;
		private SnapshotItem _item2;
		private List<DiffResultSpan> results;
		/// <summary>
		/// Picks whether children are matched by span SourceIndex or DestIndex, and whether this
		/// side runs the engine or reuses stored reports.
		/// </summary>
		private bool isSource;
		/// <summary>
		/// Number of DiffTreeNodes created so far; it also numbers them from 1 in creation order.
		/// </summary>
		private int _count;
		/// <summary>
		/// Maps a node number (see _count) to its span status, only for spans other than NoChange.
		/// </summary>
		private Dictionary<int,DiffResultSpanStatus> diff = new Dictionary<int,DiffResultSpanStatus>();

		private System.ComponentModel.IContainer components = null;
		private TreeView treeView;

		public SnapshotComparer(
                    bool isSource, SnapshotItem item1, SnapshotItem item2, 
                    List<DiffResultSpan> results) {
			this.isSource = isSource;
			_item1 = item1;
			_item2 = item2;
			this.results = results;
			InitializeComponent();

			PopulateItems();
		}

		public SnapshotItem Item1 {
			get {return _item1;}
		}

		public SnapshotItem Item2 {
			get {return _item2;}
		}

		public Dictionary<int,DiffResultSpanStatus> Diff {
			get {return diff;}
		}

		public int Count {
			get {return _count;}
		}

		public TreeView TreeView {
			get {return treeView;}
		}

		private void PopulateItems() {
			treeView.BeginUpdate();
			
			// This plain name node is not a DiffTreeNode and is not counted.
			TreeNode root = new TreeNode(Item1.Name);
			treeView.Nodes.Add(root);

			PopulateNode(root, Item1.MainViewState, Item2.MainViewState, results);
            
			treeView.EndUpdate();
			treeView.ExpandAll();
		}

        /// <summary>
        /// Populate treeview with result of diff
        /// </summary>
		private DiffTreeNode PopulateNode(
		                    TreeNode parent, 
		                    ViewStateControl viewStateControl, 
		                    ViewStateControl compareViewStateControl, 
		                    List<DiffResultSpan> results) {
			DiffTreeNode current = new DiffTreeNode(viewStateControl);
			parent.Nodes.Add(current);
			// The first DiffTreeNode gets number 1, and each node is numbered before its
			// descendants, so the numbers follow pre-order.
			_count++;
			
			// Render text
			if (viewStateControl.Id != null) {
				current.Text = string.Format("{0}: {1}", 
				    viewStateControl.ControlTypeLoaded != null ? 
				        viewStateControl.ControlTypeLoaded.Name : 
				        viewStateControl.ControlType, 
				    viewStateControl.Id
			    );
			}
			else {
				current.Text = 
				    viewStateControl.ControlTypeLoaded != null ? 
				        viewStateControl.ControlTypeLoaded.Name : 
				        viewStateControl.ControlType;
			}
			
			// Rendere tutti i nodi in base a index rilevante
			ListDictionary affectedIndexes = new ListDictionary();
			// Maps each position on this side that a NoChange span covers to the matching position
			// on the other side. For example, SourceIndex 2, DestIndex 4 and Length 2 give 2→4 and
			// 3→5 on the source side.
			foreach (DiffResultSpan span in results) {
				if (span.Status == DiffResultSpanStatus.NoChange) {
					for (int i = 0; i < span.Length; i++) {
						int index1 = span.SourceIndex + i;
						int index2 = span.DestIndex + i;
						if (isSource && !affectedIndexes.Contains(index1)) {
							affectedIndexes.Add(index1, index2);
						}
						else if (!affectedIndexes.Contains(index2)) {
							affectedIndexes.Add(index2, index1);
						}
					}
				}
			}
			
			int index;
			
			for (index = 0; index < viewStateControl.VsControls.Count; index++) {
			    ViewStateControl compare = null;
			    int compareIndex = -1;
			    
			    DiffResultSpan thisSpan = null;
				// The first span whose range on this side contains index decides the child's span;
				// a compare control is found only for NoChange spans.
				foreach (DiffResultSpan span in results) {
					if ( (!isSource && index >= span.DestIndex && index < span.DestIndex + span.Length) ||
					     ( isSource &&   index >= span.SourceIndex && index < span.SourceIndex + span.Length) ) {
						// ok, è proprio una cosa di questo span
						if (span.Status == DiffResultSpanStatus.NoChange && affectedIndexes.Contains(index)) {
							// Torna l'indice da confrontare
							compareIndex = (int) affectedIndexes[index];
							// compareViewStateControl is null in recursion with empty results, but
							// then no span matches and this line is not reached.
							compare = compareViewStateControl.VsControls[compareIndex];
						}
						
						thisSpan = span;
						break;
					}
				}
				
				List<DiffResultSpan> diffResults;
				// Se c'è un controllo da comparare genero il risultato della differenza
				if (compare != null) {
				    // Come confronto uso quello di sinistra'
				    if (isSource) {
				        ViewStateControlDiff diff1 = new ViewStateControlDiff(viewStateControl.VsControls[index]);
				        ViewStateControlDiff diff2 = new ViewStateControlDiff(compare);
				        
				        DifferenceEngine engine = new DifferenceEngine();
				        // Compares the two children's own child lists by position through
				        // ViewStateControlDiff.
				        engine.ProcessDiff(diff1, diff2, DiffEngineLevel.SlowPerfect);
				        
				        diffResults = engine.DiffReport();
        			}
        			else {
        			    // Reads the report that the source-side comparer stored on this same
        			    // control below; it is present only if the source tree was built first.
        			    diffResults = (List<DiffResultSpan>) compare.DiffResults;
        			}
        			viewStateControl.VsControls[index].DiffResults = diffResults;
				}
				else {
					// nessuna differenza
					diffResults = new List<DiffResultSpan>();
				}
				
				// The number the child will get. For example, after 4 nodes exist the child
				// becomes node 5, even though its descendants are added later.
				int n = Count + 1;
				DiffTreeNode child = PopulateNode(current, viewStateControl.VsControls[index], compare, diffResults);
				// Children that no span covers keep their default indexes and colors and add
				// nothing to diff.
				if (thisSpan != null) {
				    if (isSource) {
						child.SourceIndex = index;
						child.DestIndex = compareIndex;
				    }
				    else {
				        child.SourceIndex = compareIndex;
						child.DestIndex = index;
				    }
				    child.DiffResult = thisSpan;
					if (thisSpan != null && thisSpan.Status != DiffResultSpanStatus.NoChange) {
						diff.Add(n, thisSpan.Status);
					}
				}
			}

			return current;
		}
		
		/// <summary>
		/// Get total index in tree of node
		/// </summary>
		private int GetTotalIndex(TreeNode n) {
			// Adds the node's sibling index to Index + 1 for each ancestor. For example, index 2
			// under a parent at 1 under a root at 0 gives 2 + 2 + 1 = 5.
			int index = n.Index;
			while((n = n.Parent) != null) {
				index += n.Index + 1;
			}
			return index;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Codice generato da Progettazione Windows Form
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.treeView = new TreeView();
			this.SuspendLayout();
			// 
			// treeView
			// 
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.FullRowSelect = true;
			this.treeView.HideSelection = false;
			this.treeView.Location = new System.Drawing.Point(0, 0);
			this.treeView.Name = "treeView";
			this.treeView.Size = new System.Drawing.Size(276, 379);
			this.treeView.TabIndex = 0;
			// 
			// SnapshotComparer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.treeView);
			this.Name = "SnapshotComparer";
			this.Size = new System.Drawing.Size(276, 379);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
