/*
 * Decodes the view state of the current page, or of each of its frames, and shows it as a tree.
 * SetDocument reads each document's raw view state through RawViewState.GetViewState and
 * deserializes it with ObjectStateFormatter. It then hands the object to PopulateViewState, which
 * dispatches by type to the Add...Node methods, and these call back into PopulateViewState. Each
 * of them returns true only if a leaf that passed _filter was added beneath it. That result lets
 * Pair, Triplet and DictionaryEntry nodes drop out when nothing inside them survives.
 */
using System;
using System.Collections.Generic;
using System.Text;
using mshtml;
using System.Windows.Forms;
using System.Web;
using System.Web.UI;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	public class Decoder : TabPageBase, INavigable
	{
		#region Fields (8) 

		private IHTMLDocument2 document;
		/// <summary>
		/// These are the leaf kinds that AddPrimitiveNode lets through; all three are on by
		/// default.
		/// </summary>
		private ViewStateFilters _filter = ViewStateFilters.Strings | ViewStateFilters.Booleans | ViewStateFilters.Numbers;
        private System.ComponentModel.IContainer components;
        private TreeView decodedTreeView;
        private ImageList imageList;

		#endregion Fields 

		#region Constructors (1) 

		public Decoder(AnalyzerToolBand toolBand) : base(toolBand)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#endregion Constructors 
		#region Methods (7) 

		// Public Methods (6) 

		public void ExpandSelectedNode()
		{
			if (decodedTreeView.SelectedNode != null)
				decodedTreeView.SelectedNode.ExpandAll();
		}

		public void CollapseSelectedNode()
		{
			if (decodedTreeView.SelectedNode != null)
				decodedTreeView.SelectedNode.Collapse();
		}

		public void SetDocument(IHTMLDocument2 document)
		{
			this.document = document;
			try
			{
				decodedTreeView.BeginUpdate();
				decodedTreeView.Nodes.Clear();
				// When the page has frames, only the frames' documents are decoded, not the outer
				// page. Each root is labelled by its frame position.
				if (document.frames.length > 0)
				{
					for (int i = 0; i < document.frames.length; i++)
					{
						// Skip frames that cannot be analyzed instead of failing
						try
						{
							object index = i;
							// The COM item method takes its index by reference, which is why the
							// index is boxed into a local first.
							IHTMLDocument2 doc = ((IHTMLWindow2) document.frames.item(ref index)).document; 
							AddDocumentViewState(doc, i);
						}
						catch (UnauthorizedAccessException)
						{
							// Iframes with different protocol cannot be accessed
						}
					}
				}
				else
					AddDocumentViewState(document, 0);
				// expand first node
				if (decodedTreeView.Nodes.Count > 0)
					decodedTreeView.Nodes[0].Expand();
			}
			finally
			{
				// This sits in finally so the tree resumes painting even when a frame or the outer
				// document throws.
				decodedTreeView.EndUpdate();
			}
		}

		private void AddDocumentViewState(IHTMLDocument2 document, int index)
		{
			string rawViewState = RawViewState.GetViewState((IHTMLDocument3) document);
			// A page without view state adds no root at all.
			if (rawViewState != null)
			{
				try
				{
					ObjectStateFormatter formatter = new ObjectStateFormatter();
					object obj = formatter.Deserialize(rawViewState);
					// The root is added before its contents, so it stays, empty or partly filled,
					// if decoding below it fails. Labels count from 1, so index 0 becomes "Frame
					// 1".
					TreeNode root = new TreeNode(String.Format("Frame {0}", index + 1), 7, 7);
					decodedTreeView.Nodes.Add(root);
					PopulateViewState(root, obj);
				}
				catch (Exception)
				{
					// Error while decoding view state
				}
			}
		}

		private bool PopulateViewState(TreeNode parent, object viewState)
		{
			if (viewState == null) 
				return false;
			Type objType = viewState.GetType();
			// Order matters here: string implements IEnumerable, so the primitive test must come
			// before the IEnumerable test, or strings would be split into characters.
			if (viewState is System.Web.UI.Triplet)
				return AddTripletNode(parent, (Triplet) viewState);
			else if (viewState is System.Web.UI.Pair)
				return AddPairNode(parent, (Pair) viewState);
			else if (objType.IsPrimitive || viewState is string || viewState is char)
				return AddPrimitiveNode(parent, viewState);
			else if (viewState is System.Collections.DictionaryEntry)
				return AddDictionaryEntryNode(parent, (System.Collections.DictionaryEntry) viewState);
			else if (viewState is System.Collections.IEnumerable)
				return AddEnumerableNode(parent, (System.Collections.IEnumerable) viewState);
			else
			{
				// Unrecognized types show their type name and are always attached. They return
				// false, so they cannot keep an otherwise empty container. A Pair of null and such
				// an object is dropped together with it.
				TreeNode node = new TreeNode(viewState.GetType().Name, 6, 6);
				node.Tag = viewState;
				parent.Nodes.Add(node);
				return false;
			}
		}

		private bool AddTripletNode(TreeNode parent, Triplet triplet)
		{
			TreeNode node = new TreeNode("Triplet", 0, 0);
			node.Tag = triplet;
			bool ok = PopulateViewState(node, triplet.First);
			// The call is written before "|| ok", so every member is visited even after an earlier
			// one has succeeded.
			ok = PopulateViewState(node, triplet.Second) || ok;
			ok = PopulateViewState(node, triplet.Third) || ok;
			if (ok)
				parent.Nodes.Add(node);
			return ok;
		}

		private bool AddViewStateBag(TreeNode parent, System.Collections.ArrayList list)
		{
			bool ok = false;
			for(int i=0; i<list.Count; i+=2)
				ok = AddPrimitiveNode(parent, list[i+1], ((System.Web.UI.IndexedString) list[i]).Value) || ok;
			return ok;
		}

		private bool AddEnumerableNode(TreeNode parent, System.Collections.IEnumerable enumerable)
		{
			// A state bag is stored as a plain ArrayList read in sets of two:
			// collection[0] = key1, collection[1] = value1, collection[2] = key2, collection[3] = value2
			if (enumerable is System.Collections.ArrayList)
			{
				System.Collections.ArrayList list = (System.Collections.ArrayList) enumerable;
				// For example, [IndexedString "Text", "Hi", IndexedString "Visible", true] becomes
				// two nodes directly under parent, "Text: Hi" and "Visible: True". An empty list
				// also qualifies, adds nothing and returns false.
				if (list.Count % 2 == 0)
				{
					bool matched = true;
					for(int i=0; i<list.Count; i+=2)
                        if (!(list[i] is System.Web.UI.IndexedString))
						{
							matched = false;
							break;
						}
					// If all 'keys' are IndexedString, we can assume we have a bag
					if (matched)
						return AddViewStateBag(parent, list);
				}
			}

			TreeNode node = new TreeNode("IEnumerable", 2, 2);
			node.Tag = enumerable;
			System.Collections.IEnumerator enumerator = enumerable.GetEnumerator();
			System.Collections.ICollection icollection = enumerable as System.Collections.ICollection;
			bool ok = false;
			// A collection of exactly one item is flattened: its child goes straight under parent,
			// and the IEnumerable node is never attached.
			while (enumerator.MoveNext())
			{
				// 20/02/2005: Aggiunta questa condizione per non visualizzare superfluo
				// <IEnumerable> quando c'è un solo item dentro la collection. La troppa 
				// attenzione ai dettagli arrabatta l'analisi. Capita spesso infatti che
				// vengano salvati metodi che ritornano StateBag e questi vengono visualizzati
				// con ArrayList/<IEnumerable>/<Pair>.
				if (icollection != null && icollection.Count == 1)
					ok = PopulateViewState(parent, enumerator.Current) || ok;
				else
					ok = PopulateViewState(node, enumerator.Current) || ok;
			}
			// Collections with more than one item, or with no known count, are attached even when
			// ok is false, unlike Pair and Triplet. An empty ICollection that is not an ArrayList
			// is dropped.
			if (icollection == null || icollection.Count > 1)
				parent.Nodes.Add(node);
			return ok;
		}

		private bool AddPairNode(TreeNode parent, Pair pair)
		{
			TreeNode node = new TreeNode("Pair", 1, 1);
			node.Tag = pair;
			bool ok = PopulateViewState(node, pair.First);
			ok = PopulateViewState(node, pair.Second) || ok;
			if (ok)
				parent.Nodes.Add(node);
			return ok;
		}

		private bool AddDictionaryEntryNode(TreeNode parent, System.Collections.DictionaryEntry entry)
		{
			// The node is labelled with the key's ToString and is attached only if the value
			// produced a visible node.
			TreeNode node = new TreeNode(entry.Key.ToString(), 2, 2);
			node.Tag = entry;
			bool ok = PopulateViewState(node, entry.Value);
			if (ok)
				parent.Nodes.Add(node);
			return ok;
		}

		private bool AddPrimitiveNode(TreeNode parent, object o)
		{
			return AddPrimitiveNode(parent, o, null);
		}

		/// <summary>
		/// Add a node
		/// </summary>
		private bool AddPrimitiveNode(TreeNode parent, object o, string key)
		{
			if (o == null) return false;
			TreeNode node = new TreeNode(o.ToString());
			node.Tag = o;
			// Filter string
			if (o is string || o is Char)
			{
				// A leaf that is filtered out is discarded and reports false, which can in turn
				// drop the containers above it.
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
			if (key != null) 
				node.Text = String.Format("{0}: {1}", key, node.Text);
			node.SelectedImageIndex = node.ImageIndex;
			parent.Nodes.Add(node);
			return true;
		}

		// Private Methods (1) 

		private void decodedTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Enables the tool band's navigation buttons only while a node is selected.
			ToolBand.NavigateButtons = decodedTreeView.SelectedNode != null;
		}

		#endregion Methods 
		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Decoder));
            this.decodedTreeView = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // decodedTreeView
            // 
            this.decodedTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.decodedTreeView.ImageIndex = 0;
            this.decodedTreeView.ImageList = this.imageList;
            this.decodedTreeView.Location = new System.Drawing.Point(0, 0);
            this.decodedTreeView.Name = "decodedTreeView";
            this.decodedTreeView.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.decodedTreeView.SelectedImageIndex = 0;
            this.decodedTreeView.Size = new System.Drawing.Size(504, 162);
            this.decodedTreeView.TabIndex = 3;
            this.decodedTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.decodedTreeView_AfterSelect);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "");
            this.imageList.Images.SetKeyName(3, "");
            this.imageList.Images.SetKeyName(4, "");
            this.imageList.Images.SetKeyName(5, "");
            this.imageList.Images.SetKeyName(6, "");
            this.imageList.Images.SetKeyName(7, "");
            // 
            // Decoder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.decodedTreeView);
            this.Name = "Decoder";
            this.Size = new System.Drawing.Size(504, 162);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
