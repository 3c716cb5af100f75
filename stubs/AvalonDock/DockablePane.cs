// Plain stand-in for the AvalonDock library, written from this project's calls; only the members the project uses.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    // Holds DockableContent tabs; it collapses while none of them is docked.
    public class DockablePane : TabControl
    {
        // Called by a DockableContent whose State changed.
        internal void UpdateVisibility()
        {
            List<DockableContent> docked = Items.OfType<DockableContent>()
                .Where(c => c.State == DockableContentState.Docked)
                .ToList();

            // A hidden tab must not stay selected, or its content would still show.
            if (!docked.Contains(SelectedItem as DockableContent))
            {
                SelectedItem = docked.FirstOrDefault();
            }
            Visibility = docked.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
