/*
 * Tests build control trees under a page, wrap them for the difference engine and compare its
 * report as text, one span per run of unchanged, replaced, deleted or added controls. BandTests
 * also uses Tree and With to make snapshots.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sylavel.ViewStateAnalyzer.VSAToolBand;
using Sylavel.ViewStateAnalyzer.VSAToolBand.DiffEngine;
using Sylavel.ViewStateAnalyzer.WebProfiler;
using Xunit;

namespace Sylavel.ViewStateAnalyzer.Tests {
	public class DiffEngineTests {
		// The page's tree, built the way the profiler builds it.
		internal static ViewStateControl Tree(params Control[] controls) {
			Page page = new Page();
			foreach (Control c in controls)
				page.Controls.Add(c);
			return Build(null, page);
		}

		/// <summary>
		/// Mirrors the control tree recursively, each wrapper pointing to its parent's wrapper and
		/// listing its children in control order.
		/// </summary>
		private static ViewStateControl Build(ViewStateControl parent, Control control) {
			ViewStateControl vsControl = new ViewStateControl(parent, control);
			foreach (Control c in control.Controls)
				vsControl.VsControls.Add(Build(vsControl, c));
			return vsControl;
		}

		internal static Control With(Control c, string id) {
			c.ID = id;
			return c;
		}

		/// <summary>
		/// Each span is written as status, source index, destination index and length, ended by
		/// ';', so a whole report compares as one string.
		/// </summary>
		private static string Diff(ViewStateControl source, ViewStateControl dest) {
			DifferenceEngine engine = new DifferenceEngine();
			engine.ProcessDiff(new ViewStateControlDiff(source), new ViewStateControlDiff(dest), DiffEngineLevel.SlowPerfect);
			StringBuilder sb = new StringBuilder();
			foreach (DiffResultSpan span in engine.DiffReport())
				sb.AppendFormat("{0} {1} {2} {3};", span.Status, span.SourceIndex, span.DestIndex, span.Length);
			return sb.ToString();
		}

		[Fact]
		public void EqualTreesGiveOneUnchangedSpan() {
			Assert.Equal("NoChange 0 0 2;", Diff(Tree(With(new Label(), "a"), With(new TextBox(), "b")), Tree(With(new Label(), "a"), With(new TextBox(), "b"))));
		}

		[Fact]
		public void IdLessControlUnderPanelWithViewStateOffSortsAfterIt() {
			Panel panel = (Panel)With(new Panel(), "p");
			panel.EnableViewState = false;
			panel.Controls.Add(new Label());
			ViewStateControl pnl = Tree(panel).VsControls[0], label = pnl.VsControls[0];
			// The ID-less label takes the ID of the panel above it with view state off, here "p".
			Assert.Equal("p", label.IdParentControlWithViewStateDisabled);
			Assert.False(label.HasId);
			// The control with an ID sorts first, whichever side is compared.
			Assert.True(((IComparable)pnl).CompareTo(label) < 0);
			Assert.True(((IComparable)label).CompareTo(pnl) > 0);
		}

		[Fact]
		public void ReplacedDeletedAndAddedControls() {
			// "b" changes type, "d" and "f" go, "e" comes; a side with no item covers no index >= 0.
			Assert.Equal("NoChange 0 0 1;Replace 1 1 1;DeleteSource 2 -2 2;NoChange 4 2 1;AddDestination -1 3 1;",
				Diff(Tree(With(new Label(), "a"), With(new Label(), "b"), With(new Label(), "d"), With(new Label(), "f"), With(new Label(), "c")),
					Tree(With(new Label(), "a"), With(new TextBox(), "b"), With(new Label(), "c"), With(new Label(), "e"))));
		}
	}
}
