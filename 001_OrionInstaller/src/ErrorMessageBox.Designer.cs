using System.ComponentModel;
using System.Windows.Forms;

namespace OrionInstaller
{
    partial class ErrorMessageBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">Whether the resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
            this.messageTitleLabel = new System.Windows.Forms.Label();
            this.closeButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.knowledgeBaseLink = new System.Windows.Forms.LinkLabel();
            this.supportLink = new System.Windows.Forms.LinkLabel();
            this.horizontalLine1GroupBox = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.detailsButton = new System.Windows.Forms.Button();
            this.horizontalLine2GroupBox = new System.Windows.Forms.GroupBox();
            this.messageDetailsTextBox = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.linksFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.lblOr = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.linksFlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // messageTitleLabel
            // 
            this.messageTitleLabel.BackColor = System.Drawing.SystemColors.Window;
            this.messageTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.messageTitleLabel.Location = new System.Drawing.Point(3, 1);
            this.messageTitleLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.messageTitleLabel.Name = "messageTitleLabel";
            this.messageTitleLabel.Padding = new System.Windows.Forms.Padding(0, 5, 5, 5);
            this.messageTitleLabel.Size = new System.Drawing.Size(432, 27);
            this.messageTitleLabel.TabIndex = 2;
            this.messageTitleLabel.Text = "An unexpected exception occurred during installation ";
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Location = new System.Drawing.Point(425, 115);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 3;
            this.closeButton.Text = "&Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.linksFlowLayoutPanel);
            this.panel1.Controls.Add(this.messageTitleLabel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(48, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(461, 89);
            this.panel1.TabIndex = 5;
            // 
            // knowledgeBaseLink
            // 
            this.knowledgeBaseLink.AutoSize = true;
            this.knowledgeBaseLink.LinkArea = new System.Windows.Forms.LinkArea(36, 25);
            this.knowledgeBaseLink.Location = new System.Drawing.Point(3, 0);
            this.knowledgeBaseLink.Name = "knowledgeBaseLink";
            this.knowledgeBaseLink.Size = new System.Drawing.Size(320, 17);
            this.knowledgeBaseLink.TabIndex = 2;
            this.knowledgeBaseLink.TabStop = true;
            this.knowledgeBaseLink.Text = "For help troubleshooting, visit the ValteMex Knowledge Base";
            this.knowledgeBaseLink.UseCompatibleTextRendering = true;
            // 
            // supportLink
            // 
            this.supportLink.AutoSize = true;
            this.supportLink.LinkArea = new System.Windows.Forms.LinkArea(0, 15);
            this.supportLink.Location = new System.Drawing.Point(357, 0);
            this.supportLink.Name = "supportLink";
            this.supportLink.Size = new System.Drawing.Size(85, 17);
            this.supportLink.TabIndex = 2;
            this.supportLink.TabStop = true;
            this.supportLink.Text = "contact support.";
            this.supportLink.UseCompatibleTextRendering = true;
            // 
            // horizontalLine1GroupBox
            // 
            this.horizontalLine1GroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.horizontalLine1GroupBox.Location = new System.Drawing.Point(-4, 55);
            this.horizontalLine1GroupBox.Name = "horizontalLine1GroupBox";
            this.horizontalLine1GroupBox.Size = new System.Drawing.Size(527, 42);
            this.horizontalLine1GroupBox.TabIndex = 5;
            this.horizontalLine1GroupBox.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = System.Drawing.SystemColors.Window;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.pictureBox, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(512, 95);
            this.tableLayoutPanel1.TabIndex = 6;
            // 
            // pictureBox
            // 
            this.pictureBox.Location = new System.Drawing.Point(10, 10);
            this.pictureBox.Margin = new System.Windows.Forms.Padding(10, 10, 3, 3);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(32, 32);
            this.pictureBox.TabIndex = 6;
            this.pictureBox.TabStop = false;
            // 
            // detailsButton
            // 
            this.detailsButton.Location = new System.Drawing.Point(10, 115);
            this.detailsButton.Name = "detailsButton";
            this.detailsButton.Size = new System.Drawing.Size(96, 23);
            this.detailsButton.TabIndex = 7;
            this.detailsButton.Text = "Show details >>";
            this.detailsButton.UseVisualStyleBackColor = true;
            this.detailsButton.Click += new System.EventHandler(this.detailsButton_Click);
            // 
            // horizontalLine2GroupBox
            // 
            this.horizontalLine2GroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.horizontalLine2GroupBox.Location = new System.Drawing.Point(-4, 144);
            this.horizontalLine2GroupBox.Name = "horizontalLine2GroupBox";
            this.horizontalLine2GroupBox.Size = new System.Drawing.Size(539, 51);
            this.horizontalLine2GroupBox.TabIndex = 9;
            this.horizontalLine2GroupBox.TabStop = false;
            // 
            // messageDetailsTextBox
            // 
            this.messageDetailsTextBox.Location = new System.Drawing.Point(10, 163);
            this.messageDetailsTextBox.MinimumSize = new System.Drawing.Size(4, 108);
            this.messageDetailsTextBox.Multiline = true;
            this.messageDetailsTextBox.Name = "messageDetailsTextBox";
            this.messageDetailsTextBox.ReadOnly = true;
            this.messageDetailsTextBox.Size = new System.Drawing.Size(490, 108);
            this.messageDetailsTextBox.TabIndex = 4;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.Location = new System.Drawing.Point(0, 172);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(512, 43);
            this.panel2.TabIndex = 10;
            // 
            // linksFlowLayoutPanel
            // 
            this.linksFlowLayoutPanel.Controls.Add(this.knowledgeBaseLink);
            this.linksFlowLayoutPanel.Controls.Add(this.lblOr);
            this.linksFlowLayoutPanel.Controls.Add(this.supportLink);
            this.linksFlowLayoutPanel.Location = new System.Drawing.Point(3, 34);
            this.linksFlowLayoutPanel.Name = "linksFlowLayoutPanel";
            this.linksFlowLayoutPanel.Size = new System.Drawing.Size(455, 52);
            this.linksFlowLayoutPanel.TabIndex = 3;
            // 
            // lblOr
            // 
            this.lblOr.AutoSize = true;
            this.lblOr.Location = new System.Drawing.Point(329, 0);
            this.lblOr.Name = "lblOr";
            this.lblOr.Size = new System.Drawing.Size(22, 13);
            this.lblOr.TabIndex = 3;
            this.lblOr.Text = " or ";
            // 
            // ErrorMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(512, 282);
            this.Controls.Add(this.messageDetailsTextBox);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.horizontalLine2GroupBox);
            this.Controls.Add(this.detailsButton);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.horizontalLine1GroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(518, 310);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(518, 178);
            this.Name = "ErrorMessageBox";
            this.Text = "ValteMex installation failed";
            this.panel1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.linksFlowLayoutPanel.ResumeLayout(false);
            this.linksFlowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label messageTitleLabel;
        private Button closeButton;
        private Panel panel1;
        private LinkLabel supportLink;
        private GroupBox horizontalLine1GroupBox;
        private TableLayoutPanel tableLayoutPanel1;
        private LinkLabel knowledgeBaseLink;
        private PictureBox pictureBox;
        private Button detailsButton;
        private GroupBox horizontalLine2GroupBox;
        private TextBox messageDetailsTextBox;
        private Panel panel2;
        private FlowLayoutPanel linksFlowLayoutPanel;
        private Label lblOr;

    }
}
