using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ExplorerHost;
using Sylavel.ViewStateAnalyzer.VSAToolBand;
using Sylavel.ViewStateAnalyzer.WebProfiler;
using Xunit;

namespace Sylavel.ViewStateAnalyzer.Tests {
	public class StandInTests {
		/// <summary>
		/// A Pair whose first item is "Visits", so the decoder's first frame should show that
		/// string as the first child of its first node.
		/// </summary>
		private static string ViewState = new System.Web.UI.ObjectStateFormatter().Serialize(new System.Web.UI.Pair("Visits", 3));
		private static string Page = "<html><body><form><input type=\"hidden\" name=\"__VIEWSTATE\" id=\"__VIEWSTATE\" value=\"" + ViewState + "\" /></form></body></html>";

		internal static object Field(object o, string name) {
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		// Serves Page to every request and records each request's path and its VSAID, CACHEKEY and CACHEISPUBLIC headers.
		private static string Serve(ArrayList requests) {
			// Binding port 0 lets the system pick a free loopback port; the probe is stopped so
			// that HttpListener can claim the same port for its prefix.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Thread thread = new Thread(delegate() {
				while (true) {
					HttpListenerContext context = listener.GetContext();
					// The test thread reads requests.Count while this thread adds to it, and
					// ArrayList does not synchronize itself.
					lock (requests)
						requests.Add(context.Request.Url.AbsolutePath + " " + context.Request.Headers["VSAID"] + " " + context.Request.Headers["CACHEKEY"] + " " + context.Request.Headers["CACHEISPUBLIC"]);
					byte[] body = Encoding.UTF8.GetBytes(Page);
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});
			// The loop never ends and the listener is never stopped, so the thread must be a
			// background thread to let the test process exit.
			thread.IsBackground = true;
			thread.Start();
			return prefix + "Default.aspx";
		}

		// The profiler's VSAnalyzerHandler registers its own "tcp" channel in this test process, so the band skips its
		// listener under a remoting application that no band named (see BandTests).
		private static AnalyzerToolBand Open(string url, out ExplorerForm form) {
			System.Runtime.Remoting.RemotingConfiguration.ApplicationName = "ViewStateAnalyzer";
			form = new ExplorerForm(url);
			form.Show();
			AnalyzerToolBand band = (AnalyzerToolBand)Field(form, "band");
			Control source = ((NumberedTextBoxUC)Field(Field(band, "htmlSource"), "source")).TextBox;
			DateTime end = DateTime.Now.AddSeconds(20);
			// Pumps messages until the band's source box fills or 20 seconds pass; on timeout it
			// returns anyway, and the callers' assertions then fail.
			while (source.Text.Length == 0 && DateTime.Now < end)
				Application.DoEvents();
			return band;
		}

		[Fact]
		public void PageShowsSourceAndViewState() {
			ExplorerForm form;
			AnalyzerToolBand band = Open(Serve(new ArrayList()), out form);
			using (form) {
				Assert.Equal(Page, ((NumberedTextBoxUC)Field(Field(band, "htmlSource"), "source")).TextBox.Text);
				Assert.Equal(ViewState, ((Control)Field(Field(band, "rawViewState"), "source")).Text);
				TreeNode root = ((TreeView)Field(Field(band, "decoder"), "decodedTreeView")).Nodes[0];
				Assert.Equal("Frame 1", root.Text);
				Assert.Equal("Visits", root.Nodes[0].Nodes[0].Text);
			}
		}

		[Fact]
		public void AnalyzeSendsListenerPortToVsax() {
			ArrayList requests = new ArrayList();
			ExplorerForm form;
			AnalyzerToolBand band = Open(Serve(requests), out form);
			using (form) {
				((ToolStripButton)Field(band, "toolStripAnalyzeButton")).PerformClick();
				DateTime end = DateTime.Now.AddSeconds(20);
				while (requests.Count < 2 && DateTime.Now < end)
					Application.DoEvents();
				// requests[0] is the first navigation; Analyze makes the second request to the
				// .vsax path, carrying the listener port and no cache headers.
				Assert.Equal("/Default.aspx.vsax " + band.Settings.ListenerPort + "  ", requests[1]);
			}
		}

		[Fact]
		public void CacheViewerViewValueAsksForTheKey() {
			ArrayList requests = new ArrayList();
			ExplorerForm form;
			// The page is opened at its .vsax path, so the first request already goes there and
			// the View Value request repeats that path with the key headers.
			AnalyzerToolBand band = Open(Serve(requests) + ".vsax", out form);
			using (form) {
				((TabControl)Field(band, "tabControl")).SelectedTab = (TabPage)Field(band, "tabCacheViewerPage");
				object cacheViewer = Field(band, "cacheViewer");
				List<CacheEntry> cache = new List<CacheEntry>();
				cache.Add(new CacheEntry());
				cache[0].Key = "greeting";
				cache[0].IsPublic = true;
				// Feeds the viewer a one-entry cache list directly through its private event
				// handler, in place of a list received over the band's connection.
				cacheViewer.GetType().GetMethod("Comunicator_CacheReceived", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cacheViewer, new object[] { null, new CacheReceivedEventArgs(cache) });
				ListViewItem item = ((ListView)Field(cacheViewer, "listView")).Items[0];
				Assert.Equal("listViewGroupPublic", item.Group.Name);
				item.Selected = true;
				((ToolStripMenuItem)Field(cacheViewer, "toolStripMenuViewValue")).PerformClick();
				DateTime end = DateTime.Now.AddSeconds(20);
				while (requests.Count < 2 && DateTime.Now < end)
					Application.DoEvents();
				// CACHEISPUBLIC carries the entry's IsPublic value, here True.
				Assert.Equal("/Default.aspx.vsax " + band.Settings.ListenerPort + " greeting True", requests[1]);
			}
		}
	}
}
