/*
 * Two menu renderers: one paints backgrounds only for drop-downs, leaving top-level strips
 * unpainted; the other draws item text 3 pixels lower in the system menu-text colour, ignoring
 * item colours.
 */
using System.Windows.Forms;
using System.Drawing;

namespace TimeCalc
{
    class CustomProfessionalRenderer : ToolStripProfessionalRenderer
    {
        protected override void OnRenderToolStripBackground
                                (ToolStripRenderEventArgs e)
        {
            if (e.ToolStrip.IsDropDown)
            {
                base.OnRenderToolStripBackground(e);
            }
        }
    }

    class CustomProfessionalRendererContext : ToolStripProfessionalRenderer
    {
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            Rectangle textRect = e.TextRectangle;
            textRect.Offset(0, 3);
            e.Graphics.DrawString(e.Text, e.TextFont, SystemBrushes.MenuText, textRect);
        }
    }
}
