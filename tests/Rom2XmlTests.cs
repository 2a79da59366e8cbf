/*
 * Drives the ROM-to-XML tab of the real form from start to finish. Each test starts with cleared
 * settings and a fresh temporary folder that holds an empty roms subfolder. It writes dummy ROM
 * files, fills the folder, XML path and tag controls, and calls the Go handler directly. The
 * written XML is read back as sorted name=description pairs and checked together with the message
 * boxes that FormDriver answered.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using NUnit.Framework;

namespace HyperROM2XML.Tests
{
    [TestFixture]
    public class Rom2XmlTests
    {
        /// <summary>
        /// Per-test root folder; TearDown deletes it recursively, so every file a test writes has
        /// to live under it.
        /// </summary>
        private string dir;

        [SetUp]
        public void SetUp()
        {
            FormDriver.ClearSettings();
            this.dir = Path.Combine(Path.GetTempPath(), "rom2xml-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(this.dir, "roms"));
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(this.dir, true);
        }

        /// <summary>
        /// Writes each named file, with the text "rom", into the roms folder and returns that
        /// folder; with no names it just returns the existing empty folder.
        /// </summary>
        private string Roms(params string[] files)
        {
            string roms = Path.Combine(this.dir, "roms");
            foreach (string file in files)
            {
                File.WriteAllText(Path.Combine(roms, file), "rom");
            }
            return roms;
        }

        /// <summary>
        /// Sorting makes the check independent of the order in which the form writes games; e.g. a
        /// game named "Zelda [b1]" with description "Zelda" becomes "Zelda [b1]=Zelda".
        /// </summary>
        private static string[] Games(string xml)
        {
            return XDocument.Load(xml).Root.Elements("game")
                .Select(g => g.Attribute("name").Value + "=" + g.Element("description").Value)
                .OrderBy(s => s).ToArray();
        }

        /// <summary>
        /// Sets the three inputs and invokes the click handler synchronously, returning the path
        /// db.xml; the caller decides whether that file should exist afterwards.
        /// </summary>
        private string Go(FormDriver ui, string roms, bool removeTags)
        {
            string xml = Path.Combine(this.dir, "db.xml");
            ui.Control<TextBox>("txtROM2XML_Directory").Text = roms;
            ui.Control<TextBox>("txtROM2XML_XMLFile").Text = xml;
            ui.Control<CheckBox>("chkROM2XML_RemoveTags").Checked = removeTags;
            ui.Click("btnROM2XML_Go_Click");
            return xml;
        }

        [Test]
        public void Plain_WritesAGamePerFile_CuttingTagsOnlyWhenChecked()
        {
            // The names mix parenthesis and bracket tags with XML-special characters; the
            // expectations show the description is cut before the first ( or [ and trimmed, while
            // & and <b> survive escaping unchanged.
            string roms = this.Roms("Pac-Man (USA) [!].nes", "Tetris (World).gb", "Tom & Jerry <b>.nes", "Zelda [b1].nes");
            using (FormDriver ui = new FormDriver())
            {
                string xml = this.Go(ui, roms, true);
                Assert.That(Games(xml), Is.EqualTo(new[] { "Pac-Man (USA) [!]=Pac-Man", "Tetris (World)=Tetris", "Tom & Jerry <b>=Tom & Jerry <b>", "Zelda [b1]=Zelda" }));
                Assert.That(ui.Boxes, Is.EqualTo(new[] { "Complete!: Successfully Wrote: " + xml }));

                // The second run overwrites the same db.xml, and each description then equals the
                // file name without its extension.
                this.Go(ui, roms, false);
                Assert.That(Games(xml), Is.EqualTo(new[] { "Pac-Man (USA) [!]=Pac-Man (USA) [!]", "Tetris (World)=Tetris (World)", "Tom & Jerry <b>=Tom & Jerry <b>", "Zelda [b1]=Zelda [b1]" }));
            }
        }

        [Test]
        public void EmptyFieldOrMissingFolder_GoWritesNothing()
        {
            using (FormDriver ui = new FormDriver())
            {
                // First a folder that does not exist, then an existing folder with an empty XML
                // path; neither attempt may write db.xml or show a box.
                string xml = this.Go(ui, Path.Combine(this.dir, "none"), true);
                ui.Control<TextBox>("txtROM2XML_Directory").Text = this.Roms("a.zip");
                ui.Control<TextBox>("txtROM2XML_XMLFile").Text = string.Empty;
                ui.Click("btnROM2XML_Go_Click");

                Assert.That(File.Exists(xml), Is.False);
                Assert.That(ui.Boxes, Is.Empty);
            }
        }

        [Test]
        public void IsMame_TakesDescriptionsFromListfull_AndKeepsUnlistedFiles()
        {
            // notagame.zip is not a MAME set, so it is expected to stay in the output with an
            // empty description.
            string roms = this.Roms("pacman.zip", "galaga.zip", "pacnpal.zip", "notagame.zip");
            // MAME as it is, then with a warning line before its list.
            string warns = Path.Combine(this.dir, "mame-warns");
            // The script passes all arguments through with exec, so only the echoed line differs
            // from running MAME directly.
            File.WriteAllText(warns, "#!/bin/sh\necho 'Warning: no roms folder'\nexec /usr/games/mame \"$@\"\n");
            // The script must be made executable before the form can start it as a program.
            System.Diagnostics.Process.Start("chmod", "+x " + warns).WaitForExit();
            foreach (string mame in new[] { "/usr/games/mame", warns })
            {
                using (FormDriver ui = new FormDriver())
                {
                    ui.Control<CheckBox>("chkIsMAME").Checked = true;
                    ui.Control<TextBox>("txtROM2XMLMameEXE").Text = mame;
                    string xml = this.Go(ui, roms, true);

                    Assert.That(Games(xml), Is.EqualTo(new[] { "galaga=Galaga", "notagame=", "pacman=Pac-Man", "pacnpal=Pac & Pal" }));
                    Assert.That(ui.Boxes, Is.EqualTo(new[] { "Complete!: Successfully Wrote MAMEXML: " + xml }));
                    // The tabs must be enabled again as soon as Go returns, so the MAME path
                    // cannot leave the UI locked.
                    Assert.That(ui.Control<TabControl>("tabMain").Enabled, Is.True);
                }
            }
        }
    }
}
