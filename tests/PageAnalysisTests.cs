using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ExplorerHost;
using Sylavel.ViewStateAnalyzer.VSAToolBand;
using Sylavel.ViewStateAnalyzer.WebProfiler;
using Xunit;
using Forms = System.Windows.Forms;

namespace Sylavel.ViewStateAnalyzer.Tests {
	public class PageAnalysisTests {
		// Internet Explorer's process, apart from the profiler's: the stand-in's window, whose band opens its own listener.
		public class Explorer : MarshalByRefObject {
			private ExplorerForm form = new ExplorerForm("http://127.0.0.1:1/");
			// A second window of the same browser: its band shares the first one's listener.
			private ExplorerForm second = new ExplorerForm("http://127.0.0.1:1/");

			private static object Field(object o, string name) {
				return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
			}

			public int Open() {
				form.Show();
				second.Show();
				return ((AnalyzerToolBand)Field(second, "band")).Settings.ListenerPort;
			}

			// Pumps the band's messages until the Analyzes tab shows a tree; returns it as indented lines, grey ones marked.
			public string Tree(out ViewStateControl page) {
				Forms.TreeView tree = (Forms.TreeView)Field(Field(Field(second, "band"), "analyzer"), "stateTreeView");
				DateTime end = DateTime.Now.AddSeconds(20);
				while (tree.Nodes.Count == 0 && DateTime.Now < end)
					Forms.Application.DoEvents();
				page = (ViewStateControl)tree.Nodes[1].Nodes[0].Tag;
				string text = Text(tree.Nodes[1], "");
				second.Dispose();
				form.Dispose();
				return text;
			}

			private static string Text(Forms.TreeNode node, string indent) {
				string text = indent + node.Text + (node.ForeColor == Analyzer.GrayColor ? " (grey)" : "") + "\n";
				foreach (Forms.TreeNode child in node.Nodes)
					text += Text(child, indent + " ");
				return text;
			}
		}

		// The band's navigation: the VSAID header names the port of its listener.
		private class Request : SimpleWorkerRequest {
			private string port;
			public Request(string port, TextWriter output) : base("default.aspx.vsax", "", output) { this.port = port; }
			public override string[][] GetUnknownRequestHeaders() { return new string[][] { new string[] { "VSAID", port } }; }
		}

		[Fact]
		public void PageTreeReachesAnalyzesTab() {
			AppDomain domain = AppDomain.CreateDomain("Internet Explorer", null, AppDomain.CurrentDomain.BaseDirectory, null, false);
			Explorer explorer = (Explorer)domain.CreateInstanceAndUnwrap(typeof(Explorer).Assembly.FullName, typeof(Explorer).FullName);
			string port = explorer.Open().ToString();
			// The listener takes connections from this machine only.
			IPEndPoint[] listeners = Array.FindAll(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(), delegate(IPEndPoint e) { return e.Port.ToString() == port; });
			Assert.NotEmpty(listeners);
			Assert.True(Array.TrueForAll(listeners, delegate(IPEndPoint e) { return IPAddress.IsLoopback(e.Address); }));
			// The application's paths that a hosted SimpleWorkerRequest and Mono's configuration read.
			string site = Path.Combine(Path.GetTempPath(), "vsa-tests");
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			AppDomain.CurrentDomain.SetData(".appPath", site);
			AppDomain.CurrentDomain.SetDynamicBase(site);
			MethodInfo create = typeof(VSAnalyzerHandler).GetMethod("CreateInheritedClass", BindingFlags.Instance | BindingFlags.NonPublic);
			Page page = (Page)create.Invoke(new VSAnalyzerHandler(), new object[] { new Page() });
			page.Init += delegate {
				// The form makes the page save its view state, as in any real page.
				HtmlForm form = new HtmlForm();
				page.Controls.Add(form);
				Label label = new Label();
				label.ID = "lbl";
				form.Controls.Add(label);
				label.Text = "Hello";
				Panel panel = new Panel();
				panel.ID = "pnl";
				panel.EnableViewState = false;
				form.Controls.Add(panel);
				panel.Controls.Add(new Label());
			};
			StringWriter output = new StringWriter();
			Exception error = null;
			// The server works while the band's UI thread (this one, in the other domain) pumps the tree it receives.
			Thread server = new Thread(delegate() {
				HttpContext.Current = new HttpContext(new Request(port, output));
				try { page.ProcessRequest(HttpContext.Current); } catch (Exception ex) { error = ex; }
				HttpContext.Current.Response.Flush();
			});
			server.Start();
			ViewStateControl received;
			string tree = explorer.Tree(out received);
			server.Join();
			AppDomain.Unload(domain);
			// After sending the tree, Render reads the cache through HttpRuntime.CacheInternal, which Mono has not: the request stops there.
			Assert.IsType<HttpUnhandledException>(error);
			// Mono keeps the label's Text in a Hashtable, which the tab shows with no value under ViewState.
			Assert.Equal("http://127.0.0.1/default.aspx.vsax\n __Page: Unknown type\n  Controls\n   ctl00: HtmlForm\n    Controls\n     lbl: Label\n      ViewState\n     pnl: Panel (grey)\n      Controls\n       ctl01: Label (grey)\n", tree);
			ViewStateControl lbl = received.VsControls[0].VsControls[0], pnl = received.VsControls[0].VsControls[1];
			Assert.Contains("Hello", Encoding.UTF8.GetString(Convert.FromBase64String(lbl.ViewState)));
			Assert.Equal("<span id=\"lbl\">Hello</span>", lbl.Html);
			Assert.Equal(lbl.Html, output.ToString().Substring(lbl.HtmlStartIndex, lbl.HtmlEndIndex - lbl.HtmlStartIndex));
			Assert.Matches("^<div id=\"pnl\">\\s*<span[^>]*></span>\\s*</div>$", pnl.Html);
			Assert.Equal(pnl.Html, output.ToString().Substring(pnl.HtmlStartIndex, pnl.HtmlEndIndex - pnl.HtmlStartIndex));
		}
	}
}
