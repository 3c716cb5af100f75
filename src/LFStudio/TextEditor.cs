using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace LFStudio
{
    /// <summary>
    /// The editor of one open file.
    /// </summary>
    public class TextEditor : ICSharpCode.AvalonEdit.TextEditor
    {
        // The project the file was opened from; -1 outside any project.
        public int numProject = -1;
        // The foldings of this editor, used by the fold and go-to commands.
        public TextSegmentCollection<FoldingSection> fs;
        // The folding manager of this editor, refreshed by te_TextChanged.
        public FoldingManager foldingManager;
    }
}
