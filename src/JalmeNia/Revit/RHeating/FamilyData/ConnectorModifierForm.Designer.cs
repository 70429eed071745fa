namespace JalmeNia.Revit.RHeating.FamilyData
{
    partial class ConnectorModifierForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectorModifierForm));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.connectorTypeChanger1 = new JalmeNia.Revit.RHeating.FamilyData.ConnectorTypeChanger();
            this.elementBrowser2 = new JalmeNia.Revit.Extentions.Common.Controls.ElementBrowser(string.Empty);
            this.checkBoxAutomatic = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // connectorTypeChanger1
            // 
            resources.ApplyResources(this.connectorTypeChanger1, "connectorTypeChanger1");
            this.connectorTypeChanger1.Name = "connectorTypeChanger1";
            // 
            // elementBrowser2
            // 
            resources.ApplyResources(this.elementBrowser2, "elementBrowser2");
            this.elementBrowser2.Name = "elementBrowser2";
            // 
            // checkBoxAutomatic
            // 
            resources.ApplyResources(this.checkBoxAutomatic, "CheckBoxAutomatic");
            this.checkBoxAutomatic.Name = "CheckBoxAutomatic";
            this.checkBoxAutomatic.UseVisualStyleBackColor = true;
            // 
            // ConnectorModifierForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.connectorTypeChanger1);
            this.Controls.Add(this.checkBoxAutomatic);
            this.Controls.Add(this.elementBrowser2);
            this.Name = "ConnectorModifierForm";
            this.Load += new System.EventHandler(this.ConnectorModifierForm_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.OpenHelp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private JalmeNia.Revit.RHeating.FamilyData.ConnectorTypeChanger connectorTypeChanger1;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private JalmeNia.Revit.Extentions.Common.Controls.ElementBrowser elementBrowser2;
        private System.Windows.Forms.CheckBox checkBoxAutomatic;
    }
}
