/*
 * Shows a parsed ASP.NET view-state hierarchy as a tree and links its nodes to the page loaded in
 * the browser. A ViewStateReceived event rebuilds the tree. Each control gets its ViewState,
 * ControlState and child controls, and controls with events are also listed under a separate
 * "Events" root. Selecting a control node highlights its element in the live document.
 * Double-click raises ShowSource and runs a zoom pulse on the Timer, while FindNew/FindNext walk
 * the control nodes. Shared state is the highlighted element, the current root control used for
 * snapshots, the search history and a cache of type icons.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using mshtml;
using System.Globalization;
using Sylavel.ViewStateAnalyzer.WebProfiler;
using UserControl = System.Windows.Forms.UserControl;
using Control = System.Windows.Forms.Control;
using TreeView = System.Windows.Forms.TreeView;
using TreeNode = System.Windows.Forms.TreeNode;
using Panel = System.Windows.Forms.Panel;
using Button = System.Windows.Forms.Button;
using Image = System.Drawing.Image;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{ 
	public class Analyzer : UserControl, INavigable, ISearchable 
	{
		public static Color YellowColor = Color.FromArgb(253, 251, 170);
		public static Color GreenColor = Color.FromArgb(102, 155, 23);
		public static Color RedColor = Color.Red;
		public static Color GrayColor = Color.DarkGray;

		/// <summary>
		/// Image index returned by GetImageIndex when the type is null or has no usable embedded
		/// bitmap.
		/// </summary>
		private const int unknownTypeIndex = 8;

		// Variabili di funzionamento
		ViewStateFilters _filter = ViewStateFilters.Strings | ViewStateFilters.Booleans | ViewStateFilters.Numbers;
		/// <summary>
		/// Cache from Type to the index of the image that GetImageIndex added to imageList for it.
		/// Only successful loads are stored.
		/// </summary>
		private Hashtable imageTypesIndex = new Hashtable();
		/// <summary>
		/// Nodes already returned by FindNew/FindNext, which Find skips so that each FindNext moves
		/// on to a new match.
		/// </summary>
		private ArrayList lastSearchNodes = new ArrayList();

		private IContainer components;
        private TreeView stateTreeView;
        private ImageList imageList;
        private System.Windows.Forms.Timer zoomTimer;
        private ToolTip toolTip;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem focusOnToolStripMenuItem;
        private ToolStripMenuItem viewHtmlSourceToolStripMenuItem;
        private Panel panel1;
        private Button snapshotButton;
        private AnalyzerToolBand _toolBand;

        #region Costruttori e gestione dispose
        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if ( components != null ) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Analyzer));
            this.stateTreeView = new System.Windows.Forms.TreeView();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.focusOnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewHtmlSourceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.zoomTimer = new System.Windows.Forms.Timer(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.snapshotButton = new System.Windows.Forms.Button();
            this.contextMenuStrip.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // stateTreeView
            // 
            this.stateTreeView.ContextMenuStrip = this.contextMenuStrip;
            this.stateTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.stateTreeView.HideSelection = false;
            this.stateTreeView.ImageIndex = 0;
            this.stateTreeView.ImageList = this.imageList;
            this.stateTreeView.Location = new System.Drawing.Point(0, 0);
            this.stateTreeView.Name = "stateTreeView";
            this.stateTreeView.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.stateTreeView.SelectedImageIndex = 0;
            this.stateTreeView.Size = new System.Drawing.Size(503, 140);
            this.stateTreeView.TabIndex = 2;
            this.stateTreeView.Enter += new System.EventHandler(this.stateTreeView_Enter);
            this.stateTreeView.NodeMouseHover += new System.Windows.Forms.TreeNodeMouseHoverEventHandler(this.StateTreeView_NodeMouseHover);
            this.stateTreeView.DoubleClick += new System.EventHandler(this.StateTreeView_DoubleClick);
            this.stateTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.StateTreeView_AfterSelect);
            this.stateTreeView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.StateTreeView_KeyUp);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.focusOnToolStripMenuItem,
            this.viewHtmlSourceToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStrip.Size = new System.Drawing.Size(166, 48);
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // focusOnToolStripMenuItem
            // 
            this.focusOnToolStripMenuItem.Name = "focusOnToolStripMenuItem";
            this.focusOnToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.focusOnToolStripMenuItem.Text = "&Focus on";
            this.focusOnToolStripMenuItem.Click += new System.EventHandler(this.focusOnToolStripMenuItem_Click);
            // 
            // viewHtmlSourceToolStripMenuItem
            // 
            this.viewHtmlSourceToolStripMenuItem.Name = "viewHtmlSourceToolStripMenuItem";
            this.viewHtmlSourceToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.viewHtmlSourceToolStripMenuItem.Text = "&View html source";
            this.viewHtmlSourceToolStripMenuItem.Click += new System.EventHandler(this.viewHtmlSourceToolStripMenuItem_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "Triplet2.png");
            this.imageList.Images.SetKeyName(1, "Pair2.png");
            this.imageList.Images.SetKeyName(2, "Arrary2.png");
            this.imageList.Images.SetKeyName(3, "string2.png");
            this.imageList.Images.SetKeyName(4, "bool2.png");
            this.imageList.Images.SetKeyName(5, "number2.png");
            this.imageList.Images.SetKeyName(6, "unknow2.png");
            this.imageList.Images.SetKeyName(7, "Table 1.ico");
            this.imageList.Images.SetKeyName(8, "Folder Blue.ico");
            this.imageList.Images.SetKeyName(9, "Anchor.ico");
            this.imageList.Images.SetKeyName(10, "events.png");
            this.imageList.Images.SetKeyName(11, "method.png");
            this.imageList.Images.SetKeyName(12, "class.png");
            this.imageList.Images.SetKeyName(13, "Favourites.ico");
            // 
            // zoomTimer
            // 
            this.zoomTimer.Interval = 50;
            this.zoomTimer.Tick += new System.EventHandler(this.ZoomTimer_Tick);
            // 
            // toolTip
            // 
            this.toolTip.ShowAlways = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.snapshotButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 140);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(503, 27);
            this.panel1.TabIndex = 3;
            // 
            // snapshotButton
            // 
            this.snapshotButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.snapshotButton.Enabled = false;
            this.snapshotButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.snapshotButton.Location = new System.Drawing.Point(164, 3);
            this.snapshotButton.Name = "snapshotButton";
            this.snapshotButton.Size = new System.Drawing.Size(175, 23);
            this.snapshotButton.TabIndex = 0;
            this.snapshotButton.Text = "&Take a snapshot";
            this.snapshotButton.UseVisualStyleBackColor = true;
            this.snapshotButton.Click += new System.EventHandler(this.snapshotButton_Click);
            // 
            // Analyzer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.stateTreeView);
            this.Controls.Add(this.panel1);
            this.Name = "Analyzer";
            this.Size = new System.Drawing.Size(503, 167);
            this.contextMenuStrip.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		public Analyzer(AnalyzerToolBand toolBand) 
		{
			_toolBand = toolBand;
			InitializeComponent();
		}
		#endregion

		private AnalyzerToolBand ToolBand
		{
			get { return _toolBand; }
		}

		/// <summary>
		/// Entry point for incoming view state. Null arguments or a missing root control leave the
		/// current tree untouched.
		/// </summary>
		internal void Comunicator_ViewStateReceived(object s, ViewStateReceivedEventArgs e)
		{
			if (e == null || e.MainViewStateControl == null)
				return;

			// Raised off the UI thread, the handler re-enters itself through Invoke, which blocks
			// until the tree has been rebuilt on the control's thread.
			if (InvokeRequired)
			{
				Invoke(new ViewStateReceivedEventHandler(Comunicator_ViewStateReceived), new object[]{s, e});
				return;
			}

			PopulateStateTreeView(e);
		}

		/// <summary>
		/// Rebuilds the whole tree from scratch. BeginUpdate/EndUpdate and the cursor reset sit in
		/// try/finally, so the tree repaints and the cursor returns to normal even if population
		/// throws.
		/// </summary>
		private void PopulateStateTreeView(ViewStateReceivedEventArgs ve)
		{
			Cursor.Current = Cursors.WaitCursor;
			try 
			{
				// Kept for snapshotButton_Click, which hands this root control to the tool band.
				lastViewState = ve.MainViewStateControl;
				stateTreeView.BeginUpdate();
				stateTreeView.Nodes.Clear();
				// Add base node
				TreeNode parent = new TreeNode(ve.RequestUrl, 7, 7);
				// Load all viewstate
				PopulateViewState(parent, ve.MainViewStateControl);
				// Add main node
				stateTreeView.Nodes.Add(parent);
				// Espand all
				parent.Expand();
				// PopulateViewState builds the request node before it is added, so the first
				// AddControlEvents call has already inserted "Events" at index 0. The request node
				// therefore ends up last, and this expands the Events root.
				if (stateTreeView.Nodes.Count > 1)
					stateTreeView.Nodes[0].Expand();
				// Enable button
				snapshotButton.Enabled = true;
			}
			finally
			{
				stateTreeView.EndUpdate();
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Builds the node for one control and recurses into its children before attaching the node
		/// to parent. It then lists the control's events under the Events root, so child controls
		/// are listed before their parent.
		/// </summary>
		private void PopulateViewState(TreeNode parent, ViewStateControl vsControl)
		{
			// Create node
			TreeNode node = new TreeNode();
			node.Text = string.Format("{0}: {1}", vsControl.Id, vsControl.ControlTypeLoaded != null ? vsControl.ControlTypeLoaded.Name : "Unknown type");
			node.ImageIndex = GetImageIndex(vsControl.ControlTypeLoaded);
			node.SelectedImageIndex = node.ImageIndex;
			// Save viewstate as tag
			node.Tag = vsControl;
			// Se il controllo non è visibile e non ha il viewstate lo coloro di grigio
			if (!vsControl.EnableViewState || vsControl.HasParentControlWithViewStateDisabled)
				node.ForeColor = GrayColor;

			// Analize viewstate
			object v = vsControl.ToViewState();
			// The boolean from PopulateValue is ignored here, so the ViewState container is added
			// even when filters hide every value in it.
			if (v != null) 
			{
				TreeNode viewStateNode = new TreeNode("ViewState");
				node.Nodes.Add(viewStateNode);
				viewStateNode.ImageIndex = 13;
				viewStateNode.SelectedImageIndex = viewStateNode.ImageIndex;
				PopulateValue(viewStateNode, v);
			}
			// Analize controlstate
			object c = vsControl.ToControlState();
			if (c != null)
			{
				TreeNode controlStateNode = new TreeNode("ControlState");
				node.Nodes.Add(controlStateNode);
				controlStateNode.ImageIndex = 13;
				controlStateNode.SelectedImageIndex = controlStateNode.ImageIndex;
				PopulateValue(controlStateNode, c);
			}
			// Propago all'eventuale figlio
			TreeNode controlsNode = new TreeNode("Controls", 9, 9);
			// Gets a Tag even though it is not a ViewStateControl, so selecting it counts as a
			// tagged node in StateTreeView_AfterSelect.
			controlsNode.Tag = vsControl.VsControls;
			foreach(ViewStateControl c1 in vsControl.VsControls)
			{
				PopulateViewState(controlsNode, c1);
			}
			// Controls without children get no empty "Controls" node.
			if (controlsNode.Nodes.Count > 0)
				node.Nodes.Add(controlsNode);

			// Add node
			parent.Nodes.Add(node);

			// Events
			AddControlEvents(vsControl);
		}

		/// <summary>
		/// Adds one entry per control with non-null Events under the first root node, with one
		/// child per event and one grandchild per handler. An event with null Handlers shows "0
		/// handlers".
		/// </summary>
		private void AddControlEvents(ViewStateControl vsControl)
		{
			// Only the first call on an empty tree creates the Events root. PopulateStateTreeView
			// clears the tree beforehand, so every later call finds it at index 0.
			if (stateTreeView.Nodes.Count == 0)
			{
				TreeNode eventsNode = stateTreeView.Nodes.Add("Events");
				eventsNode.ImageIndex = 7;
				eventsNode.SelectedImageIndex = 7;
			}

			if (vsControl.Events == null)
				return;

			TreeNode node = stateTreeView.Nodes[0].Nodes.Add(string.Format("{0}: {1}", vsControl.Id, vsControl.ControlTypeLoaded != null ? vsControl.ControlTypeLoaded.Name : "Unknown type"));
			node.ImageIndex = GetImageIndex(vsControl.ControlTypeLoaded);
			node.SelectedImageIndex = node.ImageIndex;
			node.Tag = vsControl;
			foreach(EventAnalyze e in vsControl.Events)
			{
				TreeNode n1 = node.Nodes.Add(string.Format("{0}: {1} handlers", e.EventName, e.Handlers != null ? e.Handlers.Length : 0));
				n1.Tag = e;
				n1.ImageIndex = 10;
				n1.SelectedImageIndex = 10;
				
				if (e.Handlers != null) 
				{
					foreach(VSAEventHandler h in e.Handlers)
					{
						TreeNode n2 = n1.Nodes.Add(string.Format("{0}: {1}", h.MethodName, h.TypeLoaded != null ? h.TypeLoaded.Name : h.Type));
						n2.ImageIndex = 11;
						n2.SelectedImageIndex = n2.ImageIndex;
						n2.Tag = h;
					}
				}
			}
		}

		private bool PopulateValue(TreeNode parent, object viewState) 
		{
			return PopulateValue(parent, viewState, null);
		}

		/// <summary>
		/// Dispatches a view-state value to the right node builder. The result is true only when at
		/// least one primitive passed the filter somewhere below, and Triplet and Pair use that to
		/// decide whether to show themselves.
		/// </summary>
		private bool PopulateValue(TreeNode parent, object viewState, string key) 
		{
			if (viewState == null)
				return false;

			Type t = viewState.GetType();

            if (viewState is Triplet)
                return AddTripletNode(parent, (Triplet)viewState, key);

			if (viewState is Pair)
				return AddPairNode(parent, (Pair)viewState, key);

			// Must come before the IEnumerable test, because a string is also enumerable and would
			// otherwise be split into characters.
			if (t.IsPrimitive || viewState is string || viewState is char)
				return AddPrimitiveNode(parent, viewState, key);

			if (viewState is IEnumerable)
				return AddEnumerableNode(parent, (IEnumerable)viewState, key);

			// Fallback for any other type: the node shows the type name, or the value's own text
			// for Color, DateTime, enums and Unit.
			TreeNode no = new TreeNode(t.Name, 6, 6);
			if (viewState is System.Drawing.Color || viewState is System.DateTime || t.IsEnum || viewState is Unit)
				no.Text = viewState.ToString();
			FormatNodeText(no, key);
			no.Tag = viewState;
			parent.Nodes.Add(no);
            // Returns false, so these leaves do not by themselves keep a Triplet or Pair container
            // visible.
            return false;
		}

		/// <summary>
		/// Aggiunge il prefisso della chiave
		/// </summary>
		private void FormatNodeText(TreeNode node, string key) 
		{
			// For example, key "Text" and node text "Hello" give "Text: Hello".
			if (key != null)
				node.Text = string.Format("{0}: {1}", key, node.Text);
		}

		/// <summary>
		/// The node is attached only if one of its three members produced a visible primitive, so a
		/// Triplet of nulls or filtered values disappears.
		/// </summary>
		private bool AddTripletNode(TreeNode parent, Triplet triplet, string key) 
		{
			TreeNode node = new TreeNode("Triplet", 0, 0);
			node.ForeColor = parent.ForeColor;
			FormatNodeText(node, key);
			node.Tag = triplet;
			bool b = PopulateValue(node, triplet.First);
			b |= PopulateValue(node, triplet.Second);
			b |= PopulateValue(node, triplet.Third);
			if (b)
				parent.Nodes.Add(node);
			return b;
		}
		
		#region AddPairNode
		private bool AddPairNode(TreeNode parent, Pair pair, string key) 
		{
			TreeNode node = new TreeNode("Pair", 1, 1);
			node.ForeColor = parent.ForeColor;
			FormatNodeText(node, key);
			node.Tag = pair;
			bool b = PopulateValue(node, pair.First);
			b |= PopulateValue(node, pair.Second);
			if (b) 
				parent.Nodes.Add(node);
			return b;
		}
		#endregion

		#region AddViewStateBag
		/// <summary>
		/// Treats the list as alternating key/value entries: i is bumped inside the body as well as
		/// by the loop, so it visits 0, 2, 4 and so on. For [k1, v1, k2, v2] it adds v1 labelled k1
		/// and v2 labelled k2 directly under parent. An even count is required and is checked by
		/// the caller.
		/// </summary>
		private bool AddViewStateBag(TreeNode parent, ArrayList list) 
		{
			bool b = false;
			for(int i = 0; i < list.Count; i++) 
			{
				b |= PopulateValue(parent, list[i + 1], ((IndexedString)list[i]).Value);
				i++;
			}
			return b;
		}
		#endregion

		private bool AddEnumerableNode(TreeNode parent, IEnumerable enumerable, string key) 
		{
			if (enumerable is ArrayList) 
			{
				ArrayList list = (ArrayList)enumerable;
				// Only an even-length ArrayList whose every even slot holds an IndexedString is
				// shown as a key/value bag instead of a list.
				if (list.Count % 2 == 0) 
				{
					bool ok = true;
					for(int i = 0; i < list.Count; i += 2) 
					{
						if (!(list[i] is IndexedString)) 
						{
							ok = false;
							break;
						}
					}
					if (ok) 
					{
						return AddViewStateBag(parent, list);
					}
				}
			}
			TreeNode node = new TreeNode("IEnumerable", 2, 2);
			node.ForeColor = parent.ForeColor;
			FormatNodeText(node, key);
			node.Tag = enumerable;
			IEnumerator e = enumerable.GetEnumerator();
			ICollection c = enumerable as ICollection;
			bool b = false;
			while(e.MoveNext()) 
			{
				// A collection with exactly one element gets no container: its element is placed
				// straight under parent.
				if (c != null && c.Count == 1) 
				{
					b |= PopulateValue(parent, e.Current);
				}
				else 
				{
					b |= PopulateValue(node, e.Current);
				}
			}
			// The container is attached for non-collections and for collections of two or more.
			// Empty and single-element collections leave it out.
			if (c == null || c.Count > 1)
				parent.Nodes.Add(node);
			return b;
		}

		/// <summary>
		/// Adds a leaf for a string, char, bool or other primitive unless _filter excludes its
		/// kind, in which case nothing is added and false is returned.
		/// </summary>
		private bool AddPrimitiveNode(TreeNode parent, object o, string key) 
		{
			if (o == null)
				return false;

			TreeNode node = new TreeNode(o.ToString());
			node.ForeColor = parent.ForeColor;
			node.Tag = o;
			if (o is string || o is char) 
			{
				// Each kind is checked against its own flag; any primitive that is not a string,
				// char or bool falls into the Numbers case.
				if ((_filter & ViewStateFilters.Strings) != ViewStateFilters.Strings)
					return false;

				node.ImageIndex = 3;
			}
			else if (o is bool) 
			{
				if ((_filter & ViewStateFilters.Booleans) != ViewStateFilters.Booleans)
					return false;

				node.ImageIndex = 4;
			}
			else 
			{
				if ((_filter & ViewStateFilters.Numbers) != ViewStateFilters.Numbers)
					return false;

				node.ImageIndex = 5;
			}
			node.SelectedImageIndex = node.ImageIndex;
			FormatNodeText(node, key);
			parent.Nodes.Add(node);
			return true;
		}

		#region INavigable e ISearchable
		public void SetDocument(IHTMLDocument2 document)
		{
			lastSearchNodes.Clear();
			lastResearch = null;
		}

		public void ExpandSelectedNode() 
		{
			if (stateTreeView.SelectedNode != null)
				stateTreeView.SelectedNode.ExpandAll();
		}

		public void CollapseSelectedNode() 
		{
			if (stateTreeView.SelectedNode != null)
				stateTreeView.SelectedNode.Collapse();
		}
		#endregion

		/// <summary>
		/// Looks for a bitmap embedded in the type's own assembly under the type's full name plus
		/// ".bmp" and adds it to imageList with magenta as the transparent colour. A missing stream
		/// or any exception returns unknownTypeIndex without caching, so the load is tried again
		/// next time.
		/// </summary>
		private int GetImageIndex(System.Type t) 
		{
			if (t == null)
				return unknownTypeIndex;

			if (imageTypesIndex.ContainsKey(t)) 
			{
				return (int)imageTypesIndex[t];
			}

			try 
			{
				using(Stream stream = t.Assembly.GetManifestResourceStream(t.FullName + ".bmp")) 
				{
					if (stream == null)
						return unknownTypeIndex;

					Image img = Image.FromStream(stream);
					int i = imageList.Images.Add(img, Color.Magenta);
					imageTypesIndex.Add(t, i);
					return i;
				}
			}
			catch(Exception) 
			{
				return unknownTypeIndex;
			}
		}

		#region Toolband manage
		/// <summary>
		/// Turning off also clears the tree's tooltip. The navigation buttons on the tool band
		/// follow the flag either way.
		/// </summary>
		private void EnableItem(bool enabled)
		{
			if (!enabled)
				toolTip.SetToolTip(stateTreeView, string.Empty);

			ToolBand.NavigateButtons = enabled;
		}
		#endregion

		#region Search methods
		/// <summary>
		/// Depth-first, post-order search. Children are tried before the node itself, so the
		/// deepest match is reported first. Only nodes tagged with a ViewStateControl and not
		/// already in lastSearchNodes can match. A match is also selected, which triggers the HTML
		/// highlight.
		/// </summary>
		private TreeNode Find(Research research, TreeNode node)
		{
			for (int i = 0; i < node.Nodes.Count; i++)
			{
				TreeNode node1 = Find(research, node.Nodes[i]);
				if (node1 != null)
					return node1;
			}

			if (node.Tag is ViewStateControl)
			{
				ViewStateControl control = (ViewStateControl) node.Tag;
				if (lastSearchNodes.Contains(node))
					return null;

				if (research.SearchType == SearchTypes.ByID && CompareString(control.Id, research))
				{
					this.SelectStateNode(node);
					return node;
				}
				else if (research.SearchType == SearchTypes.ByTagName)
				{
					// Tag-name search looks only at the direct children of the wrapper element,
					// which are the top-level elements of the control's Html.
					IHTMLElement elem = this.GetVSControlElement(control);
					if (elem != null)
					{
						IHTMLElementCollection col = (IHTMLElementCollection) elem.children;
						foreach (IHTMLElement child in col)
						{
							if (CompareString(child.tagName, research))
							{
								this.SelectStateNode(node);
								return node;
							}
						}
					}
				}
				else if (research.SearchType == SearchTypes.FreeText)
				{
					if (control.Html != null)
					{
						// Free-text search is a case-insensitive, culture-aware substring search
						// in the control's raw Html.
						int index = CultureInfo.CurrentCulture.CompareInfo.IndexOf(control.Html, research.Pattern, CompareOptions.IgnoreCase);
						if ( index >= 0)
						{
							this.SelectStateNode(node);
							return node;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Parses the control's Html once into a detached div created by the tool band's document
		/// and stores it on the control for later calls. Null is returned when there is no document
		/// or no Html.
		/// </summary>
		public IHTMLElement GetVSControlElement(ViewStateControl vsControl)
		{
			if (ToolBand.Document == null)
				return null;

			IHTMLElement elem;

			if (vsControl.HtmlElement == null)
			{
				elem = ToolBand.Document.createElement("div");
				if (vsControl.Html == null)
					return null;

				elem.innerHTML = vsControl.Html;
				vsControl.HtmlElement = elem;
			}
			else
				elem = (IHTMLElement) vsControl.HtmlElement; // It's faster

			return elem;
		}

		private void SelectStateNode(TreeNode n)
		{
			stateTreeView.SelectedNode = n;
			n.EnsureVisible();
		}

		/// <summary>
		/// Case-insensitive substring test. For example, id "ctl00_Grid" with pattern "grid"
		/// matches; a null on either side never matches.
		/// </summary>
		private bool CompareString(string id1, Research r)
		{
			if (id1 != null && r.Pattern != null)
			{
				if (id1.ToLower().IndexOf(r.Pattern.ToLower()) >= 0)
					return true;
			}
			return false;
		}

		private Research lastResearch;
		/// <summary>
		/// Does nothing until FindNew has found a first match. It reuses lastResearch and adds each
		/// new hit to lastSearchNodes.
		/// </summary>
		public void FindNext()
		{
			if (lastSearchNodes.Count > 0 && stateTreeView.Nodes.Count > 0)
			{
				// Starts at the last root node, which is the request node, so the duplicate
				// control nodes under "Events" are never searched.
				TreeNode ctrl = this.Find(lastResearch, stateTreeView.Nodes[stateTreeView.Nodes.Count - 1]);
				if (ctrl == null)
				{
					ToolBand.ShowInfo("No others match found");
					return;
				}
				lastSearchNodes.Add(ctrl);
			}
		}

		/// <summary>
		/// Starts a new search by forgetting earlier hits. If nothing matches, lastSearchNodes
		/// stays empty and FindNext will do nothing.
		/// </summary>
		public void FindNew(Research research)
		{
			lastResearch = research;
			lastSearchNodes.Clear();
			TreeNode node = null;
			if (stateTreeView.Nodes.Count > 0)
				node = this.Find(research, stateTreeView.Nodes[stateTreeView.Nodes.Count - 1]);
			if (node == null)
			{
				ToolBand.ShowInfo("No match found");
				return;
			}

			lastSearchNodes.Add(node);
		}
		#endregion

		private void StateTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			this.OnEnter(EventArgs.Empty); // Who knows... :D

			// Pulisco l'elemento precendente
			if (lastSelectedElement != null)
			{
				// Clearing the inline runtime style removes the highlight from the element
				// selected before.
				lastSelectedElement.runtimeStyle.cssText = null;
				lastSelectedElement = null;
			}

			// Untagged nodes such as the "ViewState" or "ControlState" labels turn the navigation
			// buttons off.
			if (e.Node == null || e.Node.Tag == null)
			{
				EnableItem(false);
				return;
			}

			EnableItem(true);


			// Highlight nell'html
			ViewStateControl vsControl = e.Node.Tag as ViewStateControl;
			if (vsControl != null && vsControl.Html != null)
			{
				IHTMLDocument2 doc = ToolBand.Document;

				if (doc != null)
				{
					// The live page element is looked up by ClientId, not through the detached
					// element used for searching.
					IHTMLElement2 elem = ((IHTMLDocument3)doc).getElementById(vsControl.ClientId) as IHTMLElement2;

					if (elem != null)
					{
						lastSelectedElement = elem;

						// Highlights with the current system colours and scrolls the element into
						// view, aligned to the bottom of the window.
						elem.runtimeStyle.cssText = string.Format("border: 1px dotted {0}; background-color: {1}; color: {2}", ColorTranslator.ToHtml(SystemColors.ActiveBorder), ColorTranslator.ToHtml(SystemColors.ActiveCaption), ColorTranslator.ToHtml(SystemColors.ActiveCaptionText));

						((IHTMLElement)elem).scrollIntoView(false);
					}
				}
			}
		}

		#region Focus on item
		/// <summary>
		/// Element currently highlighted in the page. AfterSelect sets and clears it, and the zoom
		/// pulse and the Focus on menu depend on it.
		/// </summary>
		private IHTMLElement2 lastSelectedElement;
		private ShowSourceEventHandler showSource;
		
		/// <summary>
		/// Subscription changes take a lock on this instance.
		/// </summary>
		public event ShowSourceEventHandler ShowSource
		{
			add { lock (this) { showSource += value; } }
			remove { lock (this) { showSource -= value; } }
		}

		/// <summary>
		/// Each 50 ms tick steps the highlighted element's zoom by 0.1. An unreadable zoom restarts
		/// at 1. The Tag is null while growing and set once zoom passes 1.3, after which zoom
		/// shrinks. Below 1 the timer stops and zoom goes back to "normal", giving one
		/// grow-and-shrink pulse per start.
		/// </summary>
		private void ZoomTimer_Tick(object sender, EventArgs e)
		{
			if (lastSelectedElement != null)
			{
				IHTMLStyle3 style = (IHTMLStyle3) lastSelectedElement.runtimeStyle;
				float actualZoom = 1f;
				if (style.zoom != null && float.TryParse(style.zoom.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out actualZoom))
				{
					if (zoomTimer.Tag == null)
						actualZoom += 0.1f;
					else
						actualZoom -= 0.1f;
				}
				else
					actualZoom = 1f;

				style.zoom = actualZoom;

				if (actualZoom > 1.3f)
				{
					zoomTimer.Tag = new object();
				}
				else if (actualZoom < 1f)
				{
					zoomTimer.Tag = null;
					zoomTimer.Enabled = false;
					style.zoom = "normal";
				}
			}
		}

		private void StateTreeView_DoubleClick(object sender, EventArgs e)
		{
			this.ShowElementSource();
			this.FocusElement();
		}		

		private void ShowElementSource()
		{
			// Stampa il codice sorgente HTML
			if (stateTreeView.SelectedNode != null)
			{
				ViewStateControl vsControl = stateTreeView.SelectedNode.Tag as ViewStateControl;
				if (vsControl != null && !string.IsNullOrEmpty(vsControl.Html))
				{
					// Passes the control's start and end indexes to subscribers. Nothing is raised
					// for controls without Html.
					OnShowSource(new ShowSourceEventArgs(vsControl.HtmlStartIndex, vsControl.HtmlEndIndex));
				}
			}
		}

		/// <summary>
		/// Starts the zoom pulse only if AfterSelect found the control's element in the page.
		/// </summary>
		private void FocusElement()
		{
			if (lastSelectedElement != null)
				zoomTimer.Enabled = true;
		}

		protected virtual void OnShowSource(ShowSourceEventArgs e)
		{
			if (showSource != null)
				showSource(this, e);
		}
		#endregion

		private void StateTreeView_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
		{
			ViewStateControl vsControl = e.Node.Tag as ViewStateControl;
			if (vsControl != null && vsControl.Html != null)
			{
				// The tooltip shows at most the first 250 characters of the control's Html,
				// followed by a hint.
				string name = vsControl.Html.Substring(0, Math.Min(vsControl.Html.Length, 250));
				name += "\r\n[Double click to zoom]";
				toolTip.SetToolTip(stateTreeView, name);
			}
			else
			{
				toolTip.SetToolTip(stateTreeView, string.Empty);
			}
		}

		private void StateTreeView_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F3 && e.Control)
				FindNext();
		}

		private void stateTreeView_Enter(object sender, EventArgs e)
		{
			this.ToolBand.ChangeToolbandFocus(true);
		}

		private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			// The node under the mouse is selected first, so AfterSelect updates
			// lastSelectedElement before the menu items are enabled from it.
			TreeNode node = stateTreeView.GetNodeAt(stateTreeView.PointToClient(Control.MousePosition));
			if (node != null)
				stateTreeView.SelectedNode = node;

			viewHtmlSourceToolStripMenuItem.Enabled = stateTreeView.SelectedNode != null && stateTreeView.SelectedNode.Tag is ViewStateControl && !string.IsNullOrEmpty(((ViewStateControl) stateTreeView.SelectedNode.Tag).Html);
			focusOnToolStripMenuItem.Enabled = viewHtmlSourceToolStripMenuItem.Enabled && lastSelectedElement != null;
		}

		private void focusOnToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.FocusElement();
		}

		private void viewHtmlSourceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.ShowElementSource();
		}

		private void snapshotButton_Click(object sender, EventArgs e)
		{
			if (lastViewState != null)
			{
				using (SnapshotName dialog = new SnapshotName())
				{
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						ToolBand.AddSnapshot(dialog.SnapshotNameChosen, lastViewState);
						// Disabled after a snapshot is taken. PopulateStateTreeView re-enables it
						// when new view state arrives, and cancelling the dialog leaves it
						// enabled.
						snapshotButton.Enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Root control of the tree currently shown, set by PopulateStateTreeView.
		/// </summary>
		private ViewStateControl lastViewState;
    }
}
