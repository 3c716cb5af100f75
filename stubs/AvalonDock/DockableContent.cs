// Plain stand-in for the AvalonDock library, written from this project's calls; only the members the project uses.
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    // A tool window inside a DockablePane. Close, also from the button on its tab, hides it; Show brings it back.
    public class DockableContent : TabItem
    {
        private static readonly RoutedEvent StateChangedEvent = EventManager.RegisterRoutedEvent(
            "StateChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DockableContent));

        public DockableContent()
        {
            State = DockableContentState.Docked;
        }

        // Raised after State has changed.
        public event RoutedEventHandler StateChanged
        {
            add { AddHandler(StateChangedEvent, value); }
            remove { RemoveHandler(StateChangedEvent, value); }
        }

        // Shown on the tab, beside a small button that closes it.
        public string Title
        {
            set
            {
                Button close = new Button { Content = "x", Margin = new Thickness(4, 0, 0, 0) };
                close.Click += (sender, e) => Close();
                Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { new TextBlock { Text = value }, close } };
            }
        }

        public DockableContentState State { get; private set; }

        // Docks it again and brings its tab to the front.
        public void Show()
        {
            SetState(DockableContentState.Docked);
            DockablePane pane = Parent as DockablePane;
            if (pane != null)
            {
                pane.SelectedItem = this;
            }
        }

        // Hides it; it stays in its pane and can be shown again.
        public void Close()
        {
            SetState(DockableContentState.Hidden);
        }

        private void SetState(DockableContentState state)
        {
            if (State == state)
            {
                return;
            }
            State = state;
            Visibility = state == DockableContentState.Docked ? Visibility.Visible : Visibility.Collapsed;
            DockablePane pane = Parent as DockablePane;
            if (pane != null)
            {
                pane.UpdateVisibility();
            }
            RaiseEvent(new RoutedEventArgs(StateChangedEvent, this));
        }
    }
}
