/*
 * Checks SR's text lookup, wrapping and gender forms, that LegacySettings written to the settings
 * file read back, and that two dialogs show their text and choice.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FamiliesSync;
using Xunit;

namespace FamiliesSync.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void StringLookupFallsBackToTheKeyAndWraps()
        {
            // A key with no text found comes back as itself, and the empty key gives empty.
            Assert.Equal("No such text", SR.GetString("No such text"));
            Assert.Equal("", SR.GetString(""));
            string nl = Environment.NewLine;
            // With width 10, "aaa bbbb" is 8 characters and adding " cc" would make 11, so cc
            // starts a new line.
            Assert.Equal("aaa bbbb" + nl + "cc", SR.GetString("aaa bbbb cc", 10));
            // A word longer than the width stays whole on its own line, and the \n in the text is
            // kept as a break.
            Assert.Equal("abcdefghijk" + nl + "x" + nl + "short", SR.GetString("abcdefghijk x\nshort", 5));
            // False gives the part after the slash, true the part before; text with no slash comes
            // back whole.
            Assert.Equal("actress", SR.GetForGender("actor/actress", false));
            Assert.Equal("actor", SR.GetForGender("actor/actress", true));
            Assert.Equal("cook", SR.GetForGender("cook", false));
        }

        [Fact]
        public void LegacySettingsWrittenAreReadBack()
        {
            // Uses the real settings file in the Personal folder, so its content is kept and put
            // back, or the file deleted if there was none.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "settings.xml");
            string saved = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                LegacySettings settings = new LegacySettings { DateFormat = LegacySettings.DateFormatType.YYYYMMDD, Passcode = "1234", UseCount = 7, ShowHalfKids = true };
                LegacySettings.Write(settings);
                LegacySettings read = LegacySettings.Read();
                // The YYYYMMDD format reads back as its format string.
                Assert.Equal("yyyy/MM/dd", read.DateFormatString);
                Assert.Equal("1234", read.Passcode);
                Assert.Equal(7, read.UseCount);
                Assert.True(read.ShowHalfKids);
                // A setting left unset reads back false.
                Assert.False(read.SurnameInUppercase);
            }
            finally
            {
                if (saved == null) File.Delete(file); else File.WriteAllText(file, saved);
            }
        }

        [Fact]
        public void DialogsOpenWithTheirTextAndChoice()
        {
            using (FormSelectFromList form = new FormSelectFromList("Pick a file", new[] { "one", "two" }))
            {
                // Show creates the controls, so the list can take a selection and GetSelection
                // gives the chosen item.
                form.Show();
                form.Controls.OfType<ListBox>().Single().SelectedIndex = 1;
                Assert.Equal("Pick a file", form.Text);
                Assert.Equal("two", form.GetSelection());
            }
            using (FormPromptSingleImageTable form = new FormPromptSingleImageTable())
            {
                form.Show();
                Assert.Contains("separate media table", form.Controls.OfType<Label>().Single().Text);
                Assert.False(form.Disabled);
            }
        }
    }
}
