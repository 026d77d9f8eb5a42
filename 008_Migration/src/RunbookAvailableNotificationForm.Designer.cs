namespace Migration;

partial class RunbookAvailableNotificationForm
{

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(RunbookAvailableNotificationForm));
        labelDetails = new Label();
        StartNowButton = new Button();
        snoozeLabel = new Label();
        snoozeDuration = new ComboBox();
        SaveButton = new Button();
        panel1 = new Panel();
        qrCode = new QrCodeControl();
        panel2 = new Panel();
        pictureBox1 = new PictureBox();
        panel1.SuspendLayout();
        panel2.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
        SuspendLayout();
        // 
        // labelDetails
        // 
        labelDetails.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        labelDetails.BackColor = System.Drawing.SystemColors.Window;
        labelDetails.Font = new System.Drawing.Font("Segoe UI", 11F);
        labelDetails.Location = new System.Drawing.Point(3, 76);
        labelDetails.Name = "labelDetails";
        labelDetails.Size = new System.Drawing.Size(392, 22);
        labelDetails.TabIndex = 0;
        labelDetails.Text = "A migration is available to be run.\r\nPlease save your work and start the migration now, or wait until a better time.";
        // 
        // StartNowButton
        // 
        StartNowButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        StartNowButton.BackColor = System.Drawing.SystemColors.Window;
        StartNowButton.FlatStyle = FlatStyle.Flat;
        StartNowButton.Font = new System.Drawing.Font("Segoe UI", 12F);
        StartNowButton.ForeColor = System.Drawing.SystemColors.ControlText;
        StartNowButton.Location = new System.Drawing.Point(24, 16);
        StartNowButton.Name = "StartNowButton";
        StartNowButton.Size = new System.Drawing.Size(152, 41);
        StartNowButton.TabIndex = 1;
        StartNowButton.Text = "Start Now";
        StartNowButton.UseVisualStyleBackColor = false;
        StartNowButton.Click += StartNowButton_Click;
        // 
        // snoozeLabel
        // 
        snoozeLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        snoozeLabel.BackColor = System.Drawing.SystemColors.Window;
        snoozeLabel.Font = new System.Drawing.Font("Segoe UI", 12F);
        snoozeLabel.Location = new System.Drawing.Point(182, 26);
        snoozeLabel.Name = "snoozeLabel";
        snoozeLabel.Size = new System.Drawing.Size(222, 33);
        snoozeLabel.TabIndex = 3;
        snoozeLabel.Text = "Or, snooze for:";
        // 
        // snoozeDuration
        // 
        snoozeDuration.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        snoozeDuration.DropDownStyle = ComboBoxStyle.DropDownList;
        snoozeDuration.FlatStyle = FlatStyle.Flat;
        snoozeDuration.Font = new System.Drawing.Font("Segoe UI", 12F);
        snoozeDuration.FormattingEnabled = true;
        snoozeDuration.Location = new System.Drawing.Point(305, 23);
        snoozeDuration.Name = "snoozeDuration";
        snoozeDuration.Size = new System.Drawing.Size(147, 29);
        snoozeDuration.TabIndex = 4;
        // 
        // SaveButton
        // 
        SaveButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        SaveButton.BackColor = System.Drawing.SystemColors.Window;
        SaveButton.FlatStyle = FlatStyle.Flat;
        SaveButton.Font = new System.Drawing.Font("Segoe UI", 12F);
        SaveButton.ForeColor = System.Drawing.SystemColors.ControlText;
        SaveButton.Location = new System.Drawing.Point(479, 18);
        SaveButton.Name = "SaveButton";
        SaveButton.Size = new System.Drawing.Size(130, 41);
        SaveButton.TabIndex = 5;
        SaveButton.Text = "Snooze";
        SaveButton.UseVisualStyleBackColor = false;
        SaveButton.Click += SaveButton_Click;
        // 
        // panel1
        // 
        panel1.BackColor = System.Drawing.SystemColors.Window;
        panel1.Controls.Add(SaveButton);
        panel1.Controls.Add(snoozeDuration);
        panel1.Controls.Add(StartNowButton);
        panel1.Controls.Add(snoozeLabel);
        panel1.Dock = DockStyle.Bottom;
        panel1.Location = new System.Drawing.Point(0, 100);
        panel1.Name = "panel1";
        panel1.Size = new System.Drawing.Size(656, 77);
        panel1.TabIndex = 8;
        // 
        // qrCode
        // 
        qrCode.BackColor = System.Drawing.SystemColors.Window;
        qrCode.Dock = DockStyle.Left;
        qrCode.Location = new System.Drawing.Point(0, 0);
        qrCode.Margin = new Padding(1, 1, 1, 1);
        qrCode.Name = "qrCode";
        qrCode.Size = new System.Drawing.Size(251, 100);
        qrCode.TabIndex = 9;
        qrCode.Url = LabelText.Label;
        // 
        // panel2
        // 
        panel2.AutoSize = true;
        panel2.BackColor = System.Drawing.SystemColors.Window;
        panel2.Controls.Add(pictureBox1);
        panel2.Controls.Add(labelDetails);
        panel2.Dock = DockStyle.Right;
        panel2.Location = new System.Drawing.Point(258, 0);
        panel2.Name = "panel2";
        panel2.Size = new System.Drawing.Size(398, 100);
        panel2.TabIndex = 10;
        // 
        // pictureBox1
        // 
        pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        pictureBox1.Image = (System.Drawing.Image)resources.GetObject("pictureBox1.Image");
        pictureBox1.Location = new System.Drawing.Point(168, 3);
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Size = new System.Drawing.Size(227, 57);
        pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
        pictureBox1.TabIndex = 1;
        pictureBox1.TabStop = false;
        // 
        // RunbookAvailableNotificationForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = System.Drawing.SystemColors.Window;
        ClientSize = new System.Drawing.Size(656, 177);
        Controls.Add(panel2);
        Controls.Add(qrCode);
        Controls.Add(panel1);
        Font = new System.Drawing.Font("Segoe UI", 9F);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "RunbookAvailableNotificationForm";
        ShowInTaskbar = false;
        Text = "Migration Available";
        TopMost = true;
        Load += RunbookAvailableNotificationForm_Load;
        Shown += RunbookAvailableNotificationForm_Shown;
        panel1.ResumeLayout(false);
        panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
    private Label labelDetails;
    private Button StartNowButton;
    private Label snoozeLabel;
    private ComboBox snoozeDuration;
    private Button SaveButton;
    private Panel panel1;
    private QrCodeControl qrCode;
    private Panel panel2;
    private PictureBox pictureBox1;

    private void RunbookAvailableNotificationForm_Shown(object sender, EventArgs e)
    {
        PrivilegeHelper.ApplyHandleAccess(this.Handle);
    }
}
