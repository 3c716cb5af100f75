using System;

namespace LFStudio
{
    /// <summary>
    /// Interaction logic for wException.xaml
    /// </summary>
	public partial class wException : System.Windows.Window
	{
        public wException(Exception e)
        {
            this.InitializeComponent();
            tbError.Text = e.ToString();
        }
    }
}
