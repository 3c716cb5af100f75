// Plain stand-in for the AvalonEdit library (ICSharpCode.AvalonEdit), written from this project's calls; only the members the project uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>The caret of an editor (the caret index of its inner TextBox).</summary>
    public class Caret
    {
        private readonly TextBox textBox;

        internal Caret(TextBox textBox)
        {
            this.textBox = textBox;
        }

        public int Offset
        {
            get { return textBox.CaretIndex; }
        }
    }

    /// <summary>The editing part of a <see cref="TextEditor"/>: its document, caret and typing events.</summary>
    public class TextArea
    {
        private bool textEnteringPassed;

        internal TextArea(TextBox textBox, TextDocument document)
        {
            TextBox = textBox;
            Document = document;
            Caret = new Caret(textBox);
            textBox.PreviewTextInput += OnPreviewTextInput;
            textBox.AddHandler(UIElement.TextInputEvent, new TextCompositionEventHandler(OnTextInput), true);
        }

        /// <summary>Raised (sender = this TextArea) before typed text is inserted; setting Handled stops the insertion.</summary>
        public event TextCompositionEventHandler TextEntering;

        /// <summary>Raised (sender = this TextArea) after typed text was inserted.</summary>
        public event TextCompositionEventHandler TextEntered;

        public TextDocument Document { get; }

        public Caret Caret { get; }

        /// <summary>The TextBox that shows and edits the text.</summary>
        internal TextBox TextBox { get; }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextEntering?.Invoke(this, e);
            textEnteringPassed = !e.Handled;
        }

        private void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only when the text got past TextEntering (the TextBox inserts it before this runs).
            if (textEnteringPassed)
            {
                textEnteringPassed = false;
                TextEntered?.Invoke(this, e);
            }
        }
    }
}
