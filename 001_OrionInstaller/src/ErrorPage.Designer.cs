using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows.Forms;

namespace OrionInstaller
{
    [GeneratedCode("System.Windows.Forms", "4.0.30319.34209")]
    public partial class ErrorPage
    {
        #region Component Designer generated code

        private global::System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            this.errorIcon = new global::System.Windows.Forms.PictureBox();
            this.notifyIcon1 = new global::System.Windows.Forms.NotifyIcon(this.components);
            this.errorMessage = new global::System.Windows.Forms.RichTextBox();
            ((global::System.ComponentModel.ISupportInitialize)(this.errorIcon)).BeginInit();
            base.SuspendLayout();
            this.errorIcon.Location = new global::System.Drawing.Point(20, 70);
            this.errorIcon.Margin = new global::System.Windows.Forms.Padding(20, 10, 10, 10);
            this.errorIcon.Name = "errorIcon";
            this.errorIcon.Size = new global::System.Drawing.Size(32, 32);
            this.errorIcon.TabIndex = 1;
            this.errorIcon.TabStop = false;
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            this.errorMessage.BackColor = global::System.Drawing.SystemColors.Control;
            this.errorMessage.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.errorMessage.Location = new global::System.Drawing.Point(65, 72);
            this.errorMessage.Margin = new global::System.Windows.Forms.Padding(3, 3, 30, 3);
            this.errorMessage.Multiline = true;
            this.errorMessage.Name = "errorMessage";
            this.errorMessage.ReadOnly = true;
            this.errorMessage.Size = new global::System.Drawing.Size(410, 212);
            this.errorMessage.TabIndex = 2;
            this.errorMessage.Text = "";
            this.errorMessage.LinkClicked += new global::System.Windows.Forms.LinkClickedEventHandler(this.errorMessage_LinkClicked);
            base.Controls.Add(this.errorMessage);
            base.Controls.Add(this.errorIcon);
            base.Name = "ErrorPage";
            base.SetActive += new global::System.ComponentModel.CancelEventHandler(this.ErrorPage_SetActive);
            base.Controls.SetChildIndex(this.errorIcon, 0);
            base.Controls.SetChildIndex(this.errorMessage, 0);
            base.Controls.SetChildIndex(this.Banner, 0);
            ((global::System.ComponentModel.ISupportInitialize)(this.errorIcon)).EndInit();
            base.ResumeLayout(false);
        }

        private PictureBox errorIcon;
        private NotifyIcon notifyIcon1;
        private RichTextBox errorMessage;

        #endregion
    }
}
