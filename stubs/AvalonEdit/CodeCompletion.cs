// Plain stand-in for the AvalonEdit library (ICSharpCode.AvalonEdit), written from this project's calls; only the members the project uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>One entry of a completion list.</summary>
    public interface ICompletionData
    {
        string Text { get; }

        /// <summary>What the list shows for the entry.</summary>
        object Content { get; }

        /// <summary>Inserts the entry; completionSegment is the text typed since the window opened.</summary>
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    /// <summary>The entries of a <see cref="CompletionWindow"/>.</summary>
    public class CompletionList
    {
        public IList<ICompletionData> CompletionData { get; } = new ObservableCollection<ICompletionData>();
    }

    /// <summary>
    /// A popup listing completion entries below the caret. The editor keeps the keyboard focus and passes it its keys:
    /// Up and Down move the selection, Enter or Tab completes the selected entry, Escape closes it.
    /// The selection follows the text typed since it opened; it closes when the editor loses keyboard focus.
    /// Double-click also completes an entry.
    /// </summary>
    public class CompletionWindow : Popup
    {
        private readonly TextArea textArea;
        private readonly int startOffset;
        private readonly ListBox listBox;

        public CompletionWindow(TextArea textArea)
        {
            this.textArea = textArea;
            startOffset = textArea.Caret.Offset;
            CompletionList = new CompletionList();

            // Nothing in the list takes the focus, so a click does not close it.
            listBox = new ListBox { MinWidth = 150, MaxHeight = 250, Focusable = false };
            Child = listBox;
            PlacementTarget = textArea.TextBox;
            Placement = PlacementMode.Bottom;

            ((INotifyCollectionChanged)CompletionList.CompletionData).CollectionChanged += (sender, e) => RefreshItems();
            listBox.MouseDoubleClick += OnListBoxMouseDoubleClick;
            listBox.SelectionChanged += (sender, e) =>
            {
                if (listBox.SelectedItem != null)
                {
                    listBox.ScrollIntoView(listBox.SelectedItem);
                }
            };
        }

        public CompletionList CompletionList { get; }

        /// <summary>Opens it below the caret offset it was made at, with the first entry selected; it listens to the editor until Closed.</summary>
        public void Show()
        {
            PlacementRectangle = textArea.TextBox.GetRectFromCharacterIndex(startOffset);
            listBox.SelectedIndex = 0;
            textArea.TextBox.PreviewKeyDown += OnPreviewKeyDown;
            textArea.TextBox.LostKeyboardFocus += OnLostKeyboardFocus;
            textArea.Document.TextChanged += OnDocumentTextChanged;
            IsOpen = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            textArea.TextBox.PreviewKeyDown -= OnPreviewKeyDown;
            textArea.TextBox.LostKeyboardFocus -= OnLostKeyboardFocus;
            textArea.Document.TextChanged -= OnDocumentTextChanged;
            base.OnClosed(e);
        }

        private void RefreshItems()
        {
            foreach (object oldItem in listBox.Items)
            {
                // Free the shown content so it can move to the new item.
                ((ListBoxItem)oldItem).Content = null;
            }
            listBox.Items.Clear();
            foreach (ICompletionData data in CompletionList.CompletionData)
            {
                listBox.Items.Add(new ListBoxItem { Content = data.Content ?? data.Text, Tag = data, Focusable = false });
            }
        }

        // Keys typed in the editor while the list is open.
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
                listBox.SelectedIndex = Math.Max(0, Math.Min(listBox.Items.Count - 1, listBox.SelectedIndex + (e.Key == Key.Down ? 1 : -1)));
            }
            else if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                // With no entry selected the key goes on to the editor.
                e.Handled = listBox.SelectedItem != null;
                CompleteSelected();
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                IsOpen = false;
            }
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsOpen = false;
        }

        // Selects the first entry that starts with the text typed since it opened; a change that puts the caret before that closes it.
        private void OnDocumentTextChanged(object sender, EventArgs e)
        {
            int caretOffset = textArea.Caret.Offset;
            if (caretOffset < startOffset)
            {
                IsOpen = false;
                return;
            }
            string typed = textArea.Document.GetText(startOffset, caretOffset - startOffset);
            listBox.SelectedItem = listBox.Items.Cast<ListBoxItem>().FirstOrDefault(item => ((ICompletionData)item.Tag).Text.StartsWith(typed, StringComparison.Ordinal));
        }

        private void OnListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = ItemsControl.ContainerFromElement(listBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                e.Handled = true;
                listBox.SelectedItem = item;
                CompleteSelected();
            }
        }

        private void CompleteSelected()
        {
            var item = listBox.SelectedItem as ListBoxItem;
            var data = item != null ? item.Tag as ICompletionData : null;
            if (data != null)
            {
                int caretOffset = textArea.Caret.Offset;
                var segment = new TextSegment
                {
                    StartOffset = Math.Min(startOffset, caretOffset),
                    EndOffset = Math.Max(startOffset, caretOffset),
                };
                data.Complete(textArea, segment, EventArgs.Empty);
            }
            IsOpen = false;
        }
    }
}
