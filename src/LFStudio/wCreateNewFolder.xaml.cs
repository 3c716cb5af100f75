using System.Windows;

namespace LFStudio
{
    /// <summary>
    /// Interaction logic for wCreateNewFolder.xaml
    /// </summary>
	public partial class wCreateNewFolder : System.Windows.Window
	{
        // The name entered, set when OK is pressed.
        public string foldername;

        public wCreateNewFolder()
        {
            this.InitializeComponent();
            tbFolderName.Focus();
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            foldername = tbFolderName.Text;
            DialogResult = true;
        }
    }
}
