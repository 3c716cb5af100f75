/*
 * Checks two editor pieces against fixed input. The lf2dat codec is tested by writing a .dat file
 * and decoding it with the right key and a wrong one. Lf2FoldingStrategy is tested by folding a
 * sample document. The folding test first needs ProjectAndSettingsTests.LoadMainXml to fill the
 * shared AppGlobals.AppSettings.
 */
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using LFStudio;
using Xunit;

namespace LFStudio.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// Key given to both the encoding and the decoding call; the byte check below picks one of
        /// its characters by file position.
        /// </summary>
        const string Password = "SiuHungIsAGoodBearBecauseHeIsVeryGood";

        [Fact]
        public void DatFileRoundTripsThroughTheCodec()
        {
            string path = Path.GetTempFileName();
            try
            {
                string text = "<frame> 0 standing\r\n   pic: 0 state: 0\r\n<frame_end>\r\n";
                lf2dat.functions.PlainTextToDatFile(text, path, Password, "LF2");
                byte[] data = File.ReadAllBytes(path);

                // Expected layout is three header bytes, 120 zero bytes, then one byte per
                // character, so the 53-character text gives a 176-byte file.
                Assert.Equal(123 + text.Length, data.Length);
                Assert.Equal(Encoding.ASCII.GetBytes("LF2"), data.Take(3));
                // Bytes 3 to 122 must be zero. The next assertion expects byte 123 to be the first
                // character plus the key character at index 123 mod 37, which is 12. The byte cast
                // makes that sum wrap at 256.
                Assert.All(data.Skip(3).Take(120), b => Assert.Equal(0, b));
                // The first text byte sits at file position 123.
                Assert.Equal((byte)(text[0] + Password[123 % Password.Length]), data[123]);

                // The same key must restore the text exactly, CR LF included; another key must
                // not.
                Assert.Equal(text, lf2dat.functions.DatFileToPlainText(path, Password));
                Assert.NotEqual(text, lf2dat.functions.DatFileToPlainText(path, "another password"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FoldingStrategyFoldsClosedBlocksAndListsFrames()
        {
            ProjectAndSettingsTests.LoadMainXml();
            // Frame 0 has filled sub-blocks and frame 1 has empty ones. Frame 2 has no <frame_end>
            // and is followed by a <stage> holding one filled and one empty <phase>.
            TextDocument document = new TextDocument(string.Join("\n",
                "<bmp_begin>",
                "name: Template",
                "<bmp_end>",
                "<frame> 0 standing",
                "   pic: 0 state: 0 wait: 5 next: 1",
                "   bdy:",
                "      kind: 0 x: 20 y: 15 w: 40 h: 65",
                "   bdy_end:",
                "   itr:",
                "      kind: 0 x: 30 y: 20 w: 20 h: 20",
                "   itr_end:",
                "<frame_end>",
                "<frame> 1 punch",
                "   bdy:",
                "   bdy_end:",
                "   itr:",
                "   itr_end:",
                "<frame_end>",
                "<frame> 2 unclosed",
                "   pic: 2",
                "<stage>",
                "   id: 0",
                "   <phase>",
                "      bound: 1000",
                "   <phase_end>",
                "   <phase>",
                "   <phase_end>",
                "<stage_end>"));
            FoldingManager manager = new FoldingManager(document);
            Lf2FoldingStrategy strategy = new Lf2FoldingStrategy();

            strategy.UpdateFoldings(manager, document);

            FoldingSection[] foldings = manager.AllFoldings.ToArray();
            // Frame 2 is missing from the titles, so an unclosed block gets no folding; empty bdy,
            // itr and phase blocks still fold.
            Assert.Equal(new[] { "<bmp_begin>", "<frame> 0 standing", "   bdy:", "   itr:", "<frame> 1 punch", "   bdy:", "   itr:", "<stage>", "   <phase>", "   <phase>" },
                foldings.Select(f => f.Title));
            // Foldings must come out ordered by start offset, with each nested one after its
            // parent.
            Assert.Equal(foldings.Select(f => f.StartOffset).OrderBy(o => o), foldings.Select(f => f.StartOffset));
            // Each folding runs from its opening line to the end of its close tag line.
            Assert.All(foldings, f => Assert.StartsWith(f.Title, document.GetText(f.StartOffset, f.Length)));
            Assert.EndsWith("<frame_end>", document.GetText(foldings[1].StartOffset, foldings[1].Length));
            Assert.EndsWith("<stage_end>", document.GetText(foldings[7].StartOffset, foldings[7].Length));
            // Only frames closed by <frame_end> are listed, so frame 2 is absent. The number and
            // name are the second and third words of the opening line.
            Assert.Equal(new[] { "0", "1" }, strategy.framenumbers);
            Assert.Equal(new[] { "standing", "punch" }, strategy.framenames);
        }
    }
}
