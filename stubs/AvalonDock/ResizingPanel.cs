// Plain stand-in for the AvalonDock library, written from this project's calls; only the members the project uses.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    // Lays its children side by side (or one above the other) with a GridSplitter between each two.
    // The DocumentPane takes the room left; the other panes start at a fixed size.
    public class ResizingPanel : Grid
    {
        private const double PaneSize = 200;
        private const double SplitterSize = 5;

        private readonly List<UIElement> panes = new List<UIElement>();
        private readonly List<GridSplitter> splitters = new List<GridSplitter>();
        // Sizes of collapsed panes, put back when they show again.
        private readonly Dictionary<UIElement, GridLength> hiddenSizes = new Dictionary<UIElement, GridLength>();
        private Orientation orientation = Orientation.Horizontal;
        private bool layoutDirty = true;
        private bool building;

        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                layoutDirty = true;
                InvalidateMeasure();
            }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            // Rebuilt on the next measure, not while the children collection is changing.
            if (!building)
            {
                layoutDirty = true;
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (layoutDirty)
            {
                BuildLayout();
            }
            UpdateHiddenPanes();
            return base.MeasureOverride(constraint);
        }

        // One row or column per pane, an Auto one with a splitter between each two.
        private void BuildLayout()
        {
            building = true;
            try
            {
                foreach (GridSplitter splitter in splitters)
                {
                    Children.Remove(splitter);
                }
                splitters.Clear();
                hiddenSizes.Clear();
                ColumnDefinitions.Clear();
                RowDefinitions.Clear();
                panes.Clear();
                panes.AddRange(Children.Cast<UIElement>());

                bool horizontal = Orientation == Orientation.Horizontal;
                bool hasDocumentPane = panes.Any(p => p is DocumentPane);
                for (int i = 0; i < panes.Count; i++)
                {
                    if (i > 0)
                    {
                        GridSplitter splitter = new GridSplitter();
                        splitter.ResizeBehavior = GridResizeBehavior.PreviousAndNext;
                        splitter.ResizeDirection = horizontal ? GridResizeDirection.Columns : GridResizeDirection.Rows;
                        splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                        splitter.VerticalAlignment = VerticalAlignment.Stretch;
                        if (horizontal)
                        {
                            splitter.Width = SplitterSize;
                        }
                        else
                        {
                            splitter.Height = SplitterSize;
                        }
                        AddDefinition(GridLength.Auto);
                        Place(splitter, 2 * i - 1);
                        Children.Add(splitter);
                        splitters.Add(splitter);
                    }
                    bool fill = panes[i] is DocumentPane || !hasDocumentPane;
                    AddDefinition(fill ? new GridLength(1, GridUnitType.Star) : new GridLength(PaneSize));
                    Place(panes[i], 2 * i);
                }
                layoutDirty = false;
            }
            finally
            {
                building = false;
            }
        }

        // A collapsed pane gets no room, and neither does a splitter next to it.
        private void UpdateHiddenPanes()
        {
            for (int i = 0; i < panes.Count; i++)
            {
                UIElement pane = panes[i];
                GridLength saved;
                if (pane.Visibility == Visibility.Collapsed)
                {
                    if (!hiddenSizes.ContainsKey(pane))
                    {
                        hiddenSizes[pane] = GetSize(2 * i);
                        SetSize(2 * i, new GridLength(0));
                    }
                }
                else if (hiddenSizes.TryGetValue(pane, out saved))
                {
                    hiddenSizes.Remove(pane);
                    SetSize(2 * i, saved);
                }
            }
            for (int i = 0; i < splitters.Count; i++)
            {
                bool bothShown = panes[i].Visibility != Visibility.Collapsed
                    && panes[i + 1].Visibility != Visibility.Collapsed;
                splitters[i].Visibility = bothShown ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void AddDefinition(GridLength size)
        {
            if (Orientation == Orientation.Horizontal)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = size });
            }
            else
            {
                RowDefinitions.Add(new RowDefinition { Height = size });
            }
        }

        private GridLength GetSize(int index)
        {
            return Orientation == Orientation.Horizontal ? ColumnDefinitions[index].Width : RowDefinitions[index].Height;
        }

        private void SetSize(int index, GridLength size)
        {
            if (Orientation == Orientation.Horizontal)
            {
                ColumnDefinitions[index].Width = size;
            }
            else
            {
                RowDefinitions[index].Height = size;
            }
        }

        private void Place(UIElement element, int index)
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            SetColumn(element, horizontal ? index : 0);
            SetRow(element, horizontal ? 0 : index);
        }
    }
}
