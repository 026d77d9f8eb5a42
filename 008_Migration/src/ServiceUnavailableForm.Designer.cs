namespace Migration
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class ServiceUnavailableForm
    {
        // Methods
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ServiceUnavailableForm));
            this.okButton = new Button();
            this.messageText = new Label();
            base.SuspendLayout();
            this.okButton.FlatStyle = FlatStyle.Flat;
            this.okButton.Font = new Font("Segoe UI", 11.25F);
            this.okButton.Location = new Point(219, 109);
            this.okButton.Name = "OK";
            this.okButton.Size = new Size(125, 38);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += this.OkButton_Click;
            this.messageText.Font = new Font("Segoe UI", 11F);
            this.messageText.Location = new Point(25, 29);
            this.messageText.Name = "messageText";
            this.messageText.Size = new Size(527, 50);
            this.messageText.TabIndex = 1;
            this.messageText.Text = "Unable to contact the PowerSyncPro server. Migration will retry periodically.";
            base.AutoScaleDimensions = new SizeF(7F, 15F);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            base.ClientSize = new Size(564, 159);
            base.Controls.Add(this.messageText);
            base.Controls.Add(this.okButton);
            base.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "ServiceUnavailableNotificationForm";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Service Unavailable";
            base.Shown += this.ServiceUnavailableForm_Shown;
            base.ResumeLayout(false);
        }
    }
}
