// Plain stand-in for the AvalonDock library, written from this project's calls; only the members the project uses.
namespace AvalonDock
{
    // Whether a DockableContent is shown in its pane or hidden.
    public enum DockableContentState
    {
        Hidden,
        Docked
    }
}
