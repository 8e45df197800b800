/*
 * Measures how large a TreeView or DataGridView must be to show its content without clipping. The
 * tree width is the furthest right edge of any node at any depth, plus a vertical scroll bar and
 * the border. The grid size adds up the visible column widths and row heights, plus whichever
 * headers are visible.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ValviDor.Windows.Forms
{
    public static class Helper
    {
        /// <summary>
        /// Visits a node's children before the node itself and keeps the largest right edge found
        /// in width.
        /// </summary>
        private static void GetFullTreeWidth(TreeNodeCollection nodes, ref int width)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Nodes.Count > 0)
                {
                    GetFullTreeWidth(node.Nodes, ref width);
                }
                width = Math.Max(width, node.Bounds.Right);
            }
        }

        public static int TreeViewIdealWidth(TreeView tv)
        {
            int width = 0;
            GetFullTreeWidth(tv.Nodes, ref width);
            // The scroll bar width is added whether or not a bar is shown.
            width += SystemInformation.VerticalScrollBarWidth;
            if (tv.BorderStyle == BorderStyle.Fixed3D)
            {
                width += SystemInformation.Border3DSize.Width * 2;
            }
            else if (tv.BorderStyle == BorderStyle.FixedSingle)
            {
                width += SystemInformation.BorderSize.Width * 2;
            }
            return width;
        }

        /// <summary>
        /// Borders and scroll bars are not included in the result.
        /// </summary>
        public static Size DataGridViewIdealSize(DataGridView dgv)
        {
            Size size = new Size();
            if (dgv.RowHeadersVisible)
            {
                size.Width = dgv.RowHeadersWidth;
            }
            for (int i = 0; i < dgv.Columns.Count; i++)
            {
                if (dgv.Columns[i].Visible)
                    size.Width += dgv.Columns[i].Width;
            }
            if (dgv.ColumnHeadersVisible)
            {
                size.Height = dgv.ColumnHeadersHeight;
            }
            for (int i = 0; i < dgv.Rows.Count; i++)
            {
                if (dgv.Rows[i].Visible)
                    size.Height += dgv.Rows[i].Height;
            }

            return size;
        }
    }
}
