using System;
using System.Drawing;
using System.Windows.Forms;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;

namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool;

/// <summary>
/// Modal box shown while the channel connects; it closes with OK once Connect completes, or with
/// Abort when Connect throws.
/// </summary>
public class ConnectingDialog : Form
{
    private readonly IDomainStateChannel _domainStateChannel;

    public ConnectingDialog(IDomainStateChannel domainStateChannel)
    {
        _domainStateChannel = domainStateChannel;

        Controls.Add(new Label
        {
            Dock = DockStyle.Fill,
            Text = "Connecting to the Sync Agent...",
            TextAlign = ContentAlignment.MiddleCenter
        });
        ClientSize = new Size(300, 80);
        ControlBox = false;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Connecting";
        Shown += ConnectingDialog_Shown;
    }

    private async void ConnectingDialog_Shown(object sender, EventArgs e)
    {
        try
        {
            await _domainStateChannel.Connect(false);
            DialogResult = DialogResult.OK;
        }
        catch (Exception)
        {
            DialogResult = DialogResult.Abort;
        }
    }
}
