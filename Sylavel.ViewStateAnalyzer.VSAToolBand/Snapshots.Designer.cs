namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
    partial class Snapshots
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.mainPanel = new System.Windows.Forms.Panel();
            this.topPanel = new System.Windows.Forms.Panel();
            this.compareButton = new System.Windows.Forms.Button();
            this.currentSnapshots = new System.Windows.Forms.Label();
            this.clearButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.undockPanel = new System.Windows.Forms.LinkLabel();
            this.deletedLabel = new System.Windows.Forms.Label();
            this.changedLabel = new System.Windows.Forms.Label();
            this.addedLabel = new System.Windows.Forms.Label();
            this.topPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.AutoScroll = true;
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 32);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Padding = new System.Windows.Forms.Padding(2);
            this.mainPanel.Size = new System.Drawing.Size(622, 102);
            this.mainPanel.TabIndex = 0;
            // 
            // topPanel
            // 
            this.topPanel.Controls.Add(this.compareButton);
            this.topPanel.Controls.Add(this.currentSnapshots);
            this.topPanel.Controls.Add(this.clearButton);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(622, 32);
            this.topPanel.TabIndex = 1;
            // 
            // compareButton
            // 
            this.compareButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.compareButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.compareButton.Location = new System.Drawing.Point(379, 3);
            this.compareButton.Name = "compareButton";
            this.compareButton.Size = new System.Drawing.Size(117, 23);
            this.compareButton.TabIndex = 2;
            this.compareButton.Text = "&Compare...";
            this.compareButton.UseVisualStyleBackColor = true;
            this.compareButton.Click += new System.EventHandler(this.compareButton_Click);
            // 
            // currentSnapshots
            // 
            this.currentSnapshots.Location = new System.Drawing.Point(3, 8);
            this.currentSnapshots.Name = "currentSnapshots";
            this.currentSnapshots.Size = new System.Drawing.Size(296, 18);
            this.currentSnapshots.TabIndex = 1;
            this.currentSnapshots.Text = "Snapshots: ";
            // 
            // clearButton
            // 
            this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.clearButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.clearButton.Location = new System.Drawing.Point(502, 3);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(117, 23);
            this.clearButton.TabIndex = 0;
            this.clearButton.Text = "&Clear snapshots";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.undockPanel);
            this.panel1.Controls.Add(this.deletedLabel);
            this.panel1.Controls.Add(this.changedLabel);
            this.panel1.Controls.Add(this.addedLabel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 134);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(622, 23);
            this.panel1.TabIndex = 2;
            // 
            // undockPanel
            // 
            this.undockPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.undockPanel.AutoSize = true;
            this.undockPanel.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.undockPanel.Location = new System.Drawing.Point(530, 3);
            this.undockPanel.Name = "undockPanel";
            this.undockPanel.Size = new System.Drawing.Size(89, 13);
            this.undockPanel.TabIndex = 3;
            this.undockPanel.TabStop = true;
            this.undockPanel.Text = "Undock compare";
            this.undockPanel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.undockPanel_LinkClicked);
            // 
            // deletedLabel
            // 
            this.deletedLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.deletedLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.deletedLabel.ForeColor = System.Drawing.Color.White;
            this.deletedLabel.Location = new System.Drawing.Point(119, 3);
            this.deletedLabel.Name = "deletedLabel";
            this.deletedLabel.Size = new System.Drawing.Size(52, 16);
            this.deletedLabel.TabIndex = 2;
            this.deletedLabel.Text = "Deleted";
            this.deletedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // changedLabel
            // 
            this.changedLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.changedLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.changedLabel.ForeColor = System.Drawing.Color.Black;
            this.changedLabel.Location = new System.Drawing.Point(61, 3);
            this.changedLabel.Name = "changedLabel";
            this.changedLabel.Size = new System.Drawing.Size(52, 16);
            this.changedLabel.TabIndex = 1;
            this.changedLabel.Text = "Replaced";
            this.changedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // addedLabel
            // 
            this.addedLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.addedLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.addedLabel.ForeColor = System.Drawing.Color.White;
            this.addedLabel.Location = new System.Drawing.Point(3, 3);
            this.addedLabel.Name = "addedLabel";
            this.addedLabel.Size = new System.Drawing.Size(52, 16);
            this.addedLabel.TabIndex = 0;
            this.addedLabel.Text = "Added";
            this.addedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Snapshots
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.topPanel);
            this.Name = "Snapshots";
            this.Size = new System.Drawing.Size(622, 157);
            this.topPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Button clearButton;
        private System.Windows.Forms.Label currentSnapshots;
        private System.Windows.Forms.Button compareButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label addedLabel;
        private System.Windows.Forms.Label deletedLabel;
        private System.Windows.Forms.Label changedLabel;
        private System.Windows.Forms.LinkLabel undockPanel;
    }
}
