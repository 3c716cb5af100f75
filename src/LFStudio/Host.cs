using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LFStudio
{
    /// <summary>
    /// What the main window hands to plugins.
    /// </summary>
    public class Host
    {
        public Grid AppGrid;
        public StatusBar statusbar;
    }
}
