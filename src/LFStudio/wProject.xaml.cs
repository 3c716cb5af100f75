/*
 * Edits a cProject's executable path, folder path and password. The constructor copies them into
 * the text boxes, and OK writes the boxes back into the same object, so the caller sees the
 * changes directly.
 */
using System.Windows;

namespace LFStudio
{
    /// <summary>
    /// Interaction logic for wProject.xaml
    /// </summary>
	public partial class wProject : System.Windows.Window
	{
        private cProject project;

        public wProject(cProject project)
        {
            this.InitializeComponent();
            this.project = project;
            tbPathToExe.Text = project.path_to_exe;
            tbPathToFolder.Text = project.path_to_folder;
            tbPass.Text = project.pass;
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            project.path_to_exe = tbPathToExe.Text;
            project.path_to_folder = tbPathToFolder.Text;
            project.pass = tbPass.Text;
            // Setting DialogResult closes a window shown with ShowDialog. Cancelling changes
            // nothing, since nothing is written back before OK.
            DialogResult = true;
        }
    }
}
