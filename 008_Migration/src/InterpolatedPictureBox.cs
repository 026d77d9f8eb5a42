using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Migration
{
    public class InterpolatedPictureBox : PictureBox
    {
        public InterpolatedPictureBox() : base()
        {

        }

        // Declared the InterpolationMode property
        private InterpolationMode m_InterpolationMode;
        public InterpolationMode InterpolationMode
        {
            get
            {
                return m_InterpolationMode;
            }
            set
            {
                m_InterpolationMode = value;
            }
        }

        // Overrides the PictureBox's OnPaint event
        // to set the interpolation mode with the setting
        // in the property.
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs paintEventArgs)
        {
            paintEventArgs.Graphics.InterpolationMode = this.InterpolationMode;
            paintEventArgs.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

            // Call the OnPaint event of the base class.
            base.OnPaint(paintEventArgs);
        }
    }
}
