namespace Families
{
    partial class FormGedcomSelect
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelPrompt = new System.Windows.Forms.Label();
            this.dateTimePickerSince = new System.Windows.Forms.DateTimePicker();
            this.buttonWholeFile = new System.Windows.Forms.Button();
            this.buttonChanges = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelPrompt
            // 
            this.labelPrompt.Location = new System.Drawing.Point(12, 9);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(400, 36);
            this.labelPrompt.TabIndex = 0;
            this.labelPrompt.Text = "The file has been changed on the device. Transfer the whole file, or only the changes made since this date?";
            // 
            // dateTimePickerSince
            // 
            this.dateTimePickerSince.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePickerSince.Location = new System.Drawing.Point(15, 52);
            this.dateTimePickerSince.Name = "dateTimePickerSince";
            this.dateTimePickerSince.Size = new System.Drawing.Size(150, 20);
            this.dateTimePickerSince.TabIndex = 1;
            // 
            // buttonWholeFile
            // 
            this.buttonWholeFile.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.buttonWholeFile.Location = new System.Drawing.Point(15, 88);
            this.buttonWholeFile.Name = "buttonWholeFile";
            this.buttonWholeFile.Size = new System.Drawing.Size(120, 28);
            this.buttonWholeFile.TabIndex = 2;
            this.buttonWholeFile.Text = "Whole file";
            this.buttonWholeFile.UseVisualStyleBackColor = true;
            // 
            // buttonChanges
            // 
            this.buttonChanges.DialogResult = System.Windows.Forms.DialogResult.No;
            this.buttonChanges.Location = new System.Drawing.Point(145, 88);
            this.buttonChanges.Name = "buttonChanges";
            this.buttonChanges.Size = new System.Drawing.Size(160, 28);
            this.buttonChanges.TabIndex = 3;
            this.buttonChanges.Text = "Changes since the date";
            this.buttonChanges.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(315, 88);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(90, 28);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // FormGedcomSelect
            // 
            this.AcceptButton = this.buttonWholeFile;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(424, 128);
            this.Controls.Add(this.labelPrompt);
            this.Controls.Add(this.dateTimePickerSince);
            this.Controls.Add(this.buttonWholeFile);
            this.Controls.Add(this.buttonChanges);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormGedcomSelect";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Families Sync - Transfer to GEDCOM";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labelPrompt;
        private System.Windows.Forms.DateTimePicker dateTimePickerSince;
        private System.Windows.Forms.Button buttonWholeFile;
        private System.Windows.Forms.Button buttonChanges;
        private System.Windows.Forms.Button buttonCancel;
    }
}
