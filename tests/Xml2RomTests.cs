/*
 * Exercises the XML-to-ROM copy tab. Each test creates source and target folders under a fresh
 * temporary folder and writes a menu XML. The source files it writes hold their own names as
 * content, and then it clicks Go. The copy runs on a worker, so Run checks that the tabs are
 * disabled right after the click and pumps messages until they are enabled again. Results are
 * judged by the target listing, the missing-files log beside the executable, the progress bar and
 * the answered boxes.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;

namespace HyperROM2XML.Tests
{
    [TestFixture]
    public class Xml2RomTests
    {
        /// <summary>
        /// Deleted recursively in TearDown together with src and target beneath it.
        /// </summary>
        private string dir;
        private string source;
        private string target;

        [SetUp]
        public void SetUp()
        {
            FormDriver.ClearSettings();
            this.dir = Path.Combine(Path.GetTempPath(), "xml2rom-" + Path.GetRandomFileName());
            this.source = Path.Combine(this.dir, "src");
            this.target = Path.Combine(this.dir, "target");
            Directory.CreateDirectory(this.source);
            Directory.CreateDirectory(this.target);
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(this.dir, true);
        }

        /// <summary>
        /// The XML fragment is wrapped in a menu root, and the extension is fixed at zip, so a game
        /// named pacman maps to pacman.zip.
        /// </summary>
        private void Go(FormDriver ui, string xml, params string[] sourceFiles)
        {
            foreach (string file in sourceFiles)
            {
                File.WriteAllText(Path.Combine(this.source, file), file);
            }
            string xmlFile = Path.Combine(this.dir, "db.xml");
            File.WriteAllText(xmlFile, "<?xml version=\"1.0\"?>\n<menu>\n" + xml + "</menu>\n");
            ui.Control<TextBox>("txtXML2ROM_HyperSpinXML").Text = xmlFile;
            ui.Control<TextBox>("txtXML2ROM_SourceDirectory").Text = this.source;
            ui.Control<TextBox>("txtXML2ROM_TargetDirectory").Text = this.target;
            ui.Control<TextBox>("txtFileExt").Text = "zip";
            Run(ui);
        }

        /// <summary>
        /// Fails if Go does not disable the tabs at once, or if they are still disabled after
        /// WaitFor's one-minute limit.
        /// </summary>
        private static void Run(FormDriver ui)
        {
            ui.Click("btnXML2ROM_Go_Click");
            TabControl tabs = ui.Control<TabControl>("tabMain");
            Assert.That(tabs.Enabled, Is.False);
            ui.WaitFor(() => tabs.Enabled);
            Assert.That(tabs.Enabled, Is.True);
        }

        private string[] Copied()
        {
            // Ordinal order is independent of culture, e.g. "Tom & Jerry.zip" sorts before
            // "galaga.zip" because capital T precedes lower-case g.
            return Directory.GetFileSystemEntries(this.target).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal).ToArray();
        }

        [Test]
        public void Go_CopiesListedRoms_AndLogsTheRest()
        {
            using (FormDriver ui = new FormDriver())
            {
                // Five games cover a description, an entity-escaped name, an indented tag with
                // extra attributes, a game with no source file, and a name with a relative path.
                // The path-like name is expected to fail and be logged as just evil.zip, even
                // though src/evil.zip exists.
                this.Go(ui,
                    "<game name=\"pacman\" index=\"\" image=\"\">\n<description>Pac-Man</description>\n</game>\n" +
                    "<game name=\"Tom &amp; Jerry\" index=\"\" image=\"\">\n</game>\n" +
                    "\t<game name=\"galaga\" index=\"true\" image=\"1\">\n\t</game>\n" +
                    "<game name=\"missing\">\n</game>\n" +
                    "<game name=\"../src/evil\">\n</game>\n",
                    "pacman.zip", "Tom & Jerry.zip", "galaga.zip", "evil.zip");

                Assert.That(this.Copied(), Is.EqualTo(new[] { "Tom & Jerry.zip", "galaga.zip", "pacman.zip" }));
                Assert.That(File.ReadAllText(Path.Combine(this.target, "Tom & Jerry.zip")), Is.EqualTo("Tom & Jerry.zip"));
                Assert.That(File.ReadAllLines(Path.Combine(Application.StartupPath, "LastRun_Missing.log")),
                    Is.EqualTo(new[] { "Failed to Copy: \"missing.zip\"", "Failed to Copy: \"evil.zip\"" }));
                Assert.That(ui.Boxes.Single(), Does.StartWith("Complete!: Files Copied: 3 / 5\nFailed to Copy 2 Files"));
                // The maximum counts every game entry, including the two that failed.
                Assert.That(ui.Control<ProgressBar>("pbWork").Maximum, Is.EqualTo(5));
            }
        }

        [Test]
        public void CopyError_AsksToGoOn_AndCancelStopsTheRun()
        {
            // Mono's File.Copy copies into a folder of the target's name, but not onto a folder
            // within it.
            Directory.CreateDirectory(Path.Combine(this.target, "b.zip", "b.zip"));
            using (FormDriver ui = new FormDriver())
            {
                // The game tags are never closed, which a strict XML parser would reject; the
                // expectations still count three games.
                this.Go(ui, "<game name=\"a\">\n<game name=\"b\">\n<game name=\"c\">\n", "a.zip", "b.zip", "c.zip");
                // The b.zip in this listing is the folder made beforehand, not a copy; the OK
                // answer to the error box lets c.zip follow.
                Assert.That(this.Copied(), Is.EqualTo(new[] { "a.zip", "b.zip", "c.zip" }));
                Assert.That(ui.Boxes[0], Does.StartWith("Copy error: Error copying file ").And.Contains("b.zip"));
                Assert.That(ui.Boxes[0], Does.EndWith("Click OK to continue copying files"));
                Assert.That(ui.Boxes[1], Does.StartWith("Complete!: Files Copied: 2 / 3"));

                // Keeping the blocking folder while removing the two copies lets the second run
                // show whether copying stops after the error.
                File.Delete(Path.Combine(this.target, "a.zip"));
                File.Delete(Path.Combine(this.target, "c.zip"));
                ui.Boxes.Clear();
                // Cancel on the error box must end the run: a.zip is copied, b.zip fails, c.zip is
                // never tried, and a completion box still follows.
                ui.Answer = DialogResult.Cancel;
                Run(ui);
                Assert.That(this.Copied(), Is.EqualTo(new[] { "a.zip", "b.zip" }));
                Assert.That(ui.Boxes[1], Does.StartWith("Complete!: Files Copied: 1 / 3"));
            }
        }
    }
}
