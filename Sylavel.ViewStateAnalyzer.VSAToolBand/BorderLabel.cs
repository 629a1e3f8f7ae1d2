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
				// Right is exclusive, so Right - 1 keeps the dotted line on the label's own right
				// edge, over the height of the repainted area.
				pevent.Graphics.DrawLine(p, this.ClientRectangle.Right - 1, pevent.ClipRectangle.Top, this.ClientRectangle.Right - 1, pevent.ClipRectangle.Bottom);
			}
		}
	}
}
