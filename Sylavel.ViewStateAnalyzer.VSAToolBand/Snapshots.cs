/*
 * Keeps a list of named view-state snapshots and shows a side-by-side comparison of the two
 * snapshots the user picks. AddSnapshot appends to the list, and ChooseSnapshots opens a dialog
 * that sets item1 and item2. RefreshSnapshots rebuilds mainPanel on every change: it shows a
 * clickable prompt while no pair is chosen, and otherwise it diffs the pair's view states and
 * shows two SnapshotComparer trees with a DiffGraph between them. Selecting a diff node in either
 * tree selects the matching node in the other one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sylavel.ViewStateAnalyzer.WebProfiler;
using Sylavel.ViewStateAnalyzer.VSAToolBand.DiffEngine;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
    /// <summary>
    /// Base user control that keeps the tool band given at construction and exposes it to
    /// subclasses through the overridable ToolBand property.
    /// </summary>
    public class TabPageBase: UserControl
    {
        private AnalyzerToolBand _toolBand;

        public TabPageBase(AnalyzerToolBand toolBand)
        {
            _toolBand = toolBand;
        }

        protected virtual AnalyzerToolBand ToolBand
        {
            get
            {
                return _toolBand;
            }
        }
    }
    
    public partial class Snapshots : TabPageBase
    {

        /// <summary>
        /// Every snapshot added since the last clear, in the order added; the choose dialog
        /// receives this list.
        /// </summary>
        List<SnapshotItem> snapshots = new List<SnapshotItem>();

        /// <summary>
        /// item1 and item2 are the chosen pair, and a comparison is drawn only when both are
        /// non-null.
        /// </summary>
        SnapshotItem item1;

        SnapshotItem item2;

        public Snapshots(AnalyzerToolBand toolBand) : base(toolBand)
        {
            InitializeComponent();

            // The label is made transparent and system-drawn only when visual styles are both
            // supported and enabled.
            if (System.Windows.Forms.VisualStyles.VisualStyleInformation.IsSupportedByOS && System.Windows.Forms.VisualStyles.VisualStyleInformation.IsEnabledByUser)
            {
                currentSnapshots.BackColor = Color.Transparent;
                currentSnapshots.FlatStyle = FlatStyle.System;
            }

            changedLabel.BackColor = Analyzer.YellowColor ;
            addedLabel.BackColor = Analyzer.GreenColor;
            deletedLabel.BackColor = Analyzer.RedColor;

            // Run once at construction, so the count reads 0 and the prompt is shown before any
            // snapshot exists.
            RefreshSnapshots();
        }

        #region Private methods

        /// <summary>
        /// The chosen pair is left as it is, so the refresh reruns the diff for that same pair.
        /// </summary>
        public void AddSnapshot(string name,ViewStateControl mainViewState) {
            snapshots.Add(new SnapshotItem(name,mainViewState));
            RefreshSnapshots();
        }

        private void RefreshSnapshots()
        {
            currentSnapshots.Text = String.Format("Current snapshots: {0}",snapshots.Count);

            // Old comparers are disposed and cleared on every refresh, so their AfterSelect
            // handlers and handles go with them and no duplicate subscriptions remain.
            for (int i = mainPanel.Controls.Count - 1; i >= 0; i--)
                mainPanel.Controls[i].Dispose();
            mainPanel.Controls.Clear();
            // With no pair chosen, the prompt link stands in for the comparison.
            if (item1 == null || item2 == null)
            {
                AddEmptyPanel();
                return;
            }

            // Diff object
            ViewStateControlDiff difference1 = new ViewStateControlDiff(item1.MainViewState);
            ViewStateControlDiff difference2 = new ViewStateControlDiff(item2.MainViewState);
            DifferenceEngine diff = new DifferenceEngine();
            // Both comparers receive this one results list, so they read the same spans from their
            // own sides.
            diff.ProcessDiff(difference1,difference2,DiffEngineLevel.SlowPerfect);

            List<DiffResultSpan> results = diff.DiffReport();

            mainPanel.SuspendLayout();

            // Inside AddSnapshotItem the parameter hides the field, so this.item1 == item1 is true
            // for the first panel and false for the second. If the same snapshot was chosen twice,
            // both panels get true.
            SnapshotComparer firstPanel = AddSnapshotItem(item1, item2, results);
            SnapshotComparer secondPanel = AddSnapshotItem(item2, item1, results);

            // The graph is sized to the longer of the two comparers so that it spans both trees.
            DiffGraph graph = new DiffGraph(Math.Max(firstPanel.Count,secondPanel.Count),firstPanel.Diff,secondPanel.Diff);

            // Docked controls are laid out in reverse order of addition: firstPanel docks left
            // first, then the graph, and secondPanel fills the remaining space.
            mainPanel.Controls.Add(secondPanel);
            mainPanel.Controls.Add(graph);
            mainPanel.Controls.Add(firstPanel);

            graph.Dock = DockStyle.Left;
            // firstPanel takes half of the width left over beside the graph, and secondPanel fills
            // the rest.
            firstPanel.Width = (mainPanel.ClientRectangle.Width - graph.Width)/2;
            secondPanel.Dock = DockStyle.Fill;

            mainPanel.ResumeLayout();
        }

        private void AddEmptyPanel()
        {
            LinkLabel label = new LinkLabel();
            label.Dock = DockStyle.Fill;
            label.Text = "Choose snapshots to compare.";
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.LinkBehavior = LinkBehavior.HoverUnderline;
            label.LinkClicked += delegate { ChooseSnapshots(); };
            mainPanel.Controls.Add(label);
        }

        private SnapshotComparer AddSnapshotItem(SnapshotItem item1,SnapshotItem item2,List<DiffResultSpan> results) {
            SnapshotComparer panel = new SnapshotComparer(this.item1 == item1,item1,item2,results);
            panel.TreeView.AfterSelect += new TreeViewEventHandler(TreeView_NodeEvent);
            panel.Dock = DockStyle.Left;
            return panel;
        }

        /// <summary>
        /// Mirrors a selection into the other comparer tree. It walks from the selected node up to
        /// the root and, at each level, maps the node's index: if it equals DestIndex it becomes
        /// SourceIndex, and otherwise it becomes DestIndex. The root-level index is kept as it is.
        /// Example: node 2 under root 0, with DestIndex 2 and SourceIndex 1, gives [1, 0], which
        /// reversed is [0, 1], so the other tree's Nodes[0].Nodes[1] is chosen.
        /// </summary>
        void TreeView_NodeEvent(object sender, TreeViewEventArgs e)
        {
            // Only diff nodes carry the index pair needed for the mapping.
            if (!(e.Node is DiffTreeNode))
                return;
 
            foreach (Control panel in mainPanel.Controls) 
                if (panel is SnapshotComparer) {
                    SnapshotComparer item = (SnapshotComparer)panel;
                    // The tree that raised the event is skipped, and only the other comparer is
                    // updated.
                    if (item.TreeView != sender) {
                        List<int> indexes = new List<int>();

                        TreeNode parent = e.Node;
                        while (parent.Parent != null) {
                            int index = parent.Parent.Nodes.IndexOf(parent);
                            if (index == ((DiffTreeNode)parent).DestIndex) 
                                index = ((DiffTreeNode)parent).SourceIndex;
                            else
                                index = ((DiffTreeNode)parent).DestIndex;
                            indexes.Add(index);
                            parent = parent.Parent;
                        }
                        indexes.Add(e.Node.TreeView.Nodes.IndexOf(parent));
                        parent = null;

                        if (item.TreeView.Nodes.Count > 0)
                        {
                            indexes.Reverse();
                            
                            foreach (int index in indexes) {
                                // A negative mapped index stops the mirroring with nothing
                                // selected in the other tree.
                                if (index >= 0) {
                                    if (parent == null && item.TreeView.Nodes.Count > index) {
                                        parent = item.TreeView.Nodes[index];
                                    } else if (parent.Nodes.Count > index) {
                                        parent = parent.Nodes[index];
                                    } else {
                                        // An index past the end of a node list means the path has
                                        // no match, so no node is selected.
                                        parent = null;
                                        break;
                                    }
                                } else {
                                    return;
                                }
                            }

                            // Selecting, expanding and scrolling bring the matched node into view
                            // in the other tree.
                            if (parent != null) {
                                parent.TreeView.SelectedNode = parent;
                                parent.Expand();
                                parent.EnsureVisible();
                            }
                        }
                    }
                }
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            // Clearing the pair as well makes the refresh fall back to the prompt with a count of
            // 0.
            snapshots.Clear();
            item1 = null;
            item2 = null;
            RefreshSnapshots();
        }

        private void compareButton_Click(object sender, EventArgs e)
        {
            ChooseSnapshots();
        }

        #endregion

        private void ChooseSnapshots()
        {
            using (ChooseSnapshots choose = new ChooseSnapshots(snapshots))
            {
                // Only OK replaces the pair and rebuilds the view; Cancel keeps the previous
                // comparison.
                if (choose.ShowDialog(this) == DialogResult.OK)
                {
                    item1 = choose.FirstSnapshot;
                    item2 = choose.SecondSnapshot;
                    RefreshSnapshots();
                }
            }
        }

        private void undockPanel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The comparison panel is handed to a modal window, which is disposed once it closes.
            using (ComparerContainer f = new ComparerContainer(mainPanel))
                f.ShowDialog(this);
        }
    }

    /// <summary>
    /// Immutable pairing of a name with a view state; ToString returns the name so that list
    /// controls show it.
    /// </summary>
    public class SnapshotItem
    {
        private ViewStateControl _mainViewState;
        private string _name;

        public SnapshotItem(string name,ViewStateControl mainViewState) {
            _name = name;
            _mainViewState = mainViewState;
        }

        public ViewStateControl MainViewState
        {
            get
            {
                return _mainViewState;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
