using System.Windows.Controls;
using Borgstrup.EditableTextBlock;

namespace myTreeView
{
    /// <summary>
    /// A project explorer item: an image and an editable name.
    /// </summary>
    public class lfTreeViewItem : TreeViewItem
    {
        public const string Projects = "Projects";
        public const string Project = "Project";

        public EditableTextBlock textBlock = new EditableTextBlock();

        // "Projects", "Project", "Folder", "DatFile" or "PlainTextFile".
        public string Type { get; set; }

        public string HeaderText
        {
            get { return textBlock.Text; }
            set { textBlock.Text = value; }
        }

        public lfTreeViewItem(string type)
        {
            Type = type;
            StackPanel sp = new StackPanel() { Orientation = Orientation.Horizontal };
            // No icons ship, so the image stays blank.
            sp.Children.Add(new Image() { Width = 16, Height = 16 });
            sp.Children.Add(textBlock);
            Header = sp;
        }
    }
}
