using System.IO;
using System.Web.UI;

namespace Sylavel.ViewStateAnalyzer.WebProfiler {
	/// <summary>
	/// Compiled at run time by VSAnalyzerHandler.CreateInheritedClass, which puts the requested
	/// page's own class in place of the base class below.
	/// </summary>
	public class PageAnalyzer : System.Web.UI.Page {
		private PageAnalyzerInternal pageAnalyzerInternal;

		public PageAnalyzer() {
			this.pageAnalyzerInternal = new PageAnalyzerInternal(this);
		}

		protected override void SavePageStateToPersistenceMedium(object state) {
			this.pageAnalyzerInternal.SavePageStateToPersistenceMediumBefore(state);
			base.SavePageStateToPersistenceMedium(state);
			this.pageAnalyzerInternal.SavePageStateToPersistenceMediumAfter(state);
		}

		protected override HtmlTextWriter CreateHtmlTextWriter(TextWriter tw) {
			return this.pageAnalyzerInternal.CreateHtmlTextWriter(base.CreateHtmlTextWriter(tw));
		}

		protected override void Render(HtmlTextWriter writer) {
			base.Render(writer);
			this.pageAnalyzerInternal.Render(writer);
		}
	}
}
