// Plain stand-in for the AvalonEdit library (ICSharpCode.AvalonEdit), written from this project's calls; only the members the project uses.
// This file uses no WPF type, so the document model also works outside Windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A range of text: Length characters from Offset.</summary>
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
    }

    /// <summary>
    /// The text of an editor, split into lines. Every change is recorded on the <see cref="UndoStack"/>
    /// and followed by <see cref="TextChanged"/>.
    /// </summary>
    public class TextDocument
    {
        private string text = string.Empty;
        private ReadOnlyCollection<DocumentLine> lines;

        public TextDocument()
            : this(string.Empty)
        {
        }

        public TextDocument(string text)
        {
            this.text = text;
            UndoStack = new UndoStack(this);
            RebuildLines();
        }

        /// <summary>Raised after every change of the text.</summary>
        public event EventHandler TextChanged;

        /// <summary>Raised after every change, before TextChanged, so that TextChanged handlers find FoldingManager sections moved.</summary>
        internal event EventHandler Changed;

        /// <summary>The whole text; setting it replaces everything as one undoable change.</summary>
        public string Text
        {
            get { return text; }
            set
            {
                Replace(0, text.Length, value);
            }
        }

        /// <summary>The lines; index 0 is line 1.</summary>
        public IList<DocumentLine> Lines
        {
            get { return lines; }
        }

        public int LineCount
        {
            get { return lines.Count; }
        }

        public UndoStack UndoStack { get; }

        /// <summary>Offset, removed length and inserted length of the latest change (used by the editor and MapPosition).</summary>
        internal int LastChangeOffset { get; private set; }
        internal int LastChangeRemovedLength { get; private set; }
        internal int LastChangeInsertedLength { get; private set; }

        /// <summary>Gets a line by its 1-based number.</summary>
        public DocumentLine GetLineByNumber(int number)
        {
            if (number < 1 || number > lines.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(number), number, "Line number must be between 1 and " + lines.Count + ".");
            }
            return lines[number - 1];
        }

        /// <summary>Gets the line containing the offset (a line's break belongs to it; the text's length gives the last line).</summary>
        public DocumentLine GetLineByOffset(int offset)
        {
            CheckRange(offset, 0);
            int low = 0;
            int high = lines.Count - 1;
            while (low < high)
            {
                int middle = (low + high + 1) / 2;
                if (lines[middle].Offset <= offset)
                {
                    low = middle;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return lines[low];
        }

        /// <summary>Where a position ends up after the latest change: before it stays, after it shifts, inside removed text goes to the change start.</summary>
        internal int MapPosition(int position)
        {
            if (position < LastChangeOffset)
            {
                return position;
            }
            if (position >= LastChangeOffset + LastChangeRemovedLength)
            {
                return position - LastChangeRemovedLength + LastChangeInsertedLength;
            }
            return LastChangeOffset;
        }

        public string GetText(int offset, int length)
        {
            CheckRange(offset, length);
            return text.Substring(offset, length);
        }

        public void Remove(int offset, int length)
        {
            Replace(offset, length, string.Empty);
        }

        public void Replace(int offset, int length, string text)
        {
            CheckRange(offset, length);
            if (length == 0 && text.Length == 0)
            {
                return;
            }
            ApplyChange(offset, length, text, true);
        }

        /// <summary>Changes the text; records the change unless it comes from undo/redo.</summary>
        internal void ApplyChange(int offset, int length, string insertedText, bool record)
        {
            string removedText = text.Substring(offset, length);
            text = text.Substring(0, offset) + insertedText + text.Substring(offset + length);
            if (record)
            {
                UndoStack.Push(new UndoStack.Change(offset, removedText, insertedText));
            }
            RebuildLines();
            LastChangeOffset = offset;
            LastChangeRemovedLength = length;
            LastChangeInsertedLength = insertedText.Length;
            Changed?.Invoke(this, EventArgs.Empty);
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        private void CheckRange(int offset, int length)
        {
            if (offset < 0 || offset > text.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), offset, "Offset must be between 0 and " + text.Length + ".");
            }
            if (length < 0 || offset + length > text.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(length), length, "Length must be between 0 and " + (text.Length - offset) + ".");
            }
        }

        private void RebuildLines()
        {
            var list = new List<DocumentLine>();
            DocumentLine previous = null;
            int lineStart = 0;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '\r' || c == '\n')
                {
                    int delimiterLength = (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ? 2 : 1;
                    previous = new DocumentLine(lineStart, i - lineStart, delimiterLength, list.Count + 1, previous);
                    list.Add(previous);
                    i += delimiterLength;
                    lineStart = i;
                }
                else
                {
                    i++;
                }
            }
            list.Add(new DocumentLine(lineStart, text.Length - lineStart, 0, list.Count + 1, previous));
            lines = list.AsReadOnly();
        }
    }

    /// <summary>One line of a <see cref="TextDocument"/> (a snapshot; rebuilt after each change).</summary>
    public class DocumentLine
    {
        internal DocumentLine(int offset, int length, int delimiterLength, int lineNumber, DocumentLine previousLine)
        {
            Offset = offset;
            Length = length;
            TotalLength = length + delimiterLength;
            LineNumber = lineNumber;
            PreviousLine = previousLine;
        }

        public int Offset { get; }

        /// <summary>Length without the line break.</summary>
        public int Length { get; }

        /// <summary>Length including the line break.</summary>
        public int TotalLength { get; }

        public int EndOffset
        {
            get { return Offset + Length; }
        }

        /// <summary>1-based line number.</summary>
        public int LineNumber { get; }

        /// <summary>The line before this one, or null on line 1.</summary>
        public DocumentLine PreviousLine { get; }
    }

    /// <summary>Undo and redo history of a <see cref="TextDocument"/>; one entry per change.</summary>
    public class UndoStack
    {
        private readonly TextDocument document;
        private readonly List<Change> undoList = new List<Change>();
        private readonly List<Change> redoList = new List<Change>();

        internal UndoStack(TextDocument document)
        {
            this.document = document;
        }

        public bool CanUndo
        {
            get { return undoList.Count > 0; }
        }

        public bool CanRedo
        {
            get { return redoList.Count > 0; }
        }

        /// <summary>Takes back the latest change (does nothing when there is none).</summary>
        public void Undo()
        {
            if (undoList.Count == 0)
            {
                return;
            }
            Change change = undoList[undoList.Count - 1];
            undoList.RemoveAt(undoList.Count - 1);
            redoList.Add(change);
            document.ApplyChange(change.Offset, change.InsertedText.Length, change.RemovedText, false);
        }

        /// <summary>Applies the latest undone change again (does nothing when there is none).</summary>
        public void Redo()
        {
            if (redoList.Count == 0)
            {
                return;
            }
            Change change = redoList[redoList.Count - 1];
            redoList.RemoveAt(redoList.Count - 1);
            undoList.Add(change);
            document.ApplyChange(change.Offset, change.RemovedText.Length, change.InsertedText, false);
        }

        internal void Push(Change change)
        {
            undoList.Add(change);
            redoList.Clear();
        }

        /// <summary>Forgets the whole history (used when the editor's Text is set).</summary>
        internal void Clear()
        {
            undoList.Clear();
            redoList.Clear();
        }

        internal sealed class Change
        {
            public Change(int offset, string removedText, string insertedText)
            {
                Offset = offset;
                RemovedText = removedText;
                InsertedText = insertedText;
            }

            public int Offset { get; }
            public string RemovedText { get; }
            public string InsertedText { get; }
        }
    }

    /// <summary>A range StartOffset..EndOffset (only a FoldingManager moves its sections with document changes).</summary>
    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }

        public int EndOffset { get; set; }

        /// <summary>EndOffset - StartOffset.</summary>
        public int Length
        {
            get { return EndOffset - StartOffset; }
        }

        /// <summary>Same as StartOffset.</summary>
        public int Offset
        {
            get { return StartOffset; }
        }
    }

    /// <summary>Segments kept in StartOffset order (stable for equal starts).</summary>
    public class TextSegmentCollection<T> : IEnumerable<T>
        where T : TextSegment
    {
        private readonly List<T> items = new List<T>();

        public void Add(T item)
        {
            // Insert after every item with the same or a smaller start.
            items.Insert(Search(item.StartOffset, true), item);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>The first segment with StartOffset &gt;= startOffset, or null.</summary>
        public T FindFirstSegmentWithStartAfter(int startOffset)
        {
            int index = Search(startOffset, false);
            return index < items.Count ? items[index] : null;
        }

        /// <summary>The segment after the given one, or null after the last.</summary>
        public T GetNextSegment(T segment)
        {
            int index = items.FindIndex(item => ReferenceEquals(item, segment));
            if (index < 0)
            {
                throw new ArgumentException("The segment is not in this collection.", nameof(segment));
            }
            return index + 1 < items.Count ? items[index + 1] : null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Index of the first item whose start is &gt;= startOffset (or &gt; startOffset when strictlyAfter).</summary>
        private int Search(int startOffset, bool strictlyAfter)
        {
            int low = 0;
            int high = items.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                int start = items[middle].StartOffset;
                if (start < startOffset || (strictlyAfter && start == startOffset))
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            return low;
        }
    }
}
