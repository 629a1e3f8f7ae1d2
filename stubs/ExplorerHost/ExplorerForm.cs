// Stand-in for Internet Explorer's window: an address box, a read-only pane with the page's HTML
// as text in place of the rendered page, and the tool band, created and driven through its COM-
// facing interfaces with this window as its site.
using System;
using System.Windows.Forms;
using Sylavel.ViewStateAnalyzer.BandObjectLib;
using Sylavel.ViewStateAnalyzer.VSAToolBand;

namespace ExplorerHost
{
	public class ExplorerForm : Form, IInputObjectSite, _IServiceProvider
	{
		private const uint WM_KEYDOWN = 0x100;
		private const uint VK_F3 = 114;

		private TextBox addressBox;
		private TextBox pageBox;
		private Browser browser;
		private AnalyzerToolBand band;

		public ExplorerForm(string url)
		{
			InitializeComponent();
			this.addressBox.Text = url;
			this.browser = new Browser(this);
			this.browser.DocumentComplete += new SHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(Browser_DocumentComplete);
		}

		private void InitializeComponent()
		{
			this.addressBox = new System.Windows.Forms.TextBox();
			this.pageBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// addressBox
			// 
			this.addressBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.addressBox.Name = "addressBox";
			this.addressBox.TabIndex = 0;
			this.addressBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AddressBox_KeyDown);
			// 
			// pageBox
			// 
			this.pageBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pageBox.Multiline = true;
			this.pageBox.Name = "pageBox";
			this.pageBox.ReadOnly = true;
			this.pageBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.pageBox.TabIndex = 1;
			this.pageBox.WordWrap = false;
			// 
			// ExplorerForm
			// 
			this.ClientSize = new System.Drawing.Size(900, 700);
			this.Controls.Add(this.pageBox);
			this.Controls.Add(this.addressBox);
			this.KeyPreview = true;
			this.Name = "ExplorerForm";
			this.Text = "Internet Explorer stand-in";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Creates the band and shows it in the bottom of the window, as Internet Explorer does
		/// with a horizontal explorer bar, then opens the address.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.band = new AnalyzerToolBand();
			this.band.Dock = DockStyle.Bottom;
			this.band.Height = 400;
			this.Controls.Add(this.band);
			((IObjectWithSite)this.band).SetSite(this);
			((IDockingWindow)this.band).ShowDW(true);
			this.Navigate();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.F3)
			{
				MSG msg = new MSG();
				msg.hwnd = this.band.Handle;
				msg.message = WM_KEYDOWN;
				msg.wParam = VK_F3;
				msg.lParam = 0x3D0001;
				((IInputObject)this.band).TranslateAcceleratorIO(ref msg);
				e.Handled = true;
			}
		}

		private void Navigate()
		{
			object url = this.addressBox.Text;
			object flags = null;
			object target = null;
			object postData = null;
			object headers = null;
			this.browser.Navigate2(ref url, ref flags, ref target, ref postData, ref headers);
		}

		private void AddressBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				this.Navigate();
		}

		private void Browser_DocumentComplete(object pDisp, ref object URL)
		{
			this.addressBox.Text = this.browser.LocationURL;
			this.pageBox.Text = ((PageDocument)this.browser.Document).Text;
		}

		public int OnFocusChangeIS(object punkObj, int fSetFocus)
		{
			return 0;
		}

		/// <summary>
		/// Hands over the browser, the only service the band asks for.
		/// </summary>
		public void QueryService(ref Guid guid, ref Guid riid, out object Obj)
		{
			Obj = this.browser;
		}
	}
}
