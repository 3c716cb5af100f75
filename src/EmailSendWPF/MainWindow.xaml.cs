/*
 * Copies the SMTP settings typed into the window into a new WPFEmailer and starts sending when
 * Send is clicked. The port is checked first, so a bad port stops the click before any emailer
 * exists. Only the user name, subject and body keep their surrounding spaces. The password comes
 * from the password box. Errors from sending come back through SendFailed and are shown through
 * the window's Dispatcher.
 */
using System;
using System.Windows;

namespace EmailSendWPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            int port;
            // The text is trimmed, so " 25 " parses as 25. Anything TryParse rejects, such as
            // empty text or "25a", shows the error and returns.
            if (!int.TryParse(txtPort.Text.Trim(), out port))
            {
                MessageBox.Show(this, "The port must be a number.", Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            WPFEmailer emailer = new WPFEmailer();
            emailer.Host = txtHost.Text.Trim();
            emailer.Port = port;
            emailer.User = txtUser.Text;
            emailer.Password = pwdPassword.Password;
            emailer.From = txtFrom.Text.Trim();
            emailer.To = txtTo.Text.Trim();
            emailer.CC = txtCC.Text.Trim();
            emailer.Subject = txtSubject.Text;
            emailer.Body = txtBody.Text;
            emailer.AttachmentPath = txtAttachment.Text.Trim();
            // IsChecked is a nullable bool, so comparing it with true turns both unchecked and the
            // indeterminate null into false.
            emailer.UseSSL = chkSSL.IsChecked == true;
            emailer.IsHtml = chkHtml.IsChecked == true;
            // The emailer gets the selected positions, not the texts, and SelectedIndex is -1
            // while nothing is selected.
            emailer.AuthenticationMode = cmbAuth.SelectedIndex;
            emailer.SendUsing = cmbSendUsing.SelectedIndex;
            // The failure comes on the sending thread, so the message box is shown on this one.
            emailer.SendFailed += delegate(Exception ex)
            {
                Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error)));
            };
            emailer.SendEmail();
        }
    }
}
