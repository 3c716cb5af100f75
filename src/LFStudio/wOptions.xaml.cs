using System.Windows;
using System.Windows.Controls;

namespace LFStudio
{
    /// <summary>
    /// Interaction logic for wOptions.xaml
    /// </summary>
	public partial class wOptions : System.Windows.Window
	{
        public wOptions()
        {
            // The named controls stay null until this runs.
            this.InitializeComponent();
        }
    }
}
