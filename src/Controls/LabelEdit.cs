/*
 * Label that paints its text with one-bit, grid-fitted rendering and exposes CreateGraphics again
 * as a public new member.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Garlavel.Controls
{
    public class LabelEdit : Label
    {
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            base.OnPaint(e);
        }

        public new Graphics CreateGraphics()
        {
            return base.CreateGraphics();
        }
    }
}
