// Plain stand-in for the AvalonDock library, written from this project's calls; only the members the project uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;

namespace AvalonDock
{
    // Hosts the layout (its Content, one ResizingPanel) and keeps track of the open documents.
    public class DockingManager : ContentControl
    {
        // Written by DocumentContent.Show and Close.
        internal readonly List<DocumentContent> OpenDocuments = new List<DocumentContent>();

        private object activeContent;

        public DockingManager()
        {
            Documents = new ReadOnlyCollection<DocumentContent>(OpenDocuments);
            // A tab the user picks in the document pane becomes the active content.
            AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectionChanged));
        }

        // Raised whenever ActiveContent changes.
        public event EventHandler ActiveContentChanged;

        // The open documents, in the order they were shown.
        public ReadOnlyCollection<DocumentContent> Documents { get; }

        // The active DocumentContent, or null.
        public object ActiveContent
        {
            get { return activeContent; }
            set
            {
                if (ReferenceEquals(activeContent, value))
                {
                    return;
                }
                activeContent = value;
                // Bring the active document's tab to the front.
                DocumentContent document = value as DocumentContent;
                DocumentPane pane = document == null ? null : document.Parent as DocumentPane;
                if (pane != null && OpenDocuments.Contains(document))
                {
                    pane.SelectedItem = document;
                }
                ActiveContentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // Writes the Name and State of each named DockableContent to an XML file.
        public void SaveLayout(string path)
        {
            XElement root = new XElement("Layout");
            foreach (DockableContent content in Descendants(this).OfType<DockableContent>())
            {
                if (!string.IsNullOrEmpty(content.Name))
                {
                    root.Add(new XElement("DockableContent",
                        new XAttribute("Name", content.Name),
                        new XAttribute("State", content.State.ToString())));
                }
            }
            new XDocument(root).Save(path);
        }

        // Reads a file written by SaveLayout and applies each saved State to the DockableContent of that Name.
        public void RestoreLayout(string path)
        {
            XDocument layout = XDocument.Load(path);
            List<DockableContent> contents = Descendants(this).OfType<DockableContent>().ToList();
            foreach (XElement saved in layout.Root.Elements("DockableContent"))
            {
                string name = (string)saved.Attribute("Name");
                DockableContentState state;
                DockableContent content = contents.FirstOrDefault(c => c.Name == name);
                // Unknown names and states are skipped.
                if (content == null || !Enum.TryParse((string)saved.Attribute("State"), out state))
                {
                    continue;
                }
                if (state == DockableContentState.Hidden)
                {
                    content.Close();
                }
                else
                {
                    content.Show();
                }
            }
        }

        // The first DocumentPane in the layout, or null.
        internal DocumentPane FindDocumentPane()
        {
            return Descendants(this).OfType<DocumentPane>().FirstOrDefault();
        }

        // Walks the logical tree, but not into the content of documents and tool windows.
        private static IEnumerable<DependencyObject> Descendants(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject element = child as DependencyObject;
                if (element == null)
                {
                    continue;
                }
                yield return element;
                if (element is DocumentContent || element is DockableContent)
                {
                    continue;
                }
                foreach (DependencyObject descendant in Descendants(element))
                {
                    yield return descendant;
                }
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DocumentPane pane = e.OriginalSource as DocumentPane;
            if (pane != null)
            {
                ActiveContent = pane.SelectedItem as DocumentContent;
            }
        }
    }
}
