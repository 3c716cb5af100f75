/*
 * Runs find, replace and replace-all on the text of AppGlobals.MainEditor. Find and single replace
 * continue from the shared AppGlobals.CurOffset, so repeated clicks walk forward through the text.
 * At the end they show a message instead of wrapping round. Replace-all ignores CurOffset and
 * scans from the start. All matching is ordinal and so case-sensitive, and the buttons do nothing
 * while the search box is empty.
 */
using System;
using System.Windows;

namespace LFStudio
{
    /// <summary>
    /// Interaction logic for wFind.xaml. Works on AppGlobals.MainEditor from AppGlobals.CurOffset.
    /// </summary>
	public partial class wFind : System.Windows.Window
	{
        // While false, closing only hides the window so MainWindow can show it again.
        public bool needClose = false;

        public wFind()
        {
            this.InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!needClose)
            {
                e.Cancel = true;
                Hide();
            }
        }

        // Selects the next match after AppGlobals.CurOffset and moves CurOffset past it.
        private bool FindNext()
        {
            ICSharpCode.AvalonEdit.TextEditor te = AppGlobals.MainEditor;
            // CurOffset is clamped because the text may have shrunk since it was set, and IndexOf
            // throws for a start past the end. At exactly the end, for example 10 in a
            // 10-character text, the search returns -1.
            int index = te.Text.IndexOf(tbFind.Text, Math.Min(AppGlobals.CurOffset, te.Text.Length), StringComparison.Ordinal);
            if (index == -1)
            {
                MessageBox.Show("\"" + tbFind.Text + "\" was not found.", Title);
                return false;
            }
            te.Select(index, tbFind.Text.Length);
            te.ScrollToLine(te.Document.GetLineByOffset(index).LineNumber);
            AppGlobals.CurOffset = index + tbFind.Text.Length;
            return true;
        }

        private void bFindNext_Click(object sender, RoutedEventArgs e)
        {
            if (tbFind.Text != "")
            {
                FindNext();
            }
        }

        // Replaces the selected match, then finds the next one.
        private void bReplace_Click(object sender, RoutedEventArgs e)
        {
            if (tbFind.Text == "")
            {
                return;
            }
            ICSharpCode.AvalonEdit.TextEditor te = AppGlobals.MainEditor;
            // Replaces only when the selection still holds exactly the search text. A selection
            // the user moved or edited is left alone, and the click just finds the next match.
            if (te.SelectionLength == tbFind.Text.Length && te.Document.GetText(te.SelectionStart, te.SelectionLength) == tbFind.Text)
            {
                int start = te.SelectionStart;
                te.Document.Replace(start, te.SelectionLength, tbReplace.Text);
                // Moving past the inserted text means a replacement that contains the search text,
                // such as "a" to "aa", is not matched again.
                AppGlobals.CurOffset = start + tbReplace.Text.Length;
            }
            FindNext();
        }

        private void bReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            if (tbFind.Text == "")
            {
                return;
            }
            ICSharpCode.AvalonEdit.TextEditor te = AppGlobals.MainEditor;
            int count = 0;
            int index = te.Text.IndexOf(tbFind.Text, StringComparison.Ordinal);
            while (index != -1)
            {
                te.Document.Replace(index, tbFind.Text.Length, tbReplace.Text);
                count++;
                // Resuming after the inserted text keeps the loop finite. For example, "aa" with
                // "a" replaced by "aa" ends as "aaaa" with a count of 2.
                index = te.Text.IndexOf(tbFind.Text, index + tbReplace.Text.Length, StringComparison.Ordinal);
            }
            MessageBox.Show(count + " replaced.", Title);
        }
    }
}
