/*
 * A RichTextBox that, on message 791, lets the base class paint first. Then, for non-client
 * painting with visual styles and a Fixed3D border, it draws a themed border line around the
 * control and a window-coloured line just inside it.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
    public class XPRichTextBox : RichTextBox
    {
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 791)
                WmPrint(ref m);
            else
                base.WndProc(ref m);
        }

        // Paint the border
        private void WmPrint(ref Message m)
        {
            // Allow normal printing to occur
            base.WndProc(ref m);

            // Paint the border color
            const int PRF_NONCLIENT = 0x00000002;
            bool nonClient = (PRF_NONCLIENT & (int)m.LParam) != 0;
            if (nonClient && Application.RenderWithVisualStyles &&
                this.BorderStyle == BorderStyle.Fixed3D)
            {
                using (Graphics g = Graphics.FromHdc(m.WParam))
                {
                    // Width and height are reduced by one because DrawRectangle's outline covers
                    // one extra pixel. A 100x20 control gives an outline over 0,0–99,19, and
                    // Inflate(-1,-1) gives the inner line over 1,1–98,18.
                    Rectangle rect = new Rectangle(0, 0, this.Size.Width - 1, this.Size.Height - 1);
                    using (Pen pen = new Pen(System.Windows.Forms.VisualStyles.VisualStyleInformation.TextControlBorder))
                        g.DrawRectangle(pen, rect);
                    rect.Inflate(-1, -1);
                    g.DrawRectangle(System.Drawing.SystemPens.Window, rect);
                }
            }
        }
    }
}
