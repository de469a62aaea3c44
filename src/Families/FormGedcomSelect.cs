using System;
using System.Windows.Forms;

namespace Families
{
    /// <summary>
    /// Asks what to export to GEDCOM. ShowDialog returns Yes for the whole file, No for the changes
    /// since the date that GetDate gives, and Cancel to stop.
    /// </summary>
    public partial class FormGedcomSelect : Form
    {
        /// <summary>
        /// The date picker starts at the date of the first change.
        /// </summary>
        public FormGedcomSelect(DateTime firstChangeDate)
        {
            InitializeComponent();
            dateTimePickerSince.Value = firstChangeDate.Date;
        }

        public DateTime GetDate()
        {
            return dateTimePickerSince.Value.Date;
        }
    }
}
