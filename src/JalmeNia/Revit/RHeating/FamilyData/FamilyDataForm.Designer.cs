namespace JalmeNia.Revit.RHeating.FamilyData
{
    partial class FamilyDataForm
    {
        private System.ComponentModel.IContainer components = null;

        private JalmeNia.Revit.Extentions.Common.Controls.BidBrowser bidBrowser;
        private System.Windows.Forms.ToolStripMenuItem menuItemFile;
        private System.Windows.Forms.ToolStripMenuItem menuItemOpen;
        private System.Windows.Forms.ToolStripMenuItem menuItemSave;
        private System.Windows.Forms.ToolStripMenuItem menuItemAdd;
        private System.Windows.Forms.ToolStripMenuItem menuItemSaveView;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDataType;
        private System.Windows.Forms.RadioButton radioButtonWallbased;
        private System.Windows.Forms.RadioButton radioButtonLevelBased;
        private System.Windows.Forms.Label labelNumberOfElements;
        private System.Windows.Forms.ToolStripMenuItem menuItemOpenTemplateDirectory;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        private System.Windows.Forms.MenuStrip menuStrip;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.menuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemOpenTemplateDirectory = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSave = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSaveView = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanelDataType = new System.Windows.Forms.TableLayoutPanel();
            this.radioButtonWallbased = new System.Windows.Forms.RadioButton();
            this.radioButtonLevelBased = new System.Windows.Forms.RadioButton();
            this.labelNumberOfElements = new System.Windows.Forms.Label();
            this.bidBrowser = new JalmeNia.Revit.Extentions.Common.Controls.BidBrowser();
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanelDataType.SuspendLayout();
            this.tableLayoutPanelMain.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemFile});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(888, 24);
            this.menuStrip.TabIndex = 5;
            this.menuStrip.Text = "menuStrip";
            // 
            // menuItemFile
            // 
            this.menuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemOpenTemplateDirectory,
            this.menuItemOpen,
            this.menuItemSave,
            this.menuItemSaveView,
            this.menuItemAdd});
            this.menuItemFile.Name = "menuItemFile";
            this.menuItemFile.Size = new System.Drawing.Size(35, 20);
            this.menuItemFile.Text = "File";
            // 
            // menuItemOpenTemplateDirectory
            // 
            this.menuItemOpenTemplateDirectory.Enabled = false;
            this.menuItemOpenTemplateDirectory.Name = "menuItemOpenTemplateDirectory";
            this.menuItemOpenTemplateDirectory.Size = new System.Drawing.Size(203, 22);
            this.menuItemOpenTemplateDirectory.Text = "Open template directory...";
            this.menuItemOpenTemplateDirectory.Click += new System.EventHandler(this.miOpenTemplateDirectory_Click);
            // 
            // menuItemOpen
            // 
            this.menuItemOpen.Enabled = false;
            this.menuItemOpen.Name = "menuItemOpen";
            this.menuItemOpen.Size = new System.Drawing.Size(203, 22);
            this.menuItemOpen.Text = "Open...";
            this.menuItemOpen.Click += new System.EventHandler(this.miOpen_Click);
            // 
            // menuItemSave
            // 
            this.menuItemSave.Enabled = false;
            this.menuItemSave.Name = "menuItemSave";
            this.menuItemSave.Size = new System.Drawing.Size(203, 22);
            this.menuItemSave.Text = "Save As...";
            this.menuItemSave.Click += new System.EventHandler(this.miSave_Click);
            // 
            // menuItemSaveView
            // 
            this.menuItemSaveView.Enabled = false;
            this.menuItemSaveView.Name = "menuItemSaveView";
            this.menuItemSaveView.Size = new System.Drawing.Size(203, 22);
            this.menuItemSaveView.Text = "Save Current View As...";
            this.menuItemSaveView.Click += new System.EventHandler(this.miSaveView_Click);
            // 
            // menuItemAdd
            // 
            this.menuItemAdd.Enabled = false;
            this.menuItemAdd.Name = "menuItemAdd";
            this.menuItemAdd.Size = new System.Drawing.Size(203, 22);
            this.menuItemAdd.Text = "Add File...";
            this.menuItemAdd.Click += new System.EventHandler(this.miAdd_Click);
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel4.AutoSize = true;
            this.tableLayoutPanel4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.Controls.Add(this.buttonOK, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.buttonCancel, 1, 0);
            this.tableLayoutPanel4.Location = new System.Drawing.Point(520, 3);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(172, 29);
            this.tableLayoutPanel4.TabIndex = 3;
            // 
            // buttonOK
            // 
            this.buttonOK.AutoSize = true;
            this.buttonOK.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonOK.Location = new System.Drawing.Point(3, 3);
            this.buttonOK.MinimumSize = new System.Drawing.Size(80, 0);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(80, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Visible = false;
            this.buttonOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonCancel.Location = new System.Drawing.Point(89, 3);
            this.buttonCancel.MinimumSize = new System.Drawing.Size(80, 0);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(80, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // tableLayoutPanelDataType
            // 
            this.tableLayoutPanelDataType.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tableLayoutPanelDataType.AutoSize = true;
            this.tableLayoutPanelDataType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelDataType.ColumnCount = 4;
            this.tableLayoutPanelDataType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelDataType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelDataType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelDataType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelDataType.Controls.Add(this.radioButtonWallbased, 0, 0);
            this.tableLayoutPanelDataType.Controls.Add(this.radioButtonLevelBased, 1, 0);
            this.tableLayoutPanelDataType.Controls.Add(this.labelNumberOfElements, 2, 0);
            this.tableLayoutPanelDataType.Location = new System.Drawing.Point(5, 27);
            this.tableLayoutPanelDataType.Margin = new System.Windows.Forms.Padding(5, 3, 3, 3);
            this.tableLayoutPanelDataType.Name = "tableLayoutPanelDataType";
            this.tableLayoutPanelDataType.RowCount = 1;
            this.tableLayoutPanelDataType.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelDataType.Size = new System.Drawing.Size(368, 23);
            this.tableLayoutPanelDataType.TabIndex = 4;
            // 
            // radioButtonWallbased
            // 
            this.radioButtonWallbased.AutoSize = true;
            this.radioButtonWallbased.Location = new System.Drawing.Point(3, 3);
            this.radioButtonWallbased.Name = "radioButtonWallbased";
            this.radioButtonWallbased.Size = new System.Drawing.Size(122, 17);
            this.radioButtonWallbased.TabIndex = 0;
            this.radioButtonWallbased.TabStop = true;
            this.radioButtonWallbased.Text = "Wall Based Radiator";
            this.radioButtonWallbased.UseVisualStyleBackColor = true;
            this.radioButtonWallbased.CheckedChanged += new System.EventHandler(this.rbWallbased_CheckedChanged);
            // 
            // radioButtonLevelBased
            // 
            this.radioButtonLevelBased.AutoSize = true;
            this.radioButtonLevelBased.Location = new System.Drawing.Point(131, 3);
            this.radioButtonLevelBased.Name = "radioButtonLevelBased";
            this.radioButtonLevelBased.Size = new System.Drawing.Size(127, 17);
            this.radioButtonLevelBased.TabIndex = 1;
            this.radioButtonLevelBased.TabStop = true;
            this.radioButtonLevelBased.Text = "Level Based Radiator";
            this.radioButtonLevelBased.UseVisualStyleBackColor = true;
            this.radioButtonLevelBased.CheckedChanged += new System.EventHandler(this.rbLevelBased_CheckedChanged);
            // 
            // labelNumberOfElements
            // 
            this.labelNumberOfElements.AutoSize = true;
            this.labelNumberOfElements.Location = new System.Drawing.Point(264, 5);
            this.labelNumberOfElements.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.labelNumberOfElements.Name = "labelNumberOfElements";
            this.labelNumberOfElements.Size = new System.Drawing.Size(101, 13);
            this.labelNumberOfElements.TabIndex = 2;
            this.labelNumberOfElements.Text = "Number of elements";
            // 
            // bidBrowser
            // 
            this.bidBrowser.AutoSize = true;
            this.bidBrowser.DataTable = null;
            this.bidBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bidBrowser.Location = new System.Drawing.Point(3, 56);
            this.bidBrowser.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel4, 4, 0);
            this.bidBrowser.Name = "bidBrowser";
            this.bidBrowser.Size = new System.Drawing.Size(882, 373);
            this.bidBrowser.TabIndex = 0;
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelDataType, 0, 1);
            this.tableLayoutPanelMain.Controls.Add(this.menuStrip, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.bidBrowser, 0, 2);
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 3;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(888, 432);
            this.tableLayoutPanelMain.TabIndex = 5;
            // 
            // FamilyDataForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(888, 432);
            this.Controls.Add(this.tableLayoutPanelMain);
            this.MinimumSize = new System.Drawing.Size(215, 125);
            this.Name = "FamilyDataForm";
            this.ShowIcon = false;
            this.Text = "Edit Radiator Data";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FamilyDataForm_FormClosing);
            this.Load += new System.EventHandler(this.FamilyDataForm_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.OpenHelp);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.tableLayoutPanelDataType.ResumeLayout(false);
            this.tableLayoutPanelDataType.PerformLayout();
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
