// Plain stand-in for the Wpf.SplitButton library, written from this project's calls; only the members the project uses.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Wpf.Controls
{
    // A Button whose Items drop down as a menu below it on a right click.
    // A left click raises Click as on any Button.
    public class SplitButton : Button
    {
        private readonly ContextMenu menu = new ContextMenu();

        public SplitButton()
        {
            menu.Placement = PlacementMode.Bottom;
            menu.PlacementTarget = this;
        }

        // The menu's items; the caller adds MenuItems here.
        public ItemCollection Items
        {
            get { return menu.Items; }
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            if (e.Handled || menu.Items.Count == 0)
            {
                return;
            }
            menu.IsOpen = true;
            e.Handled = true;
        }
    }
}
