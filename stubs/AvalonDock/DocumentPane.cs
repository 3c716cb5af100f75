// Plain stand-in for the AvalonDock library, written from this project's calls; only the members the project uses.
using System.Windows.Controls;

namespace AvalonDock
{
    // Holds the DocumentContent tabs; the DockingManager shows documents here.
    public class DocumentPane : TabControl
    {
    }
}
