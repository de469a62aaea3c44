/*
 * Wraps a designer-built dialog closed by its OK, Yes or Cancel button, and exposes its checkbox
 * state as Disabled.
 */
using System.Windows.Forms;

namespace FamiliesSync
{
    public partial class FormPromptSingleImageTable : Form
    {
        public FormPromptSingleImageTable()
        {
            InitializeComponent();
        }

        public bool Disabled 
        { 
            get {  return checkBoxDisable.Checked;  } 
        }
    }
}
