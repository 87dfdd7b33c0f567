/*
 * Supplies a shared tool strip renderer that skips border painting, plus split container and grid
 * view subclasses that add nothing to their base controls.
 */
using System.Windows.Forms;

namespace WinForms
{
    /// <summary>
    /// Draws tool strips without borders.
    /// </summary>
    public class FlatToolStripRenderer : ToolStripProfessionalRenderer
    {
        public static readonly FlatToolStripRenderer Instance = new FlatToolStripRenderer();

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
        }
    }

    public class NiceSplitContainer : SplitContainer
    {
    }

    public class GridView : DataGridView
    {
    }
}
