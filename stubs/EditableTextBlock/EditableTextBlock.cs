// Plain stand-in for the Borgstrup.EditableTextBlock library, written from this project's calls; only the members the project uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Borgstrup.EditableTextBlock
{
    // Shows string.Format(TextFormat, Text) as its Content; in edit mode a TextBox takes its place.
    // The string makes WPF build the TextBlock in the template, so a click's Source is this control.
    public class EditableTextBlock : UserControl
    {
        private readonly TextBox textBox = new TextBox();
        private string text = string.Empty;
        private string textFormat = "{0}";
        private bool isInEditMode;

        // Text as it was when the current edit started; Escape puts it back.
        public string oldText;

        public EditableTextBlock()
        {
            IsEditable = true;
            textBox.Loaded += OnTextBoxLoaded;
            textBox.TextChanged += OnTextBoxTextChanged;
            textBox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
            textBox.LostKeyboardFocus += OnTextBoxLostKeyboardFocus;
            UpdateContent();
        }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                UpdateContent();
                if (isInEditMode && textBox.Text != text)
                {
                    textBox.Text = text;
                }
            }
        }

        // Format with one placeholder, {0}, for Text.
        public string TextFormat
        {
            set
            {
                textFormat = value;
                UpdateContent();
            }
        }

        // When false, IsInEditMode cannot be turned on.
        public bool IsEditable { get; set; }

        public bool IsInEditMode
        {
            set
            {
                if (value == isInEditMode || (value && !IsEditable))
                {
                    return;
                }
                isInEditMode = value;
                if (value)
                {
                    oldText = Text;
                    textBox.Text = Text;
                    Content = textBox;
                }
                else
                {
                    UpdateContent();
                }
            }
        }

        private void UpdateContent()
        {
            if (!isInEditMode)
            {
                Content = string.Format(textFormat, text);
            }
        }

        // The TextBox can take focus only once it is in the tree.
        private void OnTextBoxLoaded(object sender, RoutedEventArgs e)
        {
            textBox.Focus();
            textBox.SelectAll();
        }

        // Text follows the TextBox as the user types.
        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (isInEditMode)
            {
                Text = textBox.Text;
            }
        }

        // Runs after PreviewKeyDown handlers on this control, so they see Text before editing ends.
        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                IsInEditMode = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                IsInEditMode = false;
                Text = oldText;
                e.Handled = true;
            }
        }

        // Losing focus during an edit puts oldText back as Escape does, except to the TextBox's own Cut/Copy/Paste menu.
        private void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            FrameworkElement newFocus = e.NewFocus as FrameworkElement;
            if (!isInEditMode || newFocus is ContextMenu || (newFocus != null && newFocus.Parent is ContextMenu))
            {
                return;
            }
            IsInEditMode = false;
            Text = oldText;
        }
    }
}
