using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace FamiliesSync
{
    /// <summary>
    /// Editor of the path settings: the user chooses a folder in a modal folder browser.
    /// </summary>
    public class FilePathEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Returns the chosen folder, or the value unchanged when the user cancels.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = value as string;
                if (dialog.ShowDialog() == DialogResult.OK)
                    return dialog.SelectedPath;
            }
            return value;
        }
    }
}
