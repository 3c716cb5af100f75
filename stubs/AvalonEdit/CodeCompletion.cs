// Plain stand-in for the AvalonEdit library (ICSharpCode.AvalonEdit), written from this project's calls; only the members the project uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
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
    /// A small window listing completion entries near the caret. Enter or double-click completes the selected entry;
    /// Escape or losing activation closes it.
    /// </summary>
    public class CompletionWindow : Window
    {
        private readonly TextArea textArea;
        private readonly int startOffset;
        private readonly ListBox listBox;
        private bool closing;

        public CompletionWindow(TextArea textArea)
        {
            this.textArea = textArea;
            startOffset = textArea.Caret.Offset;
            CompletionList = new CompletionList();

            listBox = new ListBox { MinWidth = 150, MaxHeight = 250, BorderThickness = new Thickness(0) };
            Content = listBox;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            BorderThickness = new Thickness(1);
            BorderBrush = SystemColors.ActiveBorderBrush;

            Window mainWindow = Application.Current != null ? Application.Current.MainWindow : null;
            if (mainWindow != null && mainWindow != this && new WindowInteropHelper(mainWindow).Handle != IntPtr.Zero)
            {
                Owner = mainWindow;
            }
            PlaceNearCaret();

            ((INotifyCollectionChanged)CompletionList.CompletionData).CollectionChanged += (sender, e) => RefreshItems();
            listBox.MouseDoubleClick += OnListBoxMouseDoubleClick;
            PreviewKeyDown += OnPreviewKeyDown;
            Deactivated += (sender, e) => CloseOnce();
            Loaded += OnLoaded;
        }

        public CompletionList CompletionList { get; }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            closing = !e.Cancel;
        }

        private void PlaceNearCaret()
        {
            TextBox textBox = textArea.TextBox;
            PresentationSource source = PresentationSource.FromVisual(textBox);
            if (source != null && source.CompositionTarget != null)
            {
                Rect caretRect = textBox.GetRectFromCharacterIndex(Math.Min(startOffset, textBox.Text.Length));
                if (!caretRect.IsEmpty)
                {
                    Point onScreen = source.CompositionTarget.TransformFromDevice.Transform(textBox.PointToScreen(caretRect.BottomLeft));
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = onScreen.X;
                    Top = onScreen.Y;
                    return;
                }
            }
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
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
                listBox.Items.Add(new ListBoxItem { Content = data.Content ?? data.Text, Tag = data });
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (listBox.Items.Count > 0)
            {
                listBox.SelectedIndex = 0;
                ((ListBoxItem)listBox.Items[0]).Focus();
            }
            else
            {
                listBox.Focus();
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                CompleteSelected();
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                CloseOnce();
            }
        }

        private void OnListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(listBox, e.OriginalSource as DependencyObject) is ListBoxItem)
            {
                e.Handled = true;
                CompleteSelected();
            }
        }

        private void CompleteSelected()
        {
            var item = listBox.SelectedItem as ListBoxItem;
            var data = item != null ? item.Tag as ICompletionData : null;
            if (data == null)
            {
                return;
            }
            int caretOffset = textArea.Caret.Offset;
            var segment = new TextSegment
            {
                StartOffset = Math.Min(startOffset, caretOffset),
                EndOffset = Math.Max(startOffset, caretOffset),
            };
            data.Complete(textArea, segment, EventArgs.Empty);
            CloseOnce();
        }

        private void CloseOnce()
        {
            if (!closing)
            {
                closing = true;
                Close();
            }
        }
    }
}
