namespace JalmeNia.Revit.RHeating.FamilyData
{
    partial class ConnectorTypeChanger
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectorTypeChanger));
            this.groupBoxCurrentConnectorPosition = new System.Windows.Forms.GroupBox();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.groupBoxAvailableConnectorPositions = new System.Windows.Forms.GroupBox();
            this.listView = new System.Windows.Forms.ListView();
            this.imageListConnectorChange = new System.Windows.Forms.ImageList(this.components);
            this.groupBoxCurrentConnectorPosition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.groupBoxAvailableConnectorPositions.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxCurrentConnectorPosition
            // 
            this.groupBoxCurrentConnectorPosition.Controls.Add(this.pictureBox);
            this.groupBoxCurrentConnectorPosition.Location = new System.Drawing.Point(3, 274);
            this.groupBoxCurrentConnectorPosition.Name = "groupBoxCurrentConnectorPosition";
            this.groupBoxCurrentConnectorPosition.Size = new System.Drawing.Size(270, 93);
            this.groupBoxCurrentConnectorPosition.TabIndex = 14;
            this.groupBoxCurrentConnectorPosition.TabStop = false;
            this.groupBoxCurrentConnectorPosition.Text = "Current Connector Position";
            // 
            // pictureBox
            // 
            this.pictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox.Location = new System.Drawing.Point(18, 18);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(71, 71);
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            // 
            // groupBoxAvailableConnectorPositions
            // 
            this.groupBoxAvailableConnectorPositions.Controls.Add(this.listView);
            this.groupBoxAvailableConnectorPositions.Location = new System.Drawing.Point(3, 3);
            this.groupBoxAvailableConnectorPositions.Name = "groupBoxAvailableConnectorPositions";
            this.groupBoxAvailableConnectorPositions.Size = new System.Drawing.Size(270, 265);
            this.groupBoxAvailableConnectorPositions.TabIndex = 13;
            this.groupBoxAvailableConnectorPositions.TabStop = false;
            this.groupBoxAvailableConnectorPositions.Text = "Available Connector Positions";
            // 
            // listView
            // 
            this.listView.HideSelection = false;
            this.listView.LargeImageList = this.imageListConnectorChange;
            this.listView.Location = new System.Drawing.Point(6, 19);
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(257, 240);
            this.listView.TabIndex = 0;
            this.listView.UseCompatibleStateImageBehavior = false;
            // 
            // imageListConnectorChange
            // 
            this.imageListConnectorChange.ImageSize = new System.Drawing.Size(64, 64);
            for (int i = 0; i < 21; i++) this.imageListConnectorChange.Images.Add(new System.Drawing.Bitmap(64, 64)); // blank placeholders of the SRCP<nn>.PNG pictures
            this.imageListConnectorChange.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListConnectorChange.Images.SetKeyName(0, "SRCP99.PNG");
            this.imageListConnectorChange.Images.SetKeyName(1, "SRCP12.PNG");
            this.imageListConnectorChange.Images.SetKeyName(2, "SRCP14.PNG");
            this.imageListConnectorChange.Images.SetKeyName(3, "SRCP16.PNG");
            this.imageListConnectorChange.Images.SetKeyName(4, "SRCP20.PNG");
            this.imageListConnectorChange.Images.SetKeyName(5, "SRCP24.PNG");
            this.imageListConnectorChange.Images.SetKeyName(6, "SRCP32.PNG");
            this.imageListConnectorChange.Images.SetKeyName(7, "SRCP34.PNG");
            this.imageListConnectorChange.Images.SetKeyName(8, "SRCP38.PNG");
            this.imageListConnectorChange.Images.SetKeyName(9, "SRCP40.PNG");
            this.imageListConnectorChange.Images.SetKeyName(10, "SRCP42.PNG");
            this.imageListConnectorChange.Images.SetKeyName(11, "SRCP60.PNG");
            this.imageListConnectorChange.Images.SetKeyName(12, "SRCP66.PNG");
            this.imageListConnectorChange.Images.SetKeyName(13, "SRCP68.PNG");
            this.imageListConnectorChange.Images.SetKeyName(14, "SRCP69.PNG");
            this.imageListConnectorChange.Images.SetKeyName(15, "SRCP80.PNG");
            this.imageListConnectorChange.Images.SetKeyName(16, "SRCP86.PNG");
            this.imageListConnectorChange.Images.SetKeyName(17, "SRCP88.PNG");
            this.imageListConnectorChange.Images.SetKeyName(18, "SRCP89.PNG");
            this.imageListConnectorChange.Images.SetKeyName(19, "SRCP96.PNG");
            this.imageListConnectorChange.Images.SetKeyName(20, "SRCP98.PNG");
            // 
            // ConnectorTypeChanger
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxCurrentConnectorPosition);
            this.Controls.Add(this.groupBoxAvailableConnectorPositions);
            this.Name = "ConnectorTypeChanger";
            this.Size = new System.Drawing.Size(276, 372);
            this.groupBoxCurrentConnectorPosition.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.groupBoxAvailableConnectorPositions.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxCurrentConnectorPosition;
        private System.Windows.Forms.GroupBox groupBoxAvailableConnectorPositions;
        public System.Windows.Forms.PictureBox pictureBox;
        public System.Windows.Forms.ListView listView;
        private System.Windows.Forms.ImageList imageListConnectorChange;

    }
}
