// Plain stand-in for the AvalonEdit library (ICSharpCode.AvalonEdit), written from this project's calls; only the members the project uses.
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>A syntax highlighting definition (the stand-in keeps nothing of it).</summary>
    public interface IHighlightingDefinition
    {
    }

    /// <summary>The single highlighting manager.</summary>
    public class HighlightingManager
    {
        private static readonly HighlightingManager instance = new HighlightingManager();

        private HighlightingManager()
        {
        }

        public static HighlightingManager Instance
        {
            get { return instance; }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>Reads XSHD files.</summary>
    public static class HighlightingLoader
    {
        /// <summary>
        /// Reads the root element of an XSHD file and returns a definition for it.
        /// Throws an XmlException when the root element is not SyntaxDefinition. The rules are not read.
        /// </summary>
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager manager)
        {
            reader.MoveToContent();
            if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "SyntaxDefinition")
            {
                throw new XmlException("Not an XSHD file: the root element must be SyntaxDefinition, not '" + reader.LocalName + "'.");
            }
            return new XshdHighlightingDefinition();
        }

        private sealed class XshdHighlightingDefinition : IHighlightingDefinition
        {
        }
    }
}
