/*
 * Builds four fixed context menus in the constructor: one for the projects root, one for a
 * project, one for a folder and one for a file. No click handlers are attached here, so each
 * item's meaning comes from its header and position. The project menu and the folder menu each get
 * their own Add submenu from AddMenu, because a WPF MenuItem can belong to only one parent menu.
 */
using System.Windows.Controls;

namespace LFStudio
{
    /// <summary>
    /// Context menus of the project explorer. MainWindow wires their items by index.
    /// </summary>
    public class ContextMenuCollections
    {
        public ContextMenu cmProjects = new ContextMenu();
        public ContextMenu cmProject = new ContextMenu();
        public ContextMenu cmFolder = new ContextMenu();
        public ContextMenu cmFile = new ContextMenu();

        public ContextMenuCollections()
        {
            cmProjects.Items.Add(new MenuItem() { Header = "New project" });
            cmProjects.Items.Add(new MenuItem() { Header = "Add existing project" });

            cmProject.Items.Add(new MenuItem() { Header = "Run game" });
            // Add sits at index 1 in cmProject but at index 0 in cmFolder, so code that reaches
            // items by position needs different indices for the two menus.
            cmProject.Items.Add(AddMenu());
            cmProject.Items.Add(new MenuItem() { Header = "Delete project" });
            cmProject.Items.Add(new MenuItem() { Header = "Properties" });

            cmFolder.Items.Add(AddMenu());
            cmFolder.Items.Add(new MenuItem() { Header = "Delete folder" });

            cmFile.Items.Add(new MenuItem() { Header = "Open" });
            cmFile.Items.Add(new MenuItem() { Header = "Delete" });
        }

        private MenuItem AddMenu()
        {
            MenuItem add = new MenuItem() { Header = "Add" };
            add.Items.Add(new MenuItem() { Header = "New file" });
            add.Items.Add(new MenuItem() { Header = "Existing file" });
            add.Items.Add(new MenuItem() { Header = "New folder" });
            return add;
        }
    }
}
