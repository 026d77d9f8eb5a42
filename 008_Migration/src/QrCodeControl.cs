/*
 * Hosts one docked picture box that, when the control loads at run time, shows a QR code built
 * from Url at the lowest error-correction level, scaled with nearest-neighbour interpolation so
 * modules stay sharp.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Migration
{
    public class QrCodeControl : UserControl
    {
        public QrCodeControl()
        {
            InitializeComponent();
        }

        public string Url { get; set; }

        private void QrCodeControl_Load(object sender, EventArgs e)
        {
            // Url must be set before Load fires; a blank Url leaves the box empty, and design mode
            // never generates a code.
            if (!DesignMode)
            {
                if (!string.IsNullOrWhiteSpace(Url))
                {
                    var qrCodeGenerator = new QRCoder.QRCodeGenerator();
                    var qrCodeData = qrCodeGenerator.CreateQrCode(Url, QRCoder.QRCodeGenerator.ECCLevel.L);
                    var qrCode = new QRCoder.QRCode(qrCodeData);
                    qrPictureBox.Image = qrCode.GetGraphic(5);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        private IContainer components;

        private void InitializeComponent()
        {
            qrPictureBox = new InterpolatedPictureBox();
            ((ISupportInitialize)qrPictureBox).BeginInit();
            SuspendLayout();
            // 
            // qrPictureBox
            // 
            qrPictureBox.Dock = DockStyle.Fill;
            qrPictureBox.InterpolationMode = InterpolationMode.NearestNeighbor;
            qrPictureBox.Location = new Point(0, 0);
            qrPictureBox.Name = "qrPictureBox";
            qrPictureBox.Size = new Size(206, 183);
            qrPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            qrPictureBox.TabIndex = 0;
            qrPictureBox.TabStop = false;
            // 
            // QrCodeControl
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(qrPictureBox);
            Name = "QrCodeControl";
            Size = new Size(206, 183);
            Load += QrCodeControl_Load;
            ((ISupportInitialize)qrPictureBox).EndInit();
            ResumeLayout(false);
        }

        private InterpolatedPictureBox qrPictureBox;
    }
}
