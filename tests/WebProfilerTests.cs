/*
 * Exercise the web profiler's server-side pieces in process, without a web server.
 * RenderCacheValue builds an HttpContext by hand, asks the private GetHandler for the page that
 * shows one cache value, and returns that page's output with all whitespace removed. Other tests
 * check the cacheViewer configuration section, the events that a ViewStateControl reads from a
 * button, and the subclass of Page that VSAnalyzerHandler compiles.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Sylavel.ViewStateAnalyzer.WebProfiler;
using Sylavel.ViewStateAnalyzer.WebProfiler.CacheViewer;
using Xunit;

#pragma warning disable 618

namespace Sylavel.ViewStateAnalyzer.Tests {
	public class WebProfilerTests {
		// Under Mono the configuration read (HttpContext.GetAppConfig) needs the application's virtual path.
		private static string RenderCacheValue(string key, object value) {
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			StringWriter output = new StringWriter();
			// The request's URL lies under /site, and the string value test expects that path to
			// appear in the rendered page.
			HttpContext.Current = new HttpContext(new HttpRequest("default.aspx.vsax", "http://localhost/site/default.aspx.vsax", ""), new HttpResponse(output));
			MethodInfo getHandler = typeof(PageAnalyzerInternal).GetMethod("GetHandler", BindingFlags.Static | BindingFlags.NonPublic);
			((IHttpHandler)getHandler.Invoke(null, new object[] { key, value })).ProcessRequest(HttpContext.Current);
			// With all whitespace gone, the tests can match markup regardless of line breaks or
			// indentation; their expected strings therefore contain no spaces.
			return Regex.Replace(output.ToString(), "\\s+", "");
		}

		[Fact]
		public void StringCacheValuePage() {
			string html = RenderCacheValue("greeting", "hello");
			Assert.Contains("<title>greeting</title>", html);
			Assert.Contains("<pre>hello</pre>", html);
			Assert.Contains("/site/default.aspx.vsax", html);
			Assert.Contains("border-collapse", html);
		}

		[Fact]
		public void DataSetCacheValuePage() {
			System.Data.DataSet ds = new System.Data.DataSet();
			System.Data.DataTable customers = ds.Tables.Add("Customers");
			customers.Columns.Add("Name");
			customers.Columns.Add("City");
			customers.Rows.Add("Ann", "Rome");
			// A DBNull value is expected to render as an empty cell, as in the second Customers
			// row.
			customers.Rows.Add(DBNull.Value, "Oslo");
			ds.Tables.Add("Orders").Columns.Add("Id");
			ds.Tables["Orders"].Rows.Add("7");
			string html = RenderCacheValue("data", ds);
			Assert.Contains("<title>data</title>", html);
			Assert.Contains("<h2>Customers</h2><table><tr><th>Name</th><th>City</th></tr><tr><td>Ann</td><td>Rome</td></tr><tr><td></td><td>Oslo</td></tr></table>", html);
			Assert.Contains("<h2>Orders</h2><table><tr><th>Id</th></tr><tr><td>7</td></tr></table>", html);
		}

		[Fact]
		public void CacheViewerSectionGivesViewers() {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<cacheViewer xmlns='http://schemas.sylavel.com/CacheViewerConfig'><viewer clrType='System.Int32' typeHandler='H' priority='2'/></cacheViewer>");
			cacheViewer config = (cacheViewer)new CacheViewerSectionHandler().Create(null, null, doc.DocumentElement);
			Assert.Equal("System.Int32", config.viewer[0].clrType);
			Assert.Equal("H", config.viewer[0].typeHandler);
			// The priority comes back as the integer 2, read from the attribute's text.
			Assert.Equal(2, config.viewer[0].priority);
		}

		/// <summary>
		/// Left empty because only its method name is read back from the button's handler list.
		/// </summary>
		private void SendButton_Click(object sender, EventArgs e) {
		}

		[Fact]
		public void ButtonEventsReadFromControlsAnalyzes() {
			Page page = new Page();
			Button button = new Button();
			button.Click += new EventHandler(SendButton_Click);
			page.Controls.Add(button);
			// Each runtime finds its own field name for the event, and lists it once.
			EventAnalyze click = Assert.Single(new ViewStateControl(null, button).Events, delegate(EventAnalyze e) { return e.EventName == "Click"; });
			Assert.Equal("SendButton_Click", Assert.Single(click.Handlers).MethodName);
		}

		[Fact]
		public void PageAnalyzerCompilesOverPage() {
			// Under Mono HttpRuntime.CodegenDir is the domain's DynamicBase (the runner's domain has an ApplicationName).
			AppDomain.CurrentDomain.SetDynamicBase(Path.Combine(Path.GetTempPath(), "vsa-tests"));
			MethodInfo create = typeof(VSAnalyzerHandler).GetMethod("CreateInheritedClass", BindingFlags.Instance | BindingFlags.NonPublic);
			object analyzer = create.Invoke(new VSAnalyzerHandler(), new object[] { new Page() });
			// The compiled object is not a plain Page but a generated type named PageAnalyzer that
			// derives from Page.
			Assert.Equal("Sylavel.ViewStateAnalyzer.WebProfiler.PageAnalyzer", analyzer.GetType().FullName);
			Assert.IsAssignableFrom<Page>(analyzer);
		}
	}
}
