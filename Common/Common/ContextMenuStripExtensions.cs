using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Lorvolin.CA.OutlookIntegrationCommon.Common
{
    /// <summary>
    /// Shared by the contact, call and presence menus.
    /// </summary>
    internal static class ContextMenuStripExtensions
    {
        /// <summary>Removes and disposes the menu's entries.</summary>
        internal static void ClearItems(this ContextMenuStrip contextMenu)
        {
            List<ToolStripItem> oldItems = contextMenu.Items.Cast<ToolStripItem>().ToList();
            contextMenu.Items.Clear();
            foreach (ToolStripItem oldItem in oldItems)
            {
                oldItem.Dispose();
            }
        }

        /// <summary>Replaces the menu's entries and opens it at screen position (left, top).</summary>
        internal static void ShowItems(this ContextMenuStrip contextMenu, IList<ToolStripItem> items, int left, int top)
        {
            contextMenu.ClearItems();
            contextMenu.Items.AddRange(items.ToArray());
            contextMenu.Show(new Point(left, top));
        }
    }
}
