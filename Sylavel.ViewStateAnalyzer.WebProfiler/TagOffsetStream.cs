/*
 * A StringWriter that keeps everything written to it in its StringBuilder and, unless SkipOutput
 * is set, also passes each write on to the wrapped writer, so rendered HTML both reaches the
 * response and stays available for slicing. RenderControl uses buffer lengths as offsets for each
 * control's HTML.
 */
using System.Text;
using System.Web;
using System.Web.UI;

namespace Sylavel.ViewStateAnalyzer.WebProfiler {
	/// <summary>
	/// Descrizione di riepilogo per TagOffsetStream.
	/// </summary>
	public class TagOffsetStream : System.IO.StringWriter {
		private System.IO.TextWriter _baseWriter;
		private StringBuilder sb;
		public bool SkipOutput;

		public TagOffsetStream(StringBuilder sb, System.IO.TextWriter baseWriter) : base(sb) {
			this.sb = sb;
			_baseWriter = baseWriter;
		}


		public override System.Text.Encoding Encoding {
			get {
				return _baseWriter.Encoding;
			}
		}

		public override void Write(char value) {
			base.Write(value);
			if(!SkipOutput)
				_baseWriter.Write(value);
		}

		public override void Write(string value) {
			base.Write(value);
			if(!this.SkipOutput)
				_baseWriter.Write(value);
		}

		public override void Write(char[] buffer, int index, int count) {
			base.Write(buffer, index, count);
			if(!SkipOutput)
				_baseWriter.Write(buffer, index, count);
		}

		/// <summary>
		/// Empties only the recorded copy; output that was already passed on is unaffected.
		/// </summary>
		public void Clear() {
			sb.Remove(0, sb.Length);
		}

		/// <summary>
		/// Example: if the buffer holds 100 characters when a container starts and its first child
		/// renders 40, that child gets the Html from 100 to 140, and the container's running index
		/// moves to 140 for the next child.
		/// </summary>
		public void RenderControl(HtmlTextWriter output, Control container, ViewStateControl mainVSControl) {
			ViewStateControl vsc = getVSControl(mainVSControl, container);
			int sbLen = this.sb.Length;
			vsc.startIndex = sbLen;
			vsc.index = sbLen;

			for (int i = 0; i < container.Controls.Count; i++) {
				container.Controls[i].RenderControl(output);
				ViewStateControl child = getVSControl(mainVSControl, container.Controls[i]);
				if (child != null) {
					string html = sb.ToString(child.Parent.index, sb.Length - child.Parent.index);
					child.HtmlStartIndex = child.Parent.index;
					child.HtmlEndIndex = sb.Length;
					child.Html = html;
					child.Parent.index = sb.Length;
				}
			}


			if (vsc != null) {
				if (vsc.Parent != null || container is Page) {
					int parentStartIndex = vsc.Parent == null ? 0 : vsc.Parent.startIndex;
					// A parent that never rendered through this method keeps startIndex at -1, so
					// no HTML is assigned.
					if (parentStartIndex >= 0) {
						string html = sb.ToString(parentStartIndex, sb.Length - parentStartIndex);
						vsc.Html = html;
						vsc.HtmlStartIndex = parentStartIndex;
						vsc.HtmlEndIndex = sb.Length;
					}
				}
			}
		}

		/// <summary>
		/// Searches depth first by control reference from the root, and returns null when the
		/// control is not in the tree.
		/// </summary>
		private ViewStateControl getVSControl(ViewStateControl mainVSControl, Control c) {
			if (mainVSControl.control == c)
				return mainVSControl;

			for (int i = 0; i < mainVSControl.VsControls.Count; i++) {
				if (mainVSControl.VsControls[i].control == c)
					return mainVSControl.VsControls[i];

				ViewStateControl child = getVSControl(mainVSControl.VsControls[i], c);
				if (child != null)
					return child;
			}

			return null;
		}
	}
}
