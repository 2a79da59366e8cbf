/*
 * Checks that settings carry over into a new form. Values entered through controls, or written
 * with frmMain.WriteRegKey under the tests' key, must show up in the next form's controls. SetUp
 * empties that key before each test so that no earlier run leaks values in.
 */
using System.Windows.Forms;
using NUnit.Framework;

namespace HyperROM2XML.Tests
{
    [TestFixture]
    public class SettingsTests
    {
        [SetUp]
        public void SetUp()
        {
            FormDriver.ClearSettings();
        }

        [Test]
        public void StoredSettings_ComeBackOnANewForm()
        {
            // The first form is disposed before the second is built, so the changes made to its
            // controls must already be stored by then.
            using (FormDriver ui = new FormDriver())
            {
                ui.Control<TextBox>("txtFileExt").Text = "7z";
                ui.Control<CheckBox>("chkROM2XML_RemoveTags").Checked = false;
                ui.Control<CheckBox>("chkIsMAME").Checked = true;
                // Path values are written straight to the store under the key names the form reads
                // them from, rather than typed into the controls.
                frmMain.WriteRegKey("ROM2XML_ROM_DIRECTORY", "/roms");
                frmMain.WriteRegKey("ROM2XML_HYPERSPIN_DB_XML", "/db.xml");
                frmMain.WriteRegKey("XML2ROM_HYPERSPIN_XML", "/in.xml");
                frmMain.WriteRegKey("XML2ROM_SOURCE_ROM_DIRECTORY", "/source");
                frmMain.WriteRegKey("XML2ROM_TARGET_ROM_DIRECTORY", "/target");
                frmMain.WriteRegKey("MAME_EXE", "/usr/games/mame");
            }
            using (FormDriver ui = new FormDriver())
            {
                Assert.That(ui.Control<TextBox>("txtFileExt").Text, Is.EqualTo("7z"));
                Assert.That(ui.Control<CheckBox>("chkROM2XML_RemoveTags").Checked, Is.False);
                Assert.That(ui.Control<CheckBox>("chkIsMAME").Checked, Is.True);
                Assert.That(ui.Control<TextBox>("txtROM2XML_Directory").Text, Is.EqualTo("/roms"));
                Assert.That(ui.Control<TextBox>("txtROM2XML_XMLFile").Text, Is.EqualTo("/db.xml"));
                Assert.That(ui.Control<TextBox>("txtXML2ROM_HyperSpinXML").Text, Is.EqualTo("/in.xml"));
                Assert.That(ui.Control<TextBox>("txtXML2ROM_SourceDirectory").Text, Is.EqualTo("/source"));
                Assert.That(ui.Control<TextBox>("txtXML2ROM_TargetDirectory").Text, Is.EqualTo("/target"));
                Assert.That(ui.Control<TextBox>("txtROM2XMLMameEXE").Text, Is.EqualTo("/usr/games/mame"));
            }
        }

        [Test]
        public void StoredRemoveTags_OnlyUncheckedUnchecksTheBox()
        {
            // Only the exact string Unchecked turns the box off; the lower-case variant leaves the
            // default checked state, so the match is case-sensitive.
            frmMain.WriteRegKey("REMOVE_TAGS", "Unchecked");
            using (FormDriver ui = new FormDriver())
            {
                Assert.That(ui.Control<CheckBox>("chkROM2XML_RemoveTags").Checked, Is.False);
            }
            frmMain.WriteRegKey("REMOVE_TAGS", "unchecked");
            using (FormDriver ui = new FormDriver())
            {
                Assert.That(ui.Control<CheckBox>("chkROM2XML_RemoveTags").Checked, Is.True);
            }
        }
    }
}
