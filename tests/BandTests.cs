using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Sylavel.ViewStateAnalyzer.BandObjectLib;
using Sylavel.ViewStateAnalyzer.VSAToolBand;
using Sylavel.ViewStateAnalyzer.WebProfiler;
using Xunit;
using WebControls = System.Web.UI.WebControls;

namespace Sylavel.ViewStateAnalyzer.Tests {
	public class BandTests {
		/// <summary>
		/// Records the headers and post data it is asked to navigate with instead of fetching, so a
		/// test sees what the band navigated with; Go raises BeforeNavigate2 and returns false when
		/// a handler cancelled it.
		/// </summary>
		private class Browser : SHDocVw.WebBrowserClass {
			public object Headers, PostData;
			public override void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers) {
				this.Headers = Headers;
				this.PostData = PostData;
			}
			public bool Go(string url, object postData) {
				object u = url, flags = null, target = null, headers = null;
				return OnBeforeNavigate2(ref u, ref flags, ref target, ref postData, ref headers);
			}
		}

		private class Site : IInputObjectSite, _IServiceProvider {
			public Browser Browser = new Browser();
			public int OnFocusChangeIS(object punkObj, int fSetFocus) { return 0; }
			public void QueryService(ref Guid guid, ref Guid riid, out object Obj) { Obj = Browser; }
		}

		// The profiler's VSAnalyzerHandler registers a "tcp" channel in this process too, so the band's listener could not
		// register its own; a remoting application that no band named makes the band skip it.
		private static AnalyzerToolBand NewBand(Site site) {
			RemotingConfiguration.ApplicationName = "ViewStateAnalyzer";
			AnalyzerToolBand band = new AnalyzerToolBand();
			((IObjectWithSite)band).SetSite(site);
			return band;
		}

		// Runs the action and closes the message box it shows; returns the box's text (Mono's MessageBoxForm keeps it in msgbox_text).
		private static string Shown(ThreadStart action) {
			string text = null;
			// A Windows Forms timer ticks through the message loop that the modal box itself runs,
			// so the tick fires while action is still blocked inside the box.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate {
				Form box = Application.OpenForms[Application.OpenForms.Count - 1];
				text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
				box.Close();
			};
			timer.Start();
			action();
			timer.Dispose();
			return text;
		}

		[Fact]
		public void BeforeNavigate2OfVsaxAddsHeaderAndCutsPostData() {
			Site site = new Site();
			using (AnalyzerToolBand band = NewBand(site)) {
				// Go returning false means the band cancelled the .vsax navigation and navigated
				// again itself; the asserts check that second call: a VSAID header with the band's
				// listener port, and post data {65, 0} cut to {65}.
				Assert.False(site.Browser.Go("http://localhost/site/default.aspx.vsax", new byte[] { 65, 0 }));
				Assert.Equal("VSAID: " + band.Settings.ListenerPort + "\r\n", site.Browser.Headers);
				Assert.Equal(new byte[] { 65 }, site.Browser.PostData);
			}
		}

		[Fact]
		public void SourceSearchByIdTagAndFreeText() {
			using (AnalyzerToolBand band = NewBand(new Site())) {
				HtmlSource htmlSource = new HtmlSource(band);
				string html = "<html>\r\n<body>\r\n<div id=\"pnl\">f(1)</div>\r\n<input id=\"btnOne\" />\r\n</body>\r\n</html>";
				htmlSource.SetDocument(Page(html));
				RichTextBox source = ((NumberedTextBoxUC)htmlSource.Controls[0]).TextBox;
				// The rich text box holds line breaks as a single \n, so expected text and offsets
				// come from the converted string.
				string text = html.Replace("\r\n", "\n");
				Assert.Equal(text, source.Text);

				htmlSource.FindNew(new Research("btnOne", SearchTypes.ByID));
				// By ID the selection covers the whole id attribute; by tag name it covers the
				// opening "<input " with its trailing space; by free text it covers only the
				// literal.
				Assert.Equal(text.IndexOf("id=\"btnOne\""), source.SelectionStart);
				Assert.Equal("id=\"btnOne\"", source.SelectedText);
				htmlSource.FindNew(new Research("input", SearchTypes.ByTagName));
				Assert.Equal("<input ", source.SelectedText);
				htmlSource.FindNew(new Research("f(1)", SearchTypes.FreeText));
				Assert.Equal(text.IndexOf("f(1)"), source.SelectionStart);
				Assert.Equal("No others match found", Shown(htmlSource.FindNext));
				Assert.Equal("f(1)", source.SelectedText);

				// A key other than F3 goes to the band's active control; with none it is left to the browser.
				MSG key = new MSG();
				key.message = 0x100;
				key.wParam = 37;
				Assert.Equal(1, band.TranslateAcceleratorIO(ref key));
			}
		}

		[Fact]
		public void AnalyzesSearchSelectsReceivedControl() {
			using (AnalyzerToolBand band = NewBand(new Site())) {
				Analyzer analyzer = new Analyzer(band);
				System.Web.UI.Page page = new System.Web.UI.Page();
				WebControls.Panel panel = new WebControls.Panel();
				panel.ID = "pnl";
				page.Controls.Add(panel);
				ViewStateControl root = new ViewStateControl(null, panel);
				ViewStateControl[] buttons = new ViewStateControl[2];
				for (int i = 0; i < 2; i++) {
					WebControls.Button button = new WebControls.Button();
					button.ID = "btn" + i;
					panel.Controls.Add(button);
					buttons[i] = new ViewStateControl(root, button);
					root.VsControls.Add(buttons[i]);
				}
				// The private handler runs as if the communicator had just received this tree for
				// the address, with a null sender, which fills the analyzer's tree view.
				typeof(Analyzer).GetMethod("Comunicator_ViewStateReceived", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(analyzer, new object[] { null, new ViewStateReceivedEventArgs(root, "http://localhost/site/default.aspx.vsax") });
				TreeView tree = (TreeView)analyzer.Controls[0];

				// The uppercase query still reaches btn0 and then btn1 in tree order, so ID search
				// ignores case and matches part of an ID.
				analyzer.FindNew(new Research("BTN", SearchTypes.ByID));
				Assert.Same(buttons[0], tree.SelectedNode.Tag);
				analyzer.FindNext();
				Assert.Same(buttons[1], tree.SelectedNode.Tag);
				Assert.Equal("No others match found", Shown(analyzer.FindNext));
				Assert.Equal("No match found", Shown(delegate { analyzer.FindNew(new Research("lbl", SearchTypes.ByID)); }));
			}
		}

		[Fact]
		public void UndockedComparisonSharesWidthAndReturnsOnClose() {
			using (AnalyzerToolBand band = NewBand(new Site())) {
				band.AddSnapshot("one", DiffEngineTests.Tree(DiffEngineTests.With(new WebControls.Label(), "a")));
				band.AddSnapshot("two", DiffEngineTests.Tree(DiffEngineTests.With(new WebControls.Label(), "a"), DiffEngineTests.With(new WebControls.TextBox(), "b")));
				Snapshots snapshots = (Snapshots)StandInTests.Field(band, "snapshots");
				List<SnapshotItem> items = (List<SnapshotItem>)StandInTests.Field(snapshots, "snapshots");
				// Setting item1 and item2 picks the pair to compare, and RefreshSnapshots then
				// fills mainPanel with the comparison views.
				typeof(Snapshots).GetField("item1", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(snapshots, items[0]);
				typeof(Snapshots).GetField("item2", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(snapshots, items[1]);
				typeof(Snapshots).GetMethod("RefreshSnapshots", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(snapshots, null);
				Panel tabPanel = (Panel)StandInTests.Field(snapshots, "mainPanel");

				using (ComparerContainer container = new ComparerContainer(tabPanel)) {
					Panel panel = (Panel)StandInTests.Field(container, "mainPanel");
					// Undocking moves all three views out of the tab's panel into the window's
					// panel; closing the window puts them back with the comparer first and the
					// graph second.
					Assert.Equal(0, tabPanel.Controls.Count);
					Assert.Equal(3, panel.Controls.Count);
					// The two outer views share what the middle one leaves: with a client width of
					// 300 and a middle of 41, the third gets 259 / 2 = 129 and the first 130,
					// hence the range 0 to 1.
					Assert.Equal((panel.ClientRectangle.Width - panel.Controls[1].Width) / 2, panel.Controls[2].Width);
					Assert.InRange(panel.Controls[0].Width - panel.Controls[2].Width, 0, 1);
					container.Show();
					container.Close();
				}
				Assert.Equal(3, tabPanel.Controls.Count);
				Assert.IsType<SnapshotComparer>(tabPanel.Controls[0]);
				Assert.IsType<DiffGraph>(tabPanel.Controls[1]);
			}
		}

		private static ExplorerHost.PageDocument Page(string html) {
			return new ExplorerHost.PageDocument("http://localhost/", Encoding.UTF8.GetBytes(html));
		}

		[Fact]
		public void RawViewStateJoinsSplitFieldsAndFlagsBadData() {
			string split = "<input id=\"__VIEWSTATEFIELDCOUNT\" value=\"{0}\" /><input id=\"__VIEWSTATE\" value=\"/wEy\" /><input id=\"__VIEWSTATE1\" value=\"AA==\" />";
			// A count of 2 joins __VIEWSTATE and __VIEWSTATE1 in that order; a count of 3 names a
			// third field the page lacks, and the result is null rather than the two parts joined.
			Assert.Equal("/wEyAA==", RawViewState.GetViewState(Page(string.Format(split, 2))));
			Assert.Null(RawViewState.GetViewState(Page(string.Format(split, 3))));
			using (AnalyzerToolBand band = NewBand(new Site())) {
				RawViewState raw = new RawViewState(band);
				// The value is not valid base64, so switching to the decoded view puts the error
				// text in the source control.
				raw.SetDocument(Page("<input id=\"__VIEWSTATE\" value=\"#bad\" />"));
				((RadioButton)typeof(RawViewState).GetField("decodedButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(raw)).Checked = true;
				Assert.Equal("Invalid ViewState", ((Control)typeof(RawViewState).GetField("source", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(raw)).Text);
			}
		}
	}
}
