// Plain stand-in for the AvalonDock library, written from this project's calls; only the members the project uses.
using System;
using System.Windows.Controls;

namespace AvalonDock
{
    // A document tab. Show puts it in a manager's DocumentPane; Close takes it out again.
    public class DocumentContent : TabItem
    {
        private DockingManager manager;

        // Shown on the tab.
        public string Title
        {
            set { Header = value; }
        }

        // Kept only as a flag: documents never float here.
        public bool IsFloatingAllowed { get; set; }

        // Adds it to the manager's DocumentPane and to its Documents.
        public void Show(DockingManager manager)
        {
            if (this.manager == manager)
            {
                return;
            }
            DocumentPane pane = manager.FindDocumentPane();
            if (pane == null)
            {
                throw new InvalidOperationException("The DockingManager has no DocumentPane.");
            }
            // Leave any other manager first.
            Close();
            this.manager = manager;
            manager.OpenDocuments.Add(this);
            pane.Items.Add(this);
        }

        // Selects its tab and makes it the manager's ActiveContent.
        public void Activate()
        {
            if (manager == null)
            {
                throw new InvalidOperationException("Show the document before activating it.");
            }
            manager.ActiveContent = this;
        }

        // Removes it from the pane and from Documents; the tab left selected becomes active.
        public void Close()
        {
            if (manager == null)
            {
                return;
            }
            DockingManager owner = manager;
            manager = null;
            owner.OpenDocuments.Remove(this);

            DocumentPane pane = Parent as DocumentPane;
            if (pane != null)
            {
                int index = pane.Items.IndexOf(this);
                pane.Items.Remove(this);
                if (pane.SelectedItem == null && pane.Items.Count > 0)
                {
                    pane.SelectedIndex = Math.Min(index, pane.Items.Count - 1);
                }
            }
            if (owner.ActiveContent == this)
            {
                owner.ActiveContent = pane == null ? null : pane.SelectedItem as DocumentContent;
            }
        }
    }
}
