using System.Globalization;
using GrpcDotNetNamedPipes;
using Microsoft.Win32;
using WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.StringDtos;
using WelbeRia.PowerSyncPro.MigrationAgent.AgentService;

namespace Migration;

public partial class RunbookAvailableNotificationForm : BaseForm
{
    private const int CS_NOCLOSE = 0x200;

    internal static string? CachedStatusText;
    internal static string? CachedTitleText;

    private MergeDialogModel<Runbook, MigrationValue> _dialogModel;
    private SharedFileSource _source;

    public RunbookAvailableNotificationForm(SharedFileSource source)
    {
        InitializeComponent();
        TopLevel = true; // Show as a top-level window
        Environment.ExitCode = 1;

        if (source?.NotificationText != null)
        {
            labelDetails.Text = source != null ? source.NotificationText : LabelText.Label;
        }
    }

    public RunbookAvailableNotificationForm(MergeDialogModel<Runbook, MigrationValue> dialogModel, SharedFileSource source)
    {
        InitializeComponent();
        TopLevel = true; // Show as a top-level window
        Environment.ExitCode = 1;

        _dialogModel = dialogModel;
        _source = source;

        ApplyLocalizedText();
    }

    /// <summary>
    /// Generate allowed values for the snooze durations picklist on the window
    /// </summary>
    private List<TimeSpanOption> snoozeDurationOptions
    {
        get
        {
            return
            [
                TimeUnitExtensions.ToTimedEntry(_dialogModel.Dialog.Snooze5Minutes, 5, TimeSpan.FromMinutes),
                TimeUnitExtensions.ToTimedEntry(_dialogModel.Dialog.Snooze15Minutes, 15, TimeSpan.FromMinutes),
                TimeUnitExtensions.ToTimedEntry(_dialogModel.Dialog.Snooze30Minutes, 30, TimeSpan.FromMinutes),
                TimeUnitExtensions.ToTimedEntry(_dialogModel.Dialog.Snooze1Hour, 1, TimeSpan.FromHours),
                TimeUnitExtensions.ToTimedEntry(_dialogModel.Dialog.Snooze4Hours, 4, TimeSpan.FromHours),
                TimeUnitExtensions.ToTimedEntry(_dialogModel.Dialog.Snooze1Day, 1, TimeSpan.FromDays),
                TimeUnitExtensions.ToTimedEntry(_dialogModel.Dialog.Snooze1Week, 1, weeks => TimeSpan.FromDays(weeks * 7)),
            ];
        }
    }

    protected override CreateParams CreateParams
    {
        get
        {
            var cp = base.CreateParams;
            cp.ClassStyle |= CS_NOCLOSE; // Disables the close button.
            return cp;
        }
    }

    /// <summary>
    /// Logic to run when the window is displayed
    /// </summary>
    private void RunbookAvailableNotificationForm_Load(object? sender, EventArgs e)
    {
        // populate the snooze entries on the response dialog
        snoozeDuration.DataSource = this.snoozeDurationOptions;
        snoozeDuration.ValueMember = "Value";
        snoozeDuration.DisplayMember = "DisplayName";

        // preselect the one hour entry
        snoozeDuration.SelectedIndex = snoozeDuration.FindStringExact("1 " + _dialogModel.Dialog.Snooze1Hour.Get(CultureHolder.Culture));

        AbsorbControlWidth(qrCode, panel2);
        GrowHeightToFit(labelDetails, qrCode);

        this.PositionWindow();

        PrivilegeHelper.ApplyHandleAccess(this.Handle);
    }

    /// <summary>
    /// Sets the window texts and the QR code content from the dialog model.
    /// </summary>
    private void ApplyLocalizedText()
    {
        this.Text = _dialogModel.Dialog.WindowTitle.Get(CultureHolder.Culture);
        labelDetails.Text = _dialogModel.Dialog.MainMessage.ToReplacedString(_dialogModel.MergeObject, CultureHolder.Culture);
        StartNowButton.Text = _dialogModel.Dialog.StartButton.Get(CultureHolder.Culture);
        snoozeLabel.Text = _dialogModel.Dialog.SnoozeLabel.Get(CultureHolder.Culture);
        SaveButton.Text = _dialogModel.Dialog.SnoozeButton.Get(CultureHolder.Culture);
        qrCode.Url = AccountNameExtensions.ResolveAccountName(_dialogModel.QrCodeUrl, _dialogModel.Dialog);
    }

    /// <summary>
    /// Places the window in the bottom right
    /// </summary>
    private void PositionWindow()
    {
        // find the primary screen (and fall back to the first one, just in case there is no primary)
        Screen primaryScreen = Screen.AllScreens[0];
        foreach (Screen screen in Screen.AllScreens)
        {
            if (screen.Primary)
                primaryScreen = screen;
        }

        this.Left = primaryScreen.WorkingArea.Right - this.Width;
        this.Top = primaryScreen.WorkingArea.Bottom - this.Height;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Logic for user clicks "Start Now"
    /// </summary>
    private void StartNowButton_Click(object? sender, EventArgs e)
    {
        Environment.ExitCode = 0;

        Application.Exit();
    }


    /// <summary>
    /// Implements the form snooze logic
    /// </summary>
    private void SaveButton_Click(object? sender, EventArgs e)
    {
        // work out the snooze time by adding the selected delta time to the present time
        var selectedSnoozeOption = (TimeSpan) snoozeDuration.SelectedValue;
        var snoozeUntilTime = DateTimeOffset.Now.AddTicks(selectedSnoozeOption.Ticks);

        // open a read-write handle to the registry to our hive
        using var runKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelbeRia\\Migration Agent", writable: true);
        
        if (runKey != null)
        {
            // write the snooze time as the snooze time in local time
            runKey.SetValue("RunbookAvailableNotificationSnoozeTime",
                    snoozeUntilTime.ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
        }

        var channel = new NamedPipeChannel(".", "PSP_MA_TRAY_PIPE");
        var trayclient = new MigrationAgentPipesService.MigrationAgentPipesServiceClient(channel);
        trayclient.RequestStatusChange(new StateMessage { State = WelbeRia.PowerSyncPro.MigrationAgent.AgentService.State.Idle });
        Environment.ExitCode = 1;

        Application.Exit();
    }
}
