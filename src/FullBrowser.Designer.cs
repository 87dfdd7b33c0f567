namespace CefSharpServer
{
    partial class FullBrowser
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FullBrowser));
            this.splitContainer = new WinForms.NiceSplitContainer();
            this.browserPanel = new System.Windows.Forms.Panel();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.expandButton = new System.Windows.Forms.ToolStripButton();
            this.selectingButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.clearSelectionButton = new System.Windows.Forms.ToolStripButton();
            this.selectSimilarsButton = new System.Windows.Forms.ToolStripButton();
            this.selectFloorsButton = new System.Windows.Forms.ToolStripButton();
            this.dataGridView = new WinForms.GridView();
            this.rightToolStrip = new System.Windows.Forms.ToolStrip();
            this.selectParentButton = new System.Windows.Forms.ToolStripButton();
            this.selectFirstChildButton = new System.Windows.Forms.ToolStripButton();
            this.selectPreviousSiblingButton = new System.Windows.Forms.ToolStripButton();
            this.selectNextSiblingButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.setAsTopElementButton = new System.Windows.Forms.ToolStripButton();
            this.clearTopElementButton = new System.Windows.Forms.ToolStripButton();
            this.dynamicImages = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.rightToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.browserPanel);
            this.splitContainer.Panel1.Controls.Add(this.toolStrip);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.dataGridView);
            this.splitContainer.Panel2.Controls.Add(this.rightToolStrip);
            this.splitContainer.Size = new System.Drawing.Size(1165, 513);
            this.splitContainer.SplitterDistance = 392;
            this.splitContainer.TabIndex = 0;
            // 
            // browserPanel
            // 
            this.browserPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browserPanel.Location = new System.Drawing.Point(0, 0);
            this.browserPanel.Name = "browserPanel";
            this.browserPanel.Size = new System.Drawing.Size(1165, 367);
            this.browserPanel.TabIndex = 1;
            // 
            // toolStrip
            // 
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.expandButton,
            this.selectingButton,
            this.toolStripSeparator2,
            this.clearSelectionButton,
            this.selectSimilarsButton,
            this.selectFloorsButton});
            this.toolStrip.Location = new System.Drawing.Point(0, 367);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Padding = new System.Windows.Forms.Padding(0, 2, 1, 0);
            this.toolStrip.Size = new System.Drawing.Size(1165, 25);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip1";
            // 
            // expandButton
            // 
            this.expandButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.expandButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.expandButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.expandButton.Name = "expandButton";
            this.expandButton.Size = new System.Drawing.Size(99, 20);
            this.expandButton.Text = "Expand/Collapse";
            this.expandButton.Click += new System.EventHandler(this.expandButton_Click);
            // 
            // selectingButton
            // 
            this.selectingButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.selectingButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectingButton.Name = "selectingButton";
            this.selectingButton.Size = new System.Drawing.Size(137, 20);
            this.selectingButton.Text = "Show Selection (Ctrl+D)";
            this.selectingButton.Click += new System.EventHandler(this.selectingButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 23);
            // 
            // clearSelectionButton
            // 
            this.clearSelectionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.clearSelectionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.clearSelectionButton.Name = "clearSelectionButton";
            this.clearSelectionButton.Size = new System.Drawing.Size(89, 20);
            this.clearSelectionButton.Text = "Clear Selection";
            this.clearSelectionButton.Click += new System.EventHandler(this.clearSelectionButton_Click);
            // 
            // selectSimilarsButton
            // 
            this.selectSimilarsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.selectSimilarsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectSimilarsButton.Name = "selectSimilarsButton";
            this.selectSimilarsButton.Size = new System.Drawing.Size(132, 20);
            this.selectSimilarsButton.Text = "Select Similar Elements";
            this.selectSimilarsButton.Click += new System.EventHandler(this.selectSimilarsButton_Click);
            // 
            // selectFloorsButton
            // 
            this.selectFloorsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.selectFloorsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectFloorsButton.Name = "selectFloorsButton";
            this.selectFloorsButton.Size = new System.Drawing.Size(66, 20);
            this.selectFloorsButton.Text = "Detect List";
            this.selectFloorsButton.Click += new System.EventHandler(this.selectFloorsButton_Click);
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.Location = new System.Drawing.Point(0, 0);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.Size = new System.Drawing.Size(982, 117);
            this.dataGridView.TabIndex = 1;
            // 
            // rightToolStrip
            // 
            this.rightToolStrip.Dock = System.Windows.Forms.DockStyle.Right;
            this.rightToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.rightToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectParentButton,
            this.selectFirstChildButton,
            this.selectPreviousSiblingButton,
            this.selectNextSiblingButton,
            this.toolStripSeparator1,
            this.setAsTopElementButton,
            this.clearTopElementButton});
            this.rightToolStrip.Location = new System.Drawing.Point(982, 0);
            this.rightToolStrip.Name = "rightToolStrip";
            this.rightToolStrip.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            this.rightToolStrip.Size = new System.Drawing.Size(183, 117);
            this.rightToolStrip.TabIndex = 2;
            this.rightToolStrip.Text = "toolStrip1";
            // 
            // selectParentButton
            // 
            this.selectParentButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.selectParentButton.Image = ((System.Drawing.Image)(resources.GetObject("selectParentButton.Image")));
            this.selectParentButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectParentButton.Name = "selectParentButton";
            this.selectParentButton.Size = new System.Drawing.Size(180, 19);
            this.selectParentButton.Text = "Select Parent (Ctrl+Left)";
            this.selectParentButton.Click += new System.EventHandler(this.selectParentButton_Click);
            // 
            // selectFirstChildButton
            // 
            this.selectFirstChildButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.selectFirstChildButton.Image = ((System.Drawing.Image)(resources.GetObject("selectFirstChildButton.Image")));
            this.selectFirstChildButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectFirstChildButton.Name = "selectFirstChildButton";
            this.selectFirstChildButton.Size = new System.Drawing.Size(180, 19);
            this.selectFirstChildButton.Text = "Select First Child (Ctrl+Right)";
            this.selectFirstChildButton.Click += new System.EventHandler(this.selectFirstChildButton_Click);
            // 
            // selectPreviousSiblingButton
            // 
            this.selectPreviousSiblingButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.selectPreviousSiblingButton.Image = ((System.Drawing.Image)(resources.GetObject("selectPreviousSiblingButton.Image")));
            this.selectPreviousSiblingButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectPreviousSiblingButton.Name = "selectPreviousSiblingButton";
            this.selectPreviousSiblingButton.Size = new System.Drawing.Size(180, 19);
            this.selectPreviousSiblingButton.Text = "Select Previous Sibling (Ctrl+Up)";
            this.selectPreviousSiblingButton.Click += new System.EventHandler(this.selectPreviousSiblingButton_Click);
            // 
            // selectNextSiblingButton
            // 
            this.selectNextSiblingButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.selectNextSiblingButton.Image = ((System.Drawing.Image)(resources.GetObject("selectNextSiblingButton.Image")));
            this.selectNextSiblingButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectNextSiblingButton.Name = "selectNextSiblingButton";
            this.selectNextSiblingButton.Size = new System.Drawing.Size(180, 19);
            this.selectNextSiblingButton.Text = "Select Next Sibling (Ctrl+Down)";
            this.selectNextSiblingButton.Click += new System.EventHandler(this.selectNextSiblingButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(180, 6);
            // 
            // setAsTopElementButton
            // 
            this.setAsTopElementButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.setAsTopElementButton.Image = ((System.Drawing.Image)(resources.GetObject("setAsTopElementButton.Image")));
            this.setAsTopElementButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.setAsTopElementButton.Name = "setAsTopElementButton";
            this.setAsTopElementButton.Size = new System.Drawing.Size(180, 19);
            this.setAsTopElementButton.Text = "Set as Top Element";
            this.setAsTopElementButton.Click += new System.EventHandler(this.setAsTopElementButton_Click);
            // 
            // clearTopElementButton
            // 
            this.clearTopElementButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.clearTopElementButton.Image = ((System.Drawing.Image)(resources.GetObject("clearTopElementButton.Image")));
            this.clearTopElementButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.clearTopElementButton.Name = "clearTopElementButton";
            this.clearTopElementButton.Size = new System.Drawing.Size(180, 19);
            this.clearTopElementButton.Text = "Clear Top Element";
            this.clearTopElementButton.Click += new System.EventHandler(this.clearTopElementButton_Click);
            // 
            // dynamicImages
            // 
            this.dynamicImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("dynamicImages.ImageStream")));
            this.dynamicImages.TransparentColor = System.Drawing.Color.Transparent;
            this.dynamicImages.Images.SetKeyName(0, "expand.png");
            this.dynamicImages.Images.SetKeyName(1, "collapse.png");
            // 
            // FullBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.Name = "FullBrowser";
            this.Size = new System.Drawing.Size(1165, 513);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel1.PerformLayout();
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.rightToolStrip.ResumeLayout(false);
            this.rightToolStrip.PerformLayout();
            this.ResumeLayout(false);
        }

        private WinForms.NiceSplitContainer splitContainer;
        private WinForms.GridView dataGridView;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton expandButton;
        private System.Windows.Forms.ImageList dynamicImages;
        private System.Windows.Forms.Panel browserPanel;
        private System.Windows.Forms.ToolStripButton selectingButton;
        private System.Windows.Forms.ToolStripButton clearSelectionButton;
        private System.Windows.Forms.ToolStripButton selectFloorsButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStrip rightToolStrip;
        private System.Windows.Forms.ToolStripButton selectParentButton;
        private System.Windows.Forms.ToolStripButton selectFirstChildButton;
        private System.Windows.Forms.ToolStripButton selectPreviousSiblingButton;
        private System.Windows.Forms.ToolStripButton selectNextSiblingButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton setAsTopElementButton;
        private System.Windows.Forms.ToolStripButton clearTopElementButton;
        private System.Windows.Forms.ToolStripButton selectSimilarsButton;
    }
}
