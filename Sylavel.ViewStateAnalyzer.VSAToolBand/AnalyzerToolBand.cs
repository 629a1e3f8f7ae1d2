/*
 * Hosts a horizontal Internet Explorer band with a vertical tool strip and six tab pages, and
 * collects ASP.NET view state data for the current page. When the band is built, it opens a
 * loopback .NET Remoting listener and subscribes to a ViewStateComunicator singleton that the
 * profiler feeds, which sends received view state to the Analyze page and cache data to the Cache
 * viewer page. Browser navigations to paths ending in .vsax are rewritten to carry a VSAID header
 * naming the listener port. After each DocumentComplete, a one-shot timer reloads the Source, Raw
 * viewstate and Decoder pages from the live document. The static listenerPort is shared by every
 * band in the process, and skipNextNavigation is set in BeforeNavigate2 and read by the
 * DocumentComplete timer.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Collections;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel;
using System.Runtime.InteropServices;
using mshtml;
using Microsoft.Win32;
using Sylavel.ViewStateAnalyzer.BandObjectLib;
using Sylavel.ViewStateAnalyzer.WebProfiler;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	/// <summary>
	/// Strumento di Internet Explorer che traccia i ViewState delle pagine aspx elaborate
	/// </summary>
	[ComVisible(true)]
	[Guid("1D6B57E5-F621-4d20-A912-053B85D17A82")]
	[BandObject("ViewState Analyzer", BandObjectStyle.Horizontal, HelpText = "Show Sylavel ViewState Analyzer for ASP.NET 2")]
	public class AnalyzerToolBand : BandObject
	{
		#region Variabili

        /// <summary>
        /// Path extension that marks a page for analysis; it is compared case-insensitively in
        /// BeforeNavigate2 and appended by the Analyze button.
        /// </summary>
        private const string VsaExtension = ".vsax";
        /// <summary>
        /// Win32 message and virtual-key codes read by TranslateAcceleratorIO.
        /// </summary>
        private const uint WM_KEYDOWN = 0x100;
        private const uint VK_LEFT = 37;
        private const uint VK_RIGHT = 39;
        private const uint VK_F3 = 114;
        private const uint VK_END = 0x23;
        private const uint VK_HOME = 0x24;
        private const uint WM_CHAR = 0x0102;
        /// <summary>
        /// WM_KEYFIRST and WM_KEYLAST bound the range of keyboard messages that
        /// TranslateAcceleratorIO forwards to the focused child control.
        /// </summary>
        private const uint WM_KEYFIRST = 0x0100;
        private const uint WM_KEYLAST = 0x0109;

		private IContainer components;
        private TabControl tabControl;
        private TabPage tabAnalyzePage;
        private TabPage tabSourcePage;
        private TabPage tabRawViewStatePage;
        private TabPage tabDecoderPage;
        private ImageList imageList;
        private ToolStrip toolStrip;
        private ToolStripButton toolStripAnalyzeButton;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripExpandButton;
        private ToolStripButton toolStripCollapseButton;
        private ToolStripButton toolStripSearchButton;
        private TabPage tabCacheViewerPage;
        private TabPage tabSnapshotsPage;
        private ToolStripButton toolStripAboutButton;
        private ToolStripSeparator toolStripSeparator2;

        /// <summary>
        /// Created lazily by the Settings getter, so read it through Settings and not directly.
        /// </summary>
        private AnalyzerSettings _settings;
        private HtmlSource htmlSource;
        private Analyzer analyzer;
        private RawViewState rawViewState;
        private Decoder decoder;
        private CacheViewer cacheViewer;
        private Snapshots snapshots;
        private FindForm findForm;
        /// <summary>
        /// Remoting proxy set by StartService; it stays null if StartService returns early or
        /// throws, which is why Dispose checks it.
        /// </summary>
        private ViewStateComunicator comunicator;
        /// <summary>
        /// Set from each ViewStateReceived event; until then, LastUrlAnalyzed falls back to the
        /// browser's current URL.
        /// </summary>
        private string _lastUrlAnalyzed;
        private ViewStateControl lastViewStateControl;
        /// <summary>
        /// Set true by BeforeNavigate2 when the request headers contain CACHEKEY:, then read and
        /// reset to false by the next DocumentComplete timer tick.
        /// </summary>
        private bool skipNextNavigation;
        // Porta del listener aperto dal primo tool band del processo, usata anche dagli altri
        private static int listenerPort;
		#endregion
		
		/// <summary>
		/// Used by OnPaintBackground to paint the themed parent background behind the band.
		/// </summary>
		[DllImport("uxtheme.dll", EntryPoint = "DrawThemeParentBackground", CharSet = CharSet.Auto)]
		public static extern int DrawThemeParentBackground( IntPtr hwnd, IntPtr hdc, ref RECT prc );
	
		[DllImport("uxtheme.dll", EntryPoint = "EnableThemeDialogTexture", CharSet = CharSet.Auto)]
		public static extern int EnableThemeDialogTexture( IntPtr hwnd, uint dwFlags );

		[DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto)]
		public static extern int SystemParametersInfo(
			uint uiAction,
			uint uiParam,
			ref int pvParam,
			int fWinIni
			);

		/// <summary>
		/// Used by TranslateAcceleratorIO to pass keyboard messages to the innermost focused
		/// control.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
		private static extern int SendMessage( IntPtr hWnd, uint msg, int wParam, int lParam );
		
		/// <summary>
		/// Laid out like the Win32 RECT (left, top, right, bottom) so it can be passed by ref to
		/// DrawThemeParentBackground.
		/// </summary>
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// Detaches the two comunicator handlers that StartService attached; removal works because
		/// an equal delegate (same target and method) is built again, including the one bound to
		/// cacheViewer.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			if( disposing && comunicator != null )
			{
				comunicator.ViewStateReceived -= new ViewStateReceivedEventHandler(Comunicator_ViewStateReceived);
				comunicator.CacheReceived -= new CacheReceivedEventHandler(this.cacheViewer.Comunicator_CacheReceived);
			}
			base.Dispose( disposing );
		}

		#region Codice generato da Progettazione componenti

		/// <summary>
		/// Metodo necessario per il supporto della finestra di progettazione. Non modificare
		/// il contenuto del metodo con l'editor di codice.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AnalyzerToolBand));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabAnalyzePage = new System.Windows.Forms.TabPage();
            this.tabCacheViewerPage = new System.Windows.Forms.TabPage();
            this.tabDecoderPage = new System.Windows.Forms.TabPage();
            this.tabSourcePage = new System.Windows.Forms.TabPage();
            this.tabRawViewStatePage = new System.Windows.Forms.TabPage();
            this.tabSnapshotsPage = new System.Windows.Forms.TabPage();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripAnalyzeButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripExpandButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripCollapseButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSearchButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripAboutButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tabControl.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabAnalyzePage);
            this.tabControl.Controls.Add(this.tabCacheViewerPage);
            this.tabControl.Controls.Add(this.tabDecoderPage);
            this.tabControl.Controls.Add(this.tabSourcePage);
            this.tabControl.Controls.Add(this.tabRawViewStatePage);
            this.tabControl.Controls.Add(this.tabSnapshotsPage);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.ImageList = this.imageList;
            this.tabControl.Location = new System.Drawing.Point(28, 0);
            this.tabControl.Multiline = true;
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(557, 197);
            this.tabControl.TabIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.TabControl_SelectedIndexChanged);
            // 
            // tabAnalyzePage
            // 
            this.tabAnalyzePage.ImageIndex = 0;
            this.tabAnalyzePage.Location = new System.Drawing.Point(4, 23);
            this.tabAnalyzePage.Name = "tabAnalyzePage";
            this.tabAnalyzePage.Padding = new System.Windows.Forms.Padding(3);
            this.tabAnalyzePage.Size = new System.Drawing.Size(549, 170);
            this.tabAnalyzePage.TabIndex = 0;
            this.tabAnalyzePage.Text = "Analyzes";
            this.tabAnalyzePage.UseVisualStyleBackColor = true;
            // 
            // tabCacheViewerPage
            // 
            this.tabCacheViewerPage.ImageIndex = 4;
            this.tabCacheViewerPage.Location = new System.Drawing.Point(4, 42);
            this.tabCacheViewerPage.Name = "tabCacheViewerPage";
            this.tabCacheViewerPage.Padding = new System.Windows.Forms.Padding(3);
            this.tabCacheViewerPage.Size = new System.Drawing.Size(538, 130);
            this.tabCacheViewerPage.TabIndex = 4;
            this.tabCacheViewerPage.Text = "Cache viewer";
            this.tabCacheViewerPage.UseVisualStyleBackColor = true;
            // 
            // tabDecoderPage
            // 
            this.tabDecoderPage.ImageIndex = 2;
            this.tabDecoderPage.Location = new System.Drawing.Point(4, 42);
            this.tabDecoderPage.Name = "tabDecoderPage";
            this.tabDecoderPage.Padding = new System.Windows.Forms.Padding(3);
            this.tabDecoderPage.Size = new System.Drawing.Size(538, 130);
            this.tabDecoderPage.TabIndex = 3;
            this.tabDecoderPage.Text = "Decoder";
            this.tabDecoderPage.UseVisualStyleBackColor = true;
            // 
            // tabSourcePage
            // 
            this.tabSourcePage.ImageIndex = 3;
            this.tabSourcePage.Location = new System.Drawing.Point(4, 42);
            this.tabSourcePage.Name = "tabSourcePage";
            this.tabSourcePage.Padding = new System.Windows.Forms.Padding(3);
            this.tabSourcePage.Size = new System.Drawing.Size(538, 130);
            this.tabSourcePage.TabIndex = 1;
            this.tabSourcePage.Text = "Source";
            this.tabSourcePage.UseVisualStyleBackColor = true;
            // 
            // tabRawViewStatePage
            // 
            this.tabRawViewStatePage.ImageIndex = 1;
            this.tabRawViewStatePage.Location = new System.Drawing.Point(4, 42);
            this.tabRawViewStatePage.Name = "tabRawViewStatePage";
            this.tabRawViewStatePage.Padding = new System.Windows.Forms.Padding(3);
            this.tabRawViewStatePage.Size = new System.Drawing.Size(538, 130);
            this.tabRawViewStatePage.TabIndex = 2;
            this.tabRawViewStatePage.Text = "Raw viewstate";
            this.tabRawViewStatePage.UseVisualStyleBackColor = true;
            // 
            // tabSnapshotsPage
            // 
            this.tabSnapshotsPage.ImageIndex = 5;
            this.tabSnapshotsPage.Location = new System.Drawing.Point(4, 42);
            this.tabSnapshotsPage.Name = "tabSnapshotsPage";
            this.tabSnapshotsPage.Padding = new System.Windows.Forms.Padding(3);
            this.tabSnapshotsPage.Size = new System.Drawing.Size(538, 130);
            this.tabSnapshotsPage.TabIndex = 5;
            this.tabSnapshotsPage.Text = "Snapshots compare";
            this.tabSnapshotsPage.UseVisualStyleBackColor = true;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "Browse 1.ico");
            this.imageList.Images.SetKeyName(1, "Cut.ico");
            this.imageList.Images.SetKeyName(2, "Write.ico");
            this.imageList.Images.SetKeyName(3, "Quote 2.ico");
            this.imageList.Images.SetKeyName(4, "Table 1.ico");
            this.imageList.Images.SetKeyName(5, "View Doc.ico");
            this.imageList.Images.SetKeyName(6, "Help.ico");
            // 
            // toolStrip
            // 
            this.toolStrip.AutoSize = false;
            this.toolStrip.BackColor = System.Drawing.Color.Transparent;
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Left;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripAnalyzeButton,
            this.toolStripSeparator1,
            this.toolStripExpandButton,
            this.toolStripCollapseButton,
            this.toolStripSearchButton,
            this.toolStripSeparator2,
            this.toolStripAboutButton});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip.Size = new System.Drawing.Size(28, 197);
            this.toolStrip.TabIndex = 1;
            // 
            // toolStripAnalyzeButton
            // 
            this.toolStripAnalyzeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripAnalyzeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripAnalyzeButton.Name = "toolStripAnalyzeButton";
            this.toolStripAnalyzeButton.Size = new System.Drawing.Size(26, 49);
            this.toolStripAnalyzeButton.Text = "Analyze";
            this.toolStripAnalyzeButton.TextDirection = System.Windows.Forms.ToolStripTextDirection.Vertical270;
            this.toolStripAnalyzeButton.ToolTipText = "Analyze current url";
            this.toolStripAnalyzeButton.Click += new System.EventHandler(this.ToolStripAnalyzeButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(26, 6);
            // 
            // toolStripExpandButton
            // 
            this.toolStripExpandButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripExpandButton.Enabled = false;
            this.toolStripExpandButton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripExpandButton.Image")));
            this.toolStripExpandButton.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripExpandButton.Name = "toolStripExpandButton";
            this.toolStripExpandButton.Size = new System.Drawing.Size(26, 20);
            this.toolStripExpandButton.Text = "Expand node";
            this.toolStripExpandButton.Click += new System.EventHandler(this.ToolStripExpandButton_Click);
            // 
            // toolStripCollapseButton
            // 
            this.toolStripCollapseButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripCollapseButton.Enabled = false;
            this.toolStripCollapseButton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripCollapseButton.Image")));
            this.toolStripCollapseButton.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripCollapseButton.Name = "toolStripCollapseButton";
            this.toolStripCollapseButton.Size = new System.Drawing.Size(26, 20);
            this.toolStripCollapseButton.Text = "Collapse node";
            this.toolStripCollapseButton.Click += new System.EventHandler(this.ToolStripCollapseButton_Click);
            // 
            // toolStripSearchButton
            // 
            this.toolStripSearchButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripSearchButton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSearchButton.Image")));
            this.toolStripSearchButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSearchButton.Name = "toolStripSearchButton";
            this.toolStripSearchButton.Size = new System.Drawing.Size(26, 20);
            this.toolStripSearchButton.Text = "Search";
            this.toolStripSearchButton.Click += new System.EventHandler(this.ToolStripSearchButton_Click);
            // 
            // toolStripAboutButton
            // 
            this.toolStripAboutButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripAboutButton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripAboutButton.Image")));
            this.toolStripAboutButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripAboutButton.Name = "toolStripAboutButton";
            this.toolStripAboutButton.Size = new System.Drawing.Size(26, 20);
            this.toolStripAboutButton.Text = "About";
            this.toolStripAboutButton.ToolTipText = "About";
            this.toolStripAboutButton.Click += new System.EventHandler(this.toolStripAboutButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(26, 6);
            // 
            // AnalyzerToolBand
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.toolStrip);
            this.Name = "AnalyzerToolBand";
            this.Size = new System.Drawing.Size(585, 197);
            this.tabControl.ResumeLayout(false);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Order matters: InitializeComponent creates the tab pages before each panel is added, and
		/// StartService runs last because it subscribes cacheViewer, which must already exist.
		/// </summary>
		public AnalyzerToolBand()
		{
			#region Setup del componente
            // Enabled before InitializeComponent so that the controls created afterwards use
            // themed rendering.
            Application.EnableVisualStyles();
        
            base.Title = "Sylavel ViewState Analyzer";
            InitializeComponent();
            // html source
            this.htmlSource = new HtmlSource(this);
            this.htmlSource.Dock = DockStyle.Fill;
            this.tabSourcePage.Controls.Add(this.htmlSource);
            // analyze
            this.analyzer = new Analyzer(this);
            // ShowSource from the analyzer switches to the Source tab and selects the HTML range
            // in Analyzer_ShowSource.
            this.analyzer.ShowSource += new ShowSourceEventHandler(Analyzer_ShowSource);
            this.analyzer.Dock = DockStyle.Fill;
            this.tabAnalyzePage.Controls.Add(this.analyzer);
            // raw viewstate
            this.rawViewState = new RawViewState(this);
            this.rawViewState.Dock = DockStyle.Fill;
            this.tabRawViewStatePage.Controls.Add(this.rawViewState);
            // decoder
            this.decoder = new Decoder(this);
            this.decoder.Dock = DockStyle.Fill;
            this.tabDecoderPage.Controls.Add(this.decoder);
            // Cache viewer
            this.cacheViewer = new CacheViewer(this);
            this.cacheViewer.Dock = DockStyle.Fill;
            this.tabCacheViewerPage.Controls.Add(this.cacheViewer);

            // eventi
            this.tabControl.Enter += new EventHandler(TabControl_Enter);
            this.tabControl.Leave += new EventHandler(TabControl_Leave);
            // The analyzer gets the same Enter/Leave handlers as the tab control, so focus changes
            // inside it are also reported to the IE site.
            this.analyzer.Enter += new EventHandler(TabControl_Enter);
            this.analyzer.Leave += new EventHandler(TabControl_Leave);

            // snapshots compare
            this.snapshots = new Snapshots(this);
            this.snapshots.Dock = DockStyle.Fill;
            this.tabSnapshotsPage.Controls.Add(this.snapshots);
            #endregion

            // Opens or joins the remoting listener; any failure is reported in a message box and
            // is not rethrown.
            this.StartService();
        }

		#region Proprietà
		
        /// <summary>
        /// Impostazioni generali dell'analizzatore
        /// </summary>
        public AnalyzerSettings Settings
        {
            get
            {
                // Defaults are port 1611 over tcp; StartService increments the port before its
                // first try, so the first port actually bound is 1612.
                if (this._settings == null)
                {
                    this._settings = new AnalyzerSettings();
                    this._settings.ListenerPort = 1611;
                    this._settings.ListenerProtocol = "tcp";
                }
                return this._settings;
            }
        }
        /// <summary>
        /// Ottine la reference all'object di IE
        /// </summary>
        public IInputObjectSite BandObject
        {
            get { return base.BandObjectSite; }
        }
        /// <summary>
        /// Ottiene il process id di IE
        /// </summary>
        public int ProcessID
        {
            get { return Process.GetCurrentProcess().Id; }
        }
        /// <summary>
        /// Ottiene il documento Hmtl attualmente in uso
        /// </summary>
        public IHTMLDocument2 Document
        {
            // The as-cast gives null when the browser holds no HTML document, and callers check
            // for null.
            get { return base.Explorer.Document as IHTMLDocument2; }
        }
        /// <summary>
        /// Stabilisce se i pulsanti apposti per la navigazione all'interno del tree devono essere presenti o meno
        /// </summary>
        public bool NavigateButtons
        {
            set
            {
                // Expand and collapse are always switched together.
                this.toolStripExpandButton.Enabled = value;
                this.toolStripCollapseButton.Enabled = value;
            }
        }
		#endregion

        /// <summary>
        /// Aggiunge uno snapshot all'analizzatore
        /// </summary>
        /// <param name="name"></param>
        /// <param name="mainViewState"></param>
        public void AddSnapshot(string name, ViewStateControl mainViewState)
        {
            this.snapshots.AddSnapshot(name, mainViewState);
        }

        /// <summary>
        /// Visualizza un messaggio di erroe
        /// </summary>
        /// <param name="message"></param>
        public void ShowError(string message)
        {
            this.ShowMessage(message, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Visualizza un messaggio di informazion
        /// </summary>
        /// <param name="message"></param>
        public void ShowInfo(string message)
        {
            this.ShowMessage(message, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Ottiene l'url corrente
        /// </summary>
        public string CurrentUrl
        {
            get { return this.Explorer.LocationURL; }
        }

        /// <summary>
        /// Cambia il focus dello strumento
        /// </summary>
        /// <param name="focused"></param>
        public void ChangeToolbandFocus(bool focused) {
			// Tells the IE input-object site whether the band has focus (1) or has lost it (0),
			// which decides where IE routes keyboard input.
			this.BandObjectSite.OnFocusChangeIS(this, (focused ? 1 : 0));
		}
        
        #region Navigazione

        /// <summary>
        /// Ottiene l'ultimo url analizzato
        /// </summary>
        public string LastUrlAnalyzed
        {
            get
            {
                // On the first read before any data has arrived, the current URL is stored, so
                // later reads return it even after navigating, until a ViewStateReceived event
                // replaces it.
                if (_lastUrlAnalyzed == null)
                    _lastUrlAnalyzed = this.CurrentUrl;
                return _lastUrlAnalyzed;
            }
        }

        /// <summary>
        /// Esegue la navigazione di un url con l'header VSA
        /// </summary>
        /// <param name="url"></param>
        public void Navigate(string url)
        {
            // Passes the VSAID header up front, so BeforeNavigate2 finds it already present and
            // does not cancel and restart the navigation.
            this.Navigate(url, this.VsaHeader);
        }
        /// <summary>
        /// Esegue la navigazione di un url
        /// </summary>
        /// <param name="url"></param>
        /// <param name="header"></param>
        public void Navigate(string url, string header)
        {
            // The same null object fills both the Flags and PostData slots of Navigate2, so the
            // navigation has no flags and no post body.
            object oPost = null;
            object target = null;
            object oHeaders = header;
            object oUrl = url;

            this.Explorer.Navigate2(ref oUrl, ref oPost, ref target, ref oPost, ref oHeaders);
        }

        /// <summary>
        /// Riceve il browser dal sito e ne ascolta la navigazione
        /// </summary>
        /// <param name="pUnkSite"></param>
        public override void SetSite(object pUnkSite)
        {
            // The base call sets Explorer; events are hooked only when a browser is available.
            base.SetSite(pUnkSite);
            if (this.Explorer != null)
            {
                this.Explorer.BeforeNavigate2 += new SHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(Explorer_BeforeNavigate2);
                this.Explorer.DocumentComplete += new SHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(Explorer_DocumentComplete);
            }
        }

        /// <summary>
        /// Documento completato
        /// </summary>
        /// <param name="pDisp"></param>
        /// <param name="URL"></param>
        private void Explorer_DocumentComplete(object pDisp, ref object URL)
        {
            // Effettua il refresh dei dati
            Timer refreshTimer = new Timer();
            // Refresh is deferred by 500 ms through a WinForms timer that ticks on the UI thread
            // and is stopped on its first tick, so each DocumentComplete gives at most one
            // refresh.
            refreshTimer.Tick += delegate(object s, EventArgs e)
            {
                refreshTimer.Stop();
                // Skipped once after a CACHEKEY navigation; the flag is cleared on the tick
                // whether or not it was set.
                if (!skipNextNavigation)
                {
                    IHTMLDocument2 document = this.Document;
                    if (document != null)
                    {
                        // Only these three pages read the browser document; Analyze and Cache
                        // viewer are filled by remoting events instead.
                        this.htmlSource.SetDocument(document);
                        this.rawViewState.SetDocument(document);
                        this.decoder.SetDocument(document);
                    }
                }
                skipNextNavigation = false;
            };
            refreshTimer.Interval = 500;
            refreshTimer.Start();
        }
        #endregion

        #region Remote connection

        /// <summary>
        /// Crea/abilita il Listener per ricevere le informazioni
        /// </summary>
        private void StartService()
        {
            // Returns in the designer, and also when no band in this process has recorded a port
            // but a remoting ApplicationName is already set.
            if (this.DesignMode || (listenerPort == 0 && RemotingConfiguration.ApplicationName != null && RemotingConfiguration.ApplicationName.Length > 0))
                return;
            try
            {
                // Un altro tool band del processo ha già aperto il canale: si usa la sua porta
                bool registered = listenerPort != 0;
                if (registered)
                    this.Settings.ListenerPort = listenerPort;
                IChannel channel = null;
                int loop = 0;
                // Alla prima prova effettua la regostrazione su una porta, poi verifica l'esito
                // se il canale è già in uso effettua un altra prova con l'incremento della porta
                // fino a cento volte
                while (!registered && loop < 100)
                {
                    loop++;
                    this.Settings.ListenerPort++;
                    // Binary formatter sinks are used on both sides, and the server side's
                    // deserialization filter level is set to Full.
                    BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
                    serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Full;
                    BinaryClientFormatterSinkProvider clientSinkProvider = new BinaryClientFormatterSinkProvider();
                    IDictionary iDictionary = new Hashtable();
                    // The channel listens on the chosen port and is bound to the loopback address
                    // only.
                    iDictionary["port"] = this.Settings.ListenerPort;
                    // Solo il WebProfiler della stessa macchina invia i dati (localhost)
                    iDictionary["bindTo"] = IPAddress.Loopback.ToString();

                    // A SocketException, such as the port already being in use, is swallowed so
                    // the loop moves on to the next port.
                    try
                    {
                        // Only the exact string "tcp" selects TcpChannel; any other value gives an
                        // HttpChannel.
                        if (this.Settings.ListenerProtocol == "tcp")
                            channel = new TcpChannel(iDictionary, clientSinkProvider, serverSinkProvider);
                        else
                            channel = new HttpChannel(iDictionary, clientSinkProvider, serverSinkProvider);

                        // The false argument registers the channel without asking for channel
                        // security.
                        ChannelServices.RegisterChannel(channel, false);
                        registered = true;
                    }
                    catch (SocketException) { }
                }

                // Only the first band in the process sets the application name, registers the
                // singleton and records the port in the static field; later bands just connect to
                // it.
                if (listenerPort == 0)
                {
                    RemotingConfiguration.ApplicationName = "ViewStateAnalyzer";

                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(ViewStateComunicator), "Comunicator", WellKnownObjectMode.Singleton);
                    listenerPort = this.Settings.ListenerPort;
                }

                // Crea il ricevitore
                this.comunicator = (ViewStateComunicator)Activator.GetObject(typeof(ViewStateComunicator), string.Format("{0}://localhost:{1}/ViewStateAnalyzer/Comunicator", this.Settings.ListenerProtocol, this.Settings.ListenerPort));

                // These handlers are removed again in Dispose.
                this.comunicator.ViewStateReceived += new ViewStateReceivedEventHandler(Comunicator_ViewStateReceived);
                this.comunicator.CacheReceived += new CacheReceivedEventHandler(this.cacheViewer.Comunicator_CacheReceived);
            }
            catch (Exception ex)
            {
                // The full exception text is shown to the user, and comunicator may be left null.
                this.ShowError(ex.ToString());
            }
        }

        /// <summary>
        /// Ricezione di dati dal webProfiler
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        private void Comunicator_ViewStateReceived(object s, ViewStateReceivedEventArgs e)
        {
            // Stores the request URL and the main control, then passes the event on unchanged to
            // the analyzer panel.
            this._lastUrlAnalyzed = e.RequestUrl;
            this.lastViewStateControl = e.MainViewStateControl;
            this.analyzer.Comunicator_ViewStateReceived(s, e);
        }
        #endregion
        #region Gestione header

        /// <summary>
        /// Permette di modificare gli header di navigazione del browser per inviare l'header 
        /// necessario al webProfiler.
        /// </summary>
        /// <param name="pDisp"></param>
        /// <param name="URL"></param>
        /// <param name="Flags"></param>
        /// <param name="TargetFrameName"></param>
        /// <param name="PostData"></param>
        /// <param name="Headers"></param>
        /// <param name="Cancel"></param>
        private void Explorer_BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
        {
            // Navigations with a target frame name object are left untouched.
            if (TargetFrameName != null) return;

            string header = this.VsaHeader;
            UriBuilder uriBuilder = new UriBuilder(URL.ToString());

            // Example: a path ending in /page.aspx.VSAX matches; /page.aspx does not, and only
            // clears skipNextNavigation.
            if (String.Compare(Path.GetExtension(uriBuilder.Path), VsaExtension, true) == 0)
            {
                // risoluzione problema di ajax
                // Non so ancora se eè ajax a fornire quellarray di 0 alla fine
                if (PostData is byte[])
                {
                    // Only one trailing zero byte is removed, e.g. a 5-byte body ending in 0 is
                    // copied into a 4-byte array; an empty array is left as it is.
                    byte[] byteArray = (byte[])PostData;
                    // SEMBRA CHE IL CASINO SIA SOLO UN ELEMENTO
                    if (byteArray.Length > 0 && byteArray[byteArray.Length - 1] == 0)
                    {
                        byte[] newValue = new byte[byteArray.Length - 1];
                        Array.Copy(byteArray, newValue, newValue.Length);
                        PostData = newValue;
                    }
                }

                // Cleared before the header checks so that a flag left over from an earlier
                // navigation does not carry over.
                this.skipNextNavigation = false;

                // When the VSAID header is missing, the navigation is cancelled and restarted with
                // the same URL, flags, frame, trimmed post data and extended headers; the
                // restarted navigation comes back here with the header present, so it is not
                // cancelled again.
                if (Headers == null || Headers.ToString().IndexOf(header) < 0)
                {
                    // Se il post è cambiato restituisce un errore 500
                    if (Headers == null) Headers = string.Empty;
                    // Headers is an object, so += joins its string form with the header, e.g. an
                    // empty string becomes "VSAID: 1612\r\n".
                    Headers += header;

                    Cancel = true;
                    this.Explorer.Navigate2(ref URL, ref Flags, ref TargetFrameName, ref PostData, ref Headers);

                }
                // Checked after any header was appended; when CACHEKEY: is present, the next
                // DocumentComplete refresh is skipped.
                if (Headers.ToString().IndexOf("CACHEKEY:") >= 0)
                {
                    // Postdata si azzera al primo iro, per cui la pagine viene richiesta
                    // nuovamente in post, viene perso l'header, ma in cache c'è ancora
                    // restituendo i dati al client. Non èpossibile modificare i dati di postback
                    // in quanto modifica il viewstate, non so se è possibile disabilitare il
                    // caching delle pagine a questo stadio, quindi ignoriamo la navigazione e
                    // lasciamo che il documentComplete tiri fuori i dati in cahce.
                    this.skipNextNavigation = true;
                }
            }
            else this.skipNextNavigation = false;
        }

        /// <summary>
        /// Ottiene l'header usato dal WebProfiler sia per canali Tcp/Ip che Http
        /// </summary>
        internal string VsaHeader
        {
            get
            {
                // Example: with port 1612 this returns "VSAID: 1612\r\n"; the CRLF ends the header
                // line so it can be joined to other headers passed to Navigate2.
                return string.Format("VSAID: {0}\r\n", this.Settings.ListenerPort);
            }
        }
        #endregion
        
		/// <summary>
		/// Carica la gui sfondando il trucco per xp
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground( PaintEventArgs e )
		{
            // Where visual styles are supported, the clip rectangle is copied into RECT and
            // uxtheme paints the parent's background; the HDC must be released before e.Graphics
            // is used again.
            if (VisualStyleInformation.IsSupportedByOS)
            {
			IntPtr hdc = e.Graphics.GetHdc();
			RECT rc = new RECT();
			rc.left = e.ClipRectangle.Left;
			rc.right = e.ClipRectangle.Right;
			rc.bottom = e.ClipRectangle.Bottom;
			rc.top = e.ClipRectangle.Top;
			DrawThemeParentBackground( this.Handle, hdc, ref rc );
			e.Graphics.ReleaseHdc( hdc );
            }
            else
            {
                // Non paghiamo i paramenti di tema
                base.OnPaintBackground(e);
            }
		}

		/// <summary>
		/// Visualizza un messggio
		/// </summary>
		/// <param name="message"></param>
		/// <param name="icon"></param>
		private void ShowMessage(string message, MessageBoxIcon icon)
		{
            // Modal OK-only box, with the tool's name as its caption and the given icon.
            MessageBox.Show(message, "Sylavel ViewState Analyzer", MessageBoxButtons.OK, icon);
		}

        /// <summary>
        /// Chiede l'espansione del nodo selezionato
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolStripExpandButton_Click(object sender, System.EventArgs e)
        {
            // Each tab page's first control is the panel added in the constructor; only panels
            // that implement INavigable react, and other tabs are ignored.
            INavigable navigable = this.tabControl.SelectedTab.Controls[0] as INavigable;
            if (navigable != null)
            {
                navigable.ExpandSelectedNode();
            }
        }

        /// <summary>
        /// Chiede il collassamento del nodo selezionato
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolStripCollapseButton_Click(object sender, System.EventArgs e)
        {
            // Same lookup as the expand button, asking for a collapse instead.
            INavigable navigable = this.tabControl.SelectedTab.Controls[0] as INavigable;
            if (navigable != null)
            {
                navigable.CollapseSelectedNode();
            }
        }

        /// <summary>
        /// Ricarica la pagina con il vsax
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolStripAnalyzeButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                UriBuilder builder = new UriBuilder(this.Explorer.LocationURL);
                string extension = Path.GetExtension(builder.Path);

                if (string.IsNullOrEmpty(extension))
                {
                    builder.Path = string.Format("{0}/default.aspx{1}", builder.Path.TrimEnd('/'), VsaExtension);
                }
                else if (string.Compare(extension, VsaExtension, true)!=0)
                    builder.Path += VsaExtension;

                // Navigate adds the VSAID header, so BeforeNavigate2 does not need to restart the
                // request.
                this.Navigate(builder.ToString());
            }
            catch (FormatException)
            {
                // UriFormatException from UriBuilder derives from FormatException, so a malformed
                // browser URL lands here.
                ShowError("Invalid uri");
            }
        }

        /// <summary>
        /// Cerca per la ricerca
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolStripSearchButton_Click(object sender, EventArgs e)
        {
            // Opens the find dialog; F3 goes through FindNext instead.
            this.FindNew();
        }

        /// <summary>
        /// Cambia pagina
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Search is enabled only when the selected panel implements ISearchable; expand and
            // collapse follow the selected tab alone, enabled on Analyze and Decoder only.
            this.ChangeToolbandFocus(true);
            this.toolStripSearchButton.Enabled = this.tabControl.SelectedTab != null && this.tabControl.SelectedTab.Controls[0] is ISearchable;
            this.toolStripExpandButton.Enabled = this.tabControl.SelectedTab == this.tabAnalyzePage || this.tabControl.SelectedTab == this.tabDecoderPage;
            this.toolStripCollapseButton.Enabled = this.toolStripExpandButton.Enabled;
        }


        /// <summary>
        /// IE passes keyboard messages to the band here; messages in the key range are sent
        /// straight to the innermost focused control, and the base implementation still runs for
        /// them afterwards.
        /// </summary>
        public override int TranslateAcceleratorIO(ref MSG msg)
        {
            // Workaround per i tasti di IE
            // Quando si hanno dei tastio speciali IE li intercetta
            if (WM_KEYFIRST <= msg.message && msg.message <= WM_KEYLAST)
            {
                // F3 is handled here and never forwarded: FindNext runs only for this exact lParam
                // value, and 0 (S_OK) is returned in both cases.
                if (msg.wParam == VK_F3)
                {
                    // Verifica i tasti modificatori che causavano il problema
                    int lParam=unchecked((int)msg.lParam);
                    if (lParam == 0x3D0001)
                        this.FindNext();
                    return 0; // S_OK
                }
                

                Control active = null;
                // Descends through nested ContainerControl.ActiveControl links until it reaches a
                // control that is not a container, or null.
                for (active = this.ActiveControl; active is ContainerControl; active=((ContainerControl)active).ActiveControl)
                  ;
                
                if (active != null)
                    SendMessage(active.Handle, msg.message, Convert.ToInt32(msg.wParam), Convert.ToInt32(msg.lParam));
            }
            return base.TranslateAcceleratorIO (ref msg);
        }

        /// <summary>
        /// Cerca il testo selezionato nella ricerca
        /// </summary>
        private void FindNew()
        {
            // The form is created once and added to components, so it is disposed with the band
            // and keeps the last search for FindNext.
            if (findForm == null)
            {
                this.findForm = new FindForm();
                this.components.Add(this.findForm);
            }
            if (this.findForm.ShowDialog(this) == DialogResult.OK)
            {
                // The dialog's choice decides the target, and the matching tab is selected before
                // the search so that the results are visible.
                if (findForm.SearchIntoHtml)
                {
                    this.tabControl.SelectedTab = this.tabSourcePage;
                    this.htmlSource.FindNew(findForm.Research);
                }
                else
                {
                    this.tabControl.SelectedTab = this.tabAnalyzePage;
                    this.analyzer.FindNew(findForm.Research);
                }
            }
        }

        /// <summary>
        /// Cerca il successivo nella ricerca
        /// </summary>
        private void FindNext()
        {
            // With no earlier search, F3 opens the find dialog instead; otherwise it repeats the
            // search in the panel chosen last time.
            if (findForm != null)
            {
                if (findForm.SearchIntoHtml)
                {
                    ((ISearchable)this.htmlSource).FindNext();
                }
                else
                    ((ISearchable)this.analyzer).FindNext();
            }
            else
                this.FindNew();
        }

        /// <summary>
        /// L'utente chiede di visualizzare la cella selezionata
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        private void Analyzer_ShowSource(object s, ShowSourceEventArgs e)
        {
            // Switches to the Source tab before selecting the range from the analyzer's event.
            this.tabControl.SelectedTab = this.tabSourcePage;
            this.htmlSource.SelectSource(e.HtmlStartIndex, e.HtmlEndIndex);
        }

        /// <summary>
        /// Notifica la perdita del focus
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLeave(EventArgs e)
        {
            // Losing focus of the whole band is reported to the IE site.
            base.OnLeave(e);
            this.ChangeToolbandFocus(false);
        }

        /// <summary>
        /// Notifca la presa del focus
        /// </summary>
        /// <param name="e"></param>
        protected override void OnEnter(EventArgs e)
        {
            // Gaining focus of the whole band is reported to the IE site.
            base.OnEnter(e);
            this.ChangeToolbandFocus(true);
        }

        /// <summary>
        /// Notifca la perdita del focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_Leave(object sender, EventArgs e)
        {
            // Reports a focus loss when the tab control or analyzer is left.
            this.ChangeToolbandFocus(false);
        }

        /// <summary>
        /// Notifca la presa del focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_Enter(object sender, EventArgs e)
        {
            // Reports focus when the tab control or analyzer is entered.
            this.ChangeToolbandFocus(true);
        }

        /// <summary>
        /// Visualizza le informazioni sullo strumento
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripAboutButton_Click(object sender, System.EventArgs e)
        {
            // The using block disposes the dialog once its modal display closes.
            using (AboutBox about = new AboutBox())
            {
                about.ShowDialog(this);
            }
        }
	}
}
