/*
 * Layout helpers for derived forms: one gives a QR code's width to a neighbouring control when
 * there is no URL, the other enlarges the form when a control needs more height.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Migration
{
    public class BaseForm : Form
    {
        public BaseForm()
        {
        }

        protected void AbsorbControlWidth(QrCodeControl qrCode, Control target)
        {
            if (string.IsNullOrWhiteSpace(qrCode.Url))
            {
                // E.g. target 300 and QR code 100 wide: target becomes 400 at left 0.
                target.Width += ((Control)qrCode).Width;
                target.Left = 0;
                ((Control)qrCode).Width = 0;
            }
        }

        protected void GrowHeightToFit(Control control, Control container)
        {
            Size preferred = control.GetPreferredSize(new Size(control.Width, 0));
            if (preferred.Height > control.Height)
            {
                // E.g. height 40, preferred 60: growth 20; if the control's bottom then passes the
                // container's by 5, the form grows by 25, otherwise by 20.
                int growth = preferred.Height - control.Height;
                int newHeight = control.Height + growth;
                control.Height = newHeight;
                if (control.Bottom > container.Bottom)
                {
                    Height += growth + (control.Bottom - container.Bottom);
                    return;
                }
                Height += growth;
            }
            else if (container.Width > 0)
            {
                Height += container.Height;
            }
        }
    }
}
