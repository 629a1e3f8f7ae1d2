using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	public class BorderLabel : Label
	{
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			base.OnPaintBackground (pevent);
			using (Pen p = new Pen(SystemColors.MenuHighlight,1))
			{
				p.DashStyle = DashStyle.Dot;
				// Right is exclusive, so Right - 1 keeps the dotted line inside the repainted
				// area's right edge.
				pevent.Graphics.DrawLine(p, pevent.ClipRectangle.Right - 1, pevent.ClipRectangle.Top, pevent.ClipRectangle.Right - 1, pevent.ClipRectangle.Bottom);
			}
		}
	}
}
