// Plain stand-in for the AvalonEdit library (ICSharpCode.AvalonEdit), written from this project's calls; only the members the project uses.
// Only FoldingManager.Install touches the WPF-based TextArea; everything else here is plain .NET.
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>A folding to create: a range and the title shown for it.</summary>
    public class NewFolding
    {
        public NewFolding(int start, int end)
        {
            StartOffset = start;
            EndOffset = end;
        }

        public int StartOffset { get; }

        public int EndOffset { get; }

        public string Name { get; set; }
    }

    /// <summary>A folding kept by a <see cref="FoldingManager"/>.</summary>
    public class FoldingSection : TextSegment
    {
        internal FoldingSection()
        {
        }

        /// <summary>The Name of the NewFolding it was made from.</summary>
        public string Title { get; set; }

        /// <summary>A plain flag: the stand-in editor cannot hide text.</summary>
        public bool IsFolded { get; set; }
    }

    /// <summary>Keeps the foldings of one document.</summary>
    public class FoldingManager
    {
        private readonly TextSegmentCollection<FoldingSection> foldings = new TextSegmentCollection<FoldingSection>();

        public FoldingManager(TextDocument document)
        {
            // The sections move with each change, as the editor's caret does.
            document.Changed += (sender, e) =>
            {
                foreach (FoldingSection section in foldings)
                {
                    section.StartOffset = document.MapPosition(section.StartOffset);
                    section.EndOffset = document.MapPosition(section.EndOffset);
                }
            };
        }

        /// <summary>Always the same TextSegmentCollection&lt;FoldingSection&gt; object, refilled by UpdateFoldings.</summary>
        public IEnumerable<FoldingSection> AllFoldings
        {
            get { return foldings; }
        }

        /// <summary>Creates a manager for the text area's document.</summary>
        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager(textArea.Document);
        }

        /// <summary>
        /// Replaces the foldings with one section per new folding, keeping IsFolded of an old section with the same range.
        /// The stand-in ignores firstErrorOffset (the project only passes -1, meaning no error).
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            var folded = new HashSet<KeyValuePair<int, int>>();
            foreach (FoldingSection old in foldings)
            {
                if (old.IsFolded)
                {
                    folded.Add(new KeyValuePair<int, int>(old.StartOffset, old.EndOffset));
                }
            }
            foldings.Clear();
            foreach (NewFolding newFolding in newFoldings)
            {
                foldings.Add(new FoldingSection
                {
                    StartOffset = newFolding.StartOffset,
                    EndOffset = newFolding.EndOffset,
                    Title = newFolding.Name,
                    IsFolded = folded.Contains(new KeyValuePair<int, int>(newFolding.StartOffset, newFolding.EndOffset)),
                });
            }
        }
    }
}
