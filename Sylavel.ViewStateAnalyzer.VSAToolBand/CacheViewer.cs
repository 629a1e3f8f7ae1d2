/*
 * Shows a list of cache entries delivered in CacheReceivedEventArgs, grouped into public and
 * private entries, and passes the tool band a request to view or delete the selected entry.
 * Comunicator_CacheReceived can be called off the UI thread, so it moves itself onto that thread
 * before PopulateItems rebuilds the list. Each item keeps its CacheEntry in Tag. ViewValue and the
 * delete handler read that entry back to build the text they hand to ToolBand.Navigate.
 */
using System;
using System.Collections.Generic;
using Sylavel.ViewStateAnalyzer.WebProfiler;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	public class CacheViewer : TabPageBase
	{
		#region Fields (11) 

		/// <summary>
		/// The standard "g" format is the short date plus the short time in the current culture.
		/// </summary>
		private const string dateFormat = "g";
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ColumnHeader columnValue;
		private System.Windows.Forms.ColumnHeader columnState;
		private System.Windows.Forms.ColumnHeader columnCreated;
		private System.Windows.Forms.ColumnHeader columnLastUsage;
		private System.Windows.Forms.ColumnHeader columnExpires;
		private System.Windows.Forms.ColumnHeader columnKey;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuViewValue;
		private System.Windows.Forms.ToolStripMenuItem toolStripDeleteKey;
		
		#endregion Fields 

		#region Constructors (2) 

		/// <summary>
		/// The parameterless form passes null as the tool band.
		/// </summary>
		public CacheViewer() : this(null) {}

		public CacheViewer(AnalyzerToolBand toolBand) : base(toolBand)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#endregion Constructors 

		#region Methods (8) 

		// Private Methods (7) 

		internal  void Comunicator_CacheReceived(object s, CacheReceivedEventArgs e)
		{
			if (InvokeRequired)
			{
				// Invoke blocks until the handler has run again on the thread that owns the
				// control, so the list is only ever touched from that thread.
				Invoke(new CacheReceivedEventHandler(Comunicator_CacheReceived), new object[] {s, e});
				return;
			}
			PopulateItems(e);
		}


		private void PopulateItems(CacheReceivedEventArgs e)
		{
			listView.BeginUpdate();
			// The list is rebuilt from scratch on every delivery, so entries that have left the
			// cache disappear from it.
			listView.Items.Clear();
			for (int i = 0; i < e.Cache.Count; i++)
			{
				CacheEntry entry = e.Cache[i];
				ListViewItem item = new ListViewItem();
				item.Text = entry.Key;
				// These group names must match the names set in InitializeComponent.
				if (entry.IsPublic)
					item.Group = listView.Groups["listViewGroupPublic"];
				else
					item.Group = listView.Groups["listViewGroupPrivate"];
				// Sub-items are added in column order: Value, State, Created, Last usage, Expires.
				// The key is the item's own text.
				item.SubItems.Add(entry.StringValue);
				item.SubItems.Add(entry.State);
				// Times arrive in UTC and are shown in local time.
				item.SubItems.Add(entry.UtcCreated.ToLocalTime().ToString(dateFormat));
				item.SubItems.Add(entry.UtcLastUsageUpdate.ToLocalTime().ToString(dateFormat));
				item.SubItems.Add(entry.UtcExpires.ToLocalTime().ToString(dateFormat));
				item.ToolTipText = item.Text;
				item.Tag = entry;
				listView.Items.Add(item);			
			}
			listView.EndUpdate();
		}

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
			System.Windows.Forms.ListViewGroup listViewGroup3 = new System.Windows.Forms.ListViewGroup("Public", System.Windows.Forms.HorizontalAlignment.Left);
			System.Windows.Forms.ListViewGroup listViewGroup4 = new System.Windows.Forms.ListViewGroup("Private", System.Windows.Forms.HorizontalAlignment.Left);
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CacheViewer));
			this.listView = new System.Windows.Forms.ListView();
			this.columnKey = new System.Windows.Forms.ColumnHeader();
			this.columnValue = new System.Windows.Forms.ColumnHeader();
			this.columnState = new System.Windows.Forms.ColumnHeader();
			this.columnCreated = new System.Windows.Forms.ColumnHeader();
			this.columnLastUsage = new System.Windows.Forms.ColumnHeader();
			this.columnExpires = new System.Windows.Forms.ColumnHeader();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuViewValue = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripDeleteKey = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// listView
			// 
			this.listView.AllowColumnReorder = true;
			this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnKey,
            this.columnValue,
            this.columnState,
            this.columnCreated,
            this.columnLastUsage,
            this.columnExpires});
			this.listView.ContextMenuStrip = this.contextMenuStrip;
			this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView.FullRowSelect = true;
			this.listView.GridLines = true;
			listViewGroup3.Header = "Public";
			listViewGroup3.Name = "listViewGroupPublic";
			listViewGroup4.Header = "Private";
			listViewGroup4.Name = "listViewGroupPrivate";
			this.listView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            listViewGroup3,
            listViewGroup4});
			this.listView.Location = new System.Drawing.Point(0, 0);
			this.listView.Name = "listView";
			this.listView.ShowItemToolTips = true;
			this.listView.Size = new System.Drawing.Size(589, 113);
			this.listView.TabIndex = 0;
			this.listView.UseCompatibleStateImageBehavior = false;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.DoubleClick += new System.EventHandler(this.ListView_DoubleClick);
			// 
			// columnKey
			// 
			this.columnKey.Text = "Key";
			this.columnKey.Width = 120;
			// 
			// columnValue
			// 
			this.columnValue.Text = "Value";
			this.columnValue.Width = 200;
			// 
			// columnState
			// 
			this.columnState.Text = "State";
			this.columnState.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnState.Width = 110;
			// 
			// columnCreated
			// 
			this.columnCreated.Text = "Created";
			this.columnCreated.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnCreated.Width = 100;
			// 
			// columnLastUsage
			// 
			this.columnLastUsage.Text = "Last usage";
			this.columnLastUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnLastUsage.Width = 100;
			// 
			// columnExpires
			// 
			this.columnExpires.Text = "Expires";
			this.columnExpires.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnExpires.Width = 100;
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuViewValue,
            this.toolStripDeleteKey});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.contextMenuStrip.Size = new System.Drawing.Size(155, 70);
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
			// 
			// toolStripMenuViewValue
			// 
			this.toolStripMenuViewValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.toolStripMenuViewValue.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuViewValue.Image")));
			this.toolStripMenuViewValue.Name = "toolStripMenuViewValue";
			this.toolStripMenuViewValue.Size = new System.Drawing.Size(154, 22);
			this.toolStripMenuViewValue.Text = "&View value...";
			this.toolStripMenuViewValue.Click += new System.EventHandler(this.toolStripMenuViewValue_Click);
			// 
			// toolStripDeleteKey
			// 
			this.toolStripDeleteKey.Name = "toolStripDeleteKey";
			this.toolStripDeleteKey.Size = new System.Drawing.Size(154, 22);
			this.toolStripDeleteKey.Text = "&Delete key";
			this.toolStripDeleteKey.Click += new System.EventHandler(this.toolStripDeleteKey_Click);
			// 
			// CacheViewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.listView);
			this.Name = "CacheViewer";
			this.Size = new System.Drawing.Size(589, 113);
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void ListView_DoubleClick(object sender, EventArgs e)
		{
			ViewValue();
		}

		private void ViewValue()
		{
			if (listView.SelectedItems.Count > 0)
			{
				// Only the first selected item is used. The text names the key and its public flag
				// as CRLF-terminated lines; a public key "menu" gives "CACHEKEY:
				// menu\r\nCACHEISPUBLIC: True\r\n".
				CacheEntry entry = (CacheEntry) listView.SelectedItems[0].Tag;
				ToolBand.Navigate(ToolBand.LastUrlAnalyzed, String.Format("CACHEKEY: {0}\r\nCACHEISPUBLIC: {1}\r\n", entry.Key, entry.IsPublic));
			}
		}

		#endregion Methods 

        private void toolStripMenuViewValue_Click(object sender, EventArgs e)
        {
            ViewValue();
        }

        private void toolStripDeleteKey_Click(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count > 0)
            {
                CacheEntry entry = (CacheEntry)listView.SelectedItems[0].Tag;
                // This has the same shape as the ViewValue request, but a DELETE line takes the
                // place of the public flag.
                ToolBand.Navigate(ToolBand.LastUrlAnalyzed, String.Format("CACHEKEY: {0}\r\nDELETE: true\r\n", entry.Key));
            }
        }

        private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Both menu items are enabled only while a row is selected.
            toolStripMenuViewValue.Enabled = listView.SelectedItems.Count > 0;
            toolStripDeleteKey.Enabled = toolStripMenuViewValue.Enabled;
        }
	}
}
