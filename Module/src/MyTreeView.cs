using System.Drawing;
using System.Windows.Forms;

namespace Module
{
    /// <summary>
    /// TreeView that draws each node's text itself (DrawMode OwnerDrawText), the selected node highlighted
    /// </summary>
    public class MyTreeView : TreeView
    {
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            bool Selected = (e.State & TreeNodeStates.Selected) != 0;
            Font NodeFont = e.Node.NodeFont ?? Font;
            Rectangle Bounds = e.Node.Bounds;
            Bounds.Width = TextRenderer.MeasureText(e.Node.Text, NodeFont).Width;

            using (Brush Back = new SolidBrush(Selected ? SystemColors.Highlight : BackColor))
            {
                e.Graphics.FillRectangle(Back, Bounds);
            }
            TextRenderer.DrawText(e.Graphics, e.Node.Text, NodeFont, Bounds,
                Selected ? SystemColors.HighlightText : ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            base.OnDrawNode(e);
        }
    }
}
