/*
 * Opens the settings form from Form1.CreateSettingsForm and drives the PropertyGrid it hosts as a
 * user would. The helpers find the category rows and a row by property name, a timer clicks OK in
 * the folder browser while a row's editor is open, and values go in through each row's
 * PropertyDescriptor. After each edit, CloseTips collects and closes the other windows that are
 * open, so a refusal's message can be checked and the next edit starts with none open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FamiliesSync;
using Xunit;

namespace FamiliesSync.Tests
{
    public class SettingsScreenTests
    {
        /// <summary>
        /// The settings screen shows the settings by category, refuses a value a validator rejects
        /// (the setting keeps its value and the error tip tells why) and stores a good one. Values
        /// go in as the user's edits reach them: through the hosted grid's rows.
        /// </summary>
        [Fact]
        public void SettingsScreenRefusesBadValuesAndStoresGoodOnes()
        {
            Form1 form1 = new Form1();
            Settings settings = form1.settings;
            using (Form screen = form1.CreateSettingsForm())
            {
                screen.Show();
                // Lets the grid build its rows before they are read.
                Application.DoEvents();
                PropertyGrid grid = screen.Controls[0].Controls.OfType<PropertyGrid>().Single();
                List<GridItem> categories = Categories(grid);
                // Labels may carry zero-width spaces (U+200B), which are trimmed before comparing.
                Assert.Equal(new[] { "General", "Media" }, categories.Select(c => c.Label.Trim('\u200B')));
                GridItem first = categories[0].GridItems.Cast<GridItem>().First();
                Assert.Equal("Device Types", first.Label.Trim('\u200B'));
                Assert.Equal("The device types to be synced", first.PropertyDescriptor.Description);

                // A folder chosen with the row's modal editor, as the grid's "…" button runs it.
                string folder = System.IO.Path.GetTempPath().TrimEnd('/');
                // Set first so the value expected after OK is known.
                settings.LegacyPath = folder;
                GridItem path = Row(categories, "LegacyPath");
                grid.SelectedGridItem = path;
                // The editor blocks in the folder browser, so this timer, started before it,
                // clicks OK once the browser is open; it is disposed once the editor returns.
                Timer answer = new Timer { Interval = 200 };
                answer.Tick += delegate
                {
                    Form browser = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Browse For Folder");
                    browser?.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                };
                answer.Start();
                // The grid's inner view that implements IWindowsFormsEditorService, found by
                // searching every nested control; GridItem itself declares no EditValue, so it is
                // called by reflection on the row's runtime type.
                Control view = Descendants(grid).Single(c => c is System.Windows.Forms.Design.IWindowsFormsEditorService);
                path.GetType().GetMethod("EditValue").Invoke(path, new object[] { view });
                answer.Dispose();
                Assert.Equal(folder, settings.LegacyPath);
                // Looked up again after the edit, since the grid may rebuild its items when a
                // value changes.
                categories = Categories(grid);
                Assert.Equal(new[] { "General", "Media" }, categories.Select(c => c.Label.Trim('\u200B')));

                settings.DeviceTypes = Settings.DeviceType.Android;
                // A value with no flag set is refused, so the setting stays Android.
                Edit(grid, categories, "DeviceTypes", (Settings.DeviceType) 0);
                Assert.Equal(Settings.DeviceType.Android, settings.DeviceTypes);
                Assert.Contains("You must check at least one item", CloseTips(screen));
                Edit(grid, categories, "DeviceTypes", Settings.DeviceType.iDevice | Settings.DeviceType.Android);
                Assert.Equal(Settings.DeviceType.iDevice | Settings.DeviceType.Android, settings.DeviceTypes);

                settings.MaxDocumentSize = 5;
                // 21 is outside the allowed 1 to 20, so 5 stays; 20, the upper bound, is then
                // taken.
                Edit(grid, categories, "MaxDocumentSize", 21);
                Assert.Equal(5, settings.MaxDocumentSize);
                Assert.Contains("The value must be between 1 and 20", CloseTips(screen));
                Edit(grid, categories, "MaxDocumentSize", 20);
                Assert.Equal(20, settings.MaxDocumentSize);

                settings.CopyDocuments = false;
                Edit(grid, categories, "CopyDocuments", true);
                Assert.True(settings.CopyDocuments);
                // A good value opens no tip.
                Assert.Empty(CloseTips(screen));
            }
        }

        private static List<GridItem> Categories(PropertyGrid grid)
        {
            // Climbs from the selected row to the root, whose children are the categories; a row
            // must be selected, as one is after Show.
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null)
                root = root.Parent;
            return root.GridItems.Cast<GridItem>().ToList();
        }

        private static IEnumerable<Control> Descendants(Control parent)
        {
            // Every nested control, each one before its own children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        private static GridItem Row(List<GridItem> categories, string name)
        {
            // Single throws if no row, or more than one, has the name.
            return categories.SelectMany(c => c.GridItems.Cast<GridItem>()).Single(i => i.PropertyDescriptor.Name == name);
        }

        private static void Edit(PropertyGrid grid, List<GridItem> categories, string name, object value)
        {
            GridItem item = Row(categories, name);
            // The row is selected before its value is set on the grid's selected object.
            grid.SelectedGridItem = item;
            item.PropertyDescriptor.SetValue(grid.SelectedObject, value);
        }

        /// <summary>
        /// Closes the open windows other than the screen (the tips) and gives their texts.
        /// </summary>
        private static List<string> CloseTips(Form screen)
        {
            // Only visible forms other than the screen count as tips.
            List<Form> tips = Application.OpenForms.Cast<Form>().Where(f => f != screen && f.Visible).ToList();
            List<string> texts = tips.SelectMany(Texts).ToList();
            tips.ForEach(f => f.Close());
            return texts;
        }

        private static IEnumerable<string> Texts(Control control)
        {
            // The control's own text, then the texts of all its nested controls.
            return new[] { control.Text }.Concat(control.Controls.Cast<Control>().SelectMany(Texts));
        }
    }
}
