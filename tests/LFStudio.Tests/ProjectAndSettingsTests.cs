/*
 * Checks the XML-backed settings and project data and two AppGlobals string helpers. The shipped
 * main.xml must describe the expected blocks, and a cProject with its nested ArrayList tree must
 * survive an XmlSerializer round trip. LineConsist and DeleteEmptyElements must keep their token
 * rules. LoadMainXml writes the shared static AppGlobals.AppSettings, so every caller, EditorTests
 * included, sees whatever was loaded last.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using LFStudio;
using Xunit;

namespace LFStudio.Tests
{
    public class ProjectAndSettingsTests
    {
        // Loads the shipped main.xml the way MainWindow's constructor does.
        internal static void LoadMainXml()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SettingsStore), new Type[] { typeof(SettingsStore.Frame), typeof(SettingsStore.FrameDesc) });
            // main.xml is read from the test output folder, so the build has to copy it there.
            using (FileStream fs = new FileStream(Path.Combine(AppContext.BaseDirectory, "main.xml"), FileMode.Open))
            {
                AppGlobals.AppSettings = (SettingsStore)serializer.Deserialize(fs);
            }
        }

        [Fact]
        public void ShippedMainXmlDescribesEveryBlock()
        {
            LoadMainXml();
            // The four blocks must appear in file order; the indexes 2 and 3 used below rely on
            // this order.
            Assert.Equal(new[] { "<bmp_begin>", "<weapon_strength_list>", "<frame>", "<stage>" },
                AppGlobals.AppSettings.Frames.ConvertAll(f => f.init_tag));
            SettingsStore.Frame frame = AppGlobals.AppSettings.Frames[2];
            Assert.True(frame.content_in_init_tag);
            Assert.Equal(new[] { "bdy:", "itr:", "wpoint:", "opoint:", "cpoint:", "bpoint:" }, frame.subframes.ConvertAll(s => s.init_tag));
            Assert.Equal("<phase_end>", AppGlobals.AppSettings.Frames[3].subframes[0].close_tag);
            // Every block and every sub-block needs a non-empty close tag and at least one body
            // entry.
            foreach (SettingsStore.Frame f in AppGlobals.AppSettings.Frames)
            {
                Assert.False(string.IsNullOrEmpty(f.close_tag));
                Assert.NotEmpty(f.body);
                foreach (SettingsStore.FrameDesc s in f.subframes)
                {
                    Assert.False(string.IsNullOrEmpty(s.close_tag));
                    Assert.NotEmpty(s.body);
                }
            }
        }

        [Fact]
        public void ProjectSurvivesSaveAndLoad()
        {
            // currentpath is set here only to show that it does not come back: the loaded copy is
            // expected to hold null.
            cProject project = new cProject() { currentpath = "C:\\p\\test.lfp", path_to_exe = "C:\\lf2\\lf2.exe", path_to_folder = "C:\\lf2", pass = "secret" };
            // A folder is an ArrayList whose first item names it and whose other items are file
            // entries. The one-argument EntityDesc constructor leaves crypted false, as the last
            // assertion expects.
            ArrayList folder = new ArrayList() { new cProject.EntityDesc("data"), new cProject.EntityDesc("\\data\\a.dat", true), new cProject.EntityDesc("\\data\\b.txt") };
            project.files.Add(new ArrayList() { new cProject.EntityDesc("test"), folder });

            // The serializer SaveProject and LoadProject build.
            XmlSerializer serializer = new XmlSerializer(typeof(cProject), new Type[] { typeof(cProject.EntityDesc) });
            StringWriter sw = new StringWriter();
            serializer.Serialize(sw, project);
            cProject loaded = (cProject)serializer.Deserialize(new StringReader(sw.ToString()));

            Assert.Null(loaded.currentpath);
            Assert.Equal("C:\\lf2\\lf2.exe", loaded.path_to_exe);
            Assert.Equal("C:\\lf2", loaded.path_to_folder);
            Assert.Equal("secret", loaded.pass);
            // Exactly one root list is expected. Nested lists must come back as ArrayList and
            // entries as EntityDesc, keeping their order and count.
            ArrayList root = Assert.IsType<ArrayList>(Assert.Single(loaded.files));
            Assert.Equal(2, root.Count);
            Assert.Equal("test", Assert.IsType<cProject.EntityDesc>(root[0]).path);
            ArrayList loadedFolder = Assert.IsType<ArrayList>(root[1]);
            Assert.Equal(3, loadedFolder.Count);
            cProject.EntityDesc dat = (cProject.EntityDesc)loadedFolder[1];
            cProject.EntityDesc txt = (cProject.EntityDesc)loadedFolder[2];
            Assert.Equal("data", ((cProject.EntityDesc)loadedFolder[0]).path);
            Assert.Equal(("\\data\\a.dat", true), (dat.path, dat.crypted));
            Assert.Equal(("\\data\\b.txt", false), (txt.path, txt.crypted));
        }

        [Fact]
        public void LineConsistMatchesWholeTokensOnly()
        {
            // Splitting on spaces gives the tokens "<frame>", "12" and "punch".
            string[] words = "<frame> 12 punch".Split(' ');
            // Trailing white space of the tag is ignored; the tokens are not trimmed.
            Assert.True(AppGlobals.LineConsist(words, "<frame> \t"));
            // A tag matches only a whole token, never part of one.
            Assert.False(AppGlobals.LineConsist(words, "frame"));
            // Here the first token is "<frame>" followed by a tab, which does not equal the tag.
            Assert.False(AppGlobals.LineConsist("<frame>\t 1".Split(' '), "<frame>"));
            // Empty entries never match, so an empty or white-space tag matches nothing.
            Assert.False(AppGlobals.LineConsist("a  b".Split(' '), "  "));
        }

        [Fact]
        public void DeleteEmptyElementsDropsOnlyEmptyStrings()
        {
            // Only "" entries are removed; null and " " stay, and the rest keep their order.
            Assert.Equal(new[] { "a", null, " ", "b" }, AppGlobals.DeleteEmptyElements(new[] { "", "a", null, "", " ", "b", "" }));
            // An all-empty input gives an empty result, not null.
            Assert.Empty(AppGlobals.DeleteEmptyElements(new[] { "", "" }));
        }
    }
}
