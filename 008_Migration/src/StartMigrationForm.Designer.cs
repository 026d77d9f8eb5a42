namespace Migration
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class StartMigrationForm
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StartMigrationForm));
            this.noButton = new Button();
            this.yesButton = new Button();
            this.startMigrationLabel = new Label();
            this.qrCode = new QrCodeControl();
            this.buttonPanel = new Panel();
            this.pictureBox1 = new PictureBox();
            this.infoPanel = new Panel();
            this.buttonPanel.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.infoPanel.SuspendLayout();
            base.SuspendLayout();
            this.noButton.FlatStyle = FlatStyle.Flat;
            this.noButton.Font = new Font("Segoe UI", 9F);
            this.noButton.Location = new Point(374, 19);
            this.noButton.Name = "NoButton";
            this.noButton.Size = new Size(125, 38);
            this.noButton.TabIndex = 0;
            this.noButton.Text = "No";
            this.noButton.UseVisualStyleBackColor = true;
            this.noButton.Click += this.NoButton_Click;
            this.yesButton.FlatStyle = FlatStyle.Flat;
            this.yesButton.Font = new Font("Segoe UI", 9F);
            this.yesButton.Location = new Point(144, 19);
            this.yesButton.Name = "YesButton";
            this.yesButton.Size = new Size(125, 38);
            this.yesButton.TabIndex = 1;
            this.yesButton.Text = "Yes";
            this.yesButton.UseVisualStyleBackColor = true;
            this.yesButton.Click += this.YesButton_Click;
            this.startMigrationLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.startMigrationLabel.Font = new Font("Segoe UI", 11F);
            this.startMigrationLabel.Location = new Point(7, 73);
            this.startMigrationLabel.Name = "StartMigrationLabel";
            this.startMigrationLabel.Size = new Size(398, 43);
            this.startMigrationLabel.TabIndex = 1;
            this.startMigrationLabel.Text = "Your migration will start in xx minutes.  Please save your work.  \r\n\r\nDo you want to start your migration now?  If so click Yes, otherwise click No";
            this.qrCode.BackColor = SystemColors.Window;
            this.qrCode.Dock = DockStyle.Left;
            this.qrCode.Location = new Point(0, 0);
            this.qrCode.Margin = new Padding(0);
            this.qrCode.Name = "qrCode";
            this.qrCode.Size = new Size(247, 130);
            this.qrCode.TabIndex = 2;
            this.qrCode.Url = LabelText.Label;
            this.buttonPanel.BackColor = SystemColors.Window;
            this.buttonPanel.Controls.Add(this.yesButton);
            this.buttonPanel.Controls.Add(this.noButton);
            this.buttonPanel.Dock = DockStyle.Bottom;
            this.buttonPanel.Location = new Point(0, 130);
            this.buttonPanel.Name = "panel1";
            this.buttonPanel.Size = new Size(667, 78);
            this.buttonPanel.TabIndex = 3;
            this.pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(184, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(227, 57);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.infoPanel.BackColor = SystemColors.Window;
            this.infoPanel.Controls.Add(this.pictureBox1);
            this.infoPanel.Controls.Add(this.startMigrationLabel);
            this.infoPanel.Dock = DockStyle.Right;
            this.infoPanel.Location = new Point(250, 0);
            this.infoPanel.Name = "panel3";
            this.infoPanel.Size = new Size(417, 130);
            this.infoPanel.TabIndex = 5;
            base.AutoScaleDimensions = new SizeF(7F, 15F);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            base.CancelButton = this.noButton;
            base.ClientSize = new Size(667, 208);
            base.Controls.Add(this.infoPanel);
            base.Controls.Add(this.qrCode);
            base.Controls.Add(this.buttonPanel);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "StartMigrationForm";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Start Device Migration";
            base.TopMost = true;
            base.Load += this.StartMigrationForm_Load;
            base.Shown += this.StartMigrationForm_Shown;
            this.buttonPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.infoPanel.ResumeLayout(false);
            base.ResumeLayout(false);
        }
    }
}
