/*
 * Holds one word for AvalonEdit's completion window. The window shows it through Content, which is
 * just Text, and Complete writes it into the document.
 */
using System;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace LFStudio
{
    /// <summary>
    /// One word offered in the completion window.
    /// </summary>
    public class MyCompletionData : ICompletionData
    {
        public MyCompletionData(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public object Content
        {
            get { return Text; }
        }

        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            // Replaces the whole completion segment rather than inserting at the caret, so any
            // text already inside that segment is overwritten by Text.
            textArea.Document.Replace(completionSegment.Offset, completionSegment.Length, Text);
        }
    }
}
