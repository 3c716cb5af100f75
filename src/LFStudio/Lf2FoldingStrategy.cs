using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace LFStudio
{
    /// <summary>
    /// Folds the frame and subframe blocks described in AppGlobals.AppSettings and lists the
    /// numbers and names of the frames whose content sits in the init tag.
    /// </summary>
    public class Lf2FoldingStrategy
    {
        public List<string> framenames = new List<string>();
        public List<string> framenumbers = new List<string>();

        // An open block: its init tag line and the close tag that ends it.
        private class OpenBlock
        {
            public DocumentLine line;
            public string text;
            public string close_tag;
            public bool content_in_init_tag;
        }

        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            List<NewFolding> foldings = new List<NewFolding>();
            List<OpenBlock> open = new List<OpenBlock>();
            framenames.Clear();
            framenumbers.Clear();
            foreach (DocumentLine line in document.Lines)
            {
                string text = document.GetText(line.Offset, line.Length);
                string[] words = text.Split(' ');
                // A close tag ends the nearest open block waiting for it.
                for (int i = open.Count - 1; i >= 0; i--)
                {
                    if (AppGlobals.LineConsist(words, open[i].close_tag))
                    {
                        foldings.Add(new NewFolding(open[i].line.Offset, line.EndOffset) { Name = open[i].text });
                        if (open[i].content_in_init_tag)
                        {
                            string[] content = AppGlobals.DeleteEmptyElements(open[i].text.Split(' '));
                            if (content.Length > 1)
                            {
                                framenumbers.Add(content[1]);
                            }
                            if (content.Length > 2)
                            {
                                framenames.Add(content[2]);
                            }
                        }
                        open.RemoveRange(i, open.Count - i);
                        break;
                    }
                }
                foreach (SettingsStore.Frame frame in AppGlobals.AppSettings.Frames)
                {
                    if (AppGlobals.LineConsist(words, frame.init_tag))
                    {
                        open.Add(new OpenBlock() { line = line, text = text, close_tag = frame.close_tag, content_in_init_tag = frame.content_in_init_tag });
                    }
                    foreach (SettingsStore.FrameDesc sub in frame.subframes)
                    {
                        // An empty close tag closes the block implicitly, so it folds nothing.
                        if (sub.close_tag != "" && AppGlobals.LineConsist(words, sub.init_tag))
                        {
                            open.Add(new OpenBlock() { line = line, text = text, close_tag = sub.close_tag });
                        }
                    }
                }
            }
            foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            manager.UpdateFoldings(foldings, -1);
        }
    }
}
