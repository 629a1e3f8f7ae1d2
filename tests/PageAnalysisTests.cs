using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sylavel.ViewStateAnalyzer.WebProfiler;
using Xunit;

#pragma warning disable 618

namespace Sylavel.ViewStateAnalyzer.Tests {
	// A MarshalByRefObject like the band, so the comunicator's event reaches it.
	public class PageAnalysisTests : MarshalByRefObject {
		private ViewStateControl received;

		// The band's navigation: the VSAID header names the port of its listener.
		private class Request : SimpleWorkerRequest {
			private string port;
			public Request(string port, TextWriter output) : base("default.aspx.vsax", "", output) { this.port = port; }
			public override string[][] GetUnknownRequestHeaders() { return new string[][] { new string[] { "VSAID", port } }; }
		}

		private void Comunicator_ViewStateReceived(object s, ViewStateReceivedEventArgs e) {
			received = e.MainViewStateControl;
		}

		[Fact]
		public void PageTreeReachesBandListener() {
			// The band's listener, named apart from the client channel "tcp" that VSAnalyzerHandler registers in this process.
			BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
			serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Full;
			Hashtable properties = new Hashtable();
			properties["name"] = "band";
			properties["port"] = 0;
			TcpChannel channel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverSinkProvider);
			ChannelServices.RegisterChannel(channel, false);
			RemotingConfiguration.ApplicationName = "ViewStateAnalyzer";
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(ViewStateComunicator), "Comunicator", WellKnownObjectMode.Singleton);
			string port = new Uri(channel.GetUrlsForUri("Comunicator")[0]).Port.ToString();
			ViewStateComunicator comunicator = (ViewStateComunicator)Activator.GetObject(typeof(ViewStateComunicator), "tcp://localhost:" + port + "/ViewStateAnalyzer/Comunicator");
			comunicator.ViewStateReceived += new ViewStateReceivedEventHandler(Comunicator_ViewStateReceived);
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
			HttpContext.Current = new HttpContext(new Request(port, output));
			// After sending the tree, Render reads the cache through HttpRuntime.CacheInternal, which Mono has not: the request stops there.
			Assert.Throws<HttpUnhandledException>(delegate { page.ProcessRequest(HttpContext.Current); });
			HttpContext.Current.Response.Flush();
			ChannelServices.UnregisterChannel(channel);
			ViewStateControl lbl = received.VsControls[0].VsControls[0], pnl = received.VsControls[0].VsControls[1];
			Assert.Equal("lbl", lbl.Id);
			Assert.Contains("Hello", Encoding.UTF8.GetString(Convert.FromBase64String(lbl.ViewState)));
			Assert.False(pnl.EnableViewState);
			Assert.Null(pnl.ViewState);
			Assert.Equal("pnl", pnl.VsControls[0].IdParentControlWithViewStateDisabled);
			Assert.Equal("<span id=\"lbl\">Hello</span>", lbl.Html);
			Assert.Equal(lbl.Html, output.ToString().Substring(lbl.HtmlStartIndex, lbl.HtmlEndIndex - lbl.HtmlStartIndex));
			Assert.Matches("^<div id=\"pnl\">\\s*<span[^>]*></span>\\s*</div>$", pnl.Html);
			Assert.Equal(pnl.Html, output.ToString().Substring(pnl.HtmlStartIndex, pnl.HtmlEndIndex - pnl.HtmlStartIndex));
		}
	}
}
