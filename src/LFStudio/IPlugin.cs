namespace LFStudio
{
    /// <summary>
    /// The contract a plugin in the Plugins folder exports.
    /// </summary>
    public interface IPlugin
    {
        // The text of the plugin's item in the Plugins menu.
        string Name { get; }
        // Called once when the plugin is loaded.
        void SilentExecute(Host host);
        // Called when the user clicks the plugin's menu item.
        void NormalExecute();
    }
}
