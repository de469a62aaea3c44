/*
 * Shows a dialog titled by the caller that lists the given strings; after it closes, GetSelection
 * returns the chosen string.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace FamiliesSync
{
    public partial class FormSelectFromList : Form
    {
        public FormSelectFromList(string title, string[] items)
        {
            InitializeComponent();
            this.Text = title;
            listBoxItems.Items.AddRange(items);
        }

        /// <summary>
        /// Call only while an item is selected: with none, SelectedIndex is -1 and the Items
        /// indexer throws.
        /// </summary>
        public string GetSelection()
        {
            return (string)listBoxItems.Items[listBoxItems.SelectedIndex];
        }

    }
}
