namespace FamiliesSync
{
    partial class FormPromptSingleImageTable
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPromptSingleImageTable));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonEnableSeparateMediaTable = new System.Windows.Forms.Button();
            this.labelNeedValidation = new System.Windows.Forms.Label();
            this.checkBoxDisable = new System.Windows.Forms.CheckBox();
            this.buttonGoToSettings = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(377, 181);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(69, 28);
            this.buttonCancel.TabIndex = 12;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonEnableSeparateMediaTable
            // 
            this.buttonEnableSeparateMediaTable.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonEnableSeparateMediaTable.Location = new System.Drawing.Point(19, 180);
            this.buttonEnableSeparateMediaTable.Name = "buttonEnableSeparateMediaTable";
            this.buttonEnableSeparateMediaTable.Size = new System.Drawing.Size(195, 28);
            this.buttonEnableSeparateMediaTable.TabIndex = 10;
            this.buttonEnableSeparateMediaTable.Text = "Enable SeparateMediaTable setting";
            this.buttonEnableSeparateMediaTable.UseVisualStyleBackColor = true;
            // 
            // labelNeedValidation
            // 
            this.labelNeedValidation.Location = new System.Drawing.Point(12, 9);
            this.labelNeedValidation.Name = "labelNeedValidation";
            this.labelNeedValidation.Size = new System.Drawing.Size(443, 140);
            this.labelNeedValidation.TabIndex = 9;
            this.labelNeedValidation.Text = resources.GetString("labelNeedValidation.Text");
            // 
            // checkBoxDisable
            // 
            this.checkBoxDisable.AutoSize = true;
            this.checkBoxDisable.Location = new System.Drawing.Point(15, 152);
            this.checkBoxDisable.Name = "checkBoxDisable";
            this.checkBoxDisable.Size = new System.Drawing.Size(195, 17);
            this.checkBoxDisable.TabIndex = 13;
            this.checkBoxDisable.Text = "Do not display this information again";
            this.checkBoxDisable.UseVisualStyleBackColor = true;
            // 
            // buttonGoToSettings
            // 
            this.buttonGoToSettings.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.buttonGoToSettings.Location = new System.Drawing.Point(234, 181);
            this.buttonGoToSettings.Name = "buttonGoToSettings";
            this.buttonGoToSettings.Size = new System.Drawing.Size(123, 28);
            this.buttonGoToSettings.TabIndex = 11;
            this.buttonGoToSettings.Text = "Go to Settings screen";
            this.buttonGoToSettings.UseVisualStyleBackColor = true;
            // 
            // FormPromptSingleImageTable
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(467, 219);
            this.Controls.Add(this.checkBoxDisable);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonGoToSettings);
            this.Controls.Add(this.buttonEnableSeparateMediaTable);
            this.Controls.Add(this.labelNeedValidation);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPromptSingleImageTable";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Families Sync - Changes to Media Handling";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonEnableSeparateMediaTable;
        private System.Windows.Forms.Label labelNeedValidation;
        private System.Windows.Forms.CheckBox checkBoxDisable;
        private System.Windows.Forms.Button buttonGoToSettings;
    }
}
