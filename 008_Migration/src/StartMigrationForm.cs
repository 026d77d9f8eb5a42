/*
 * Prompts the user to start a migration and shows itself again on a countdown of reminders taken
 * from a fixed list of minute marks. Load starts the countdown. Each reminder puts the minutes
 * left into the message, shows and activates the form, then arms a one-shot timer that calls the
 * scheduler again. Yes exits the application. No sends an Idle state request over a named pipe and
 * only hides the form, so the next reminder brings it back. When the list runs out, the
 * application exits.
 */
namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Timers;
    using System.Windows.Forms;
    using WelbeRia.PowerSyncPro.MigrationAgent;
    using GrpcDotNetNamedPipes;
    using WelbeRia.PowerSyncPro.MigrationAgent.AgentService;

    public partial class StartMigrationForm : BaseForm
    {
        // Fields
        private MergeDialogModel<Runbook, MigrationPlan> model;
        private IContainer components;
        private Button noButton;
        private Button yesButton;
        private Label startMigrationLabel;
        private QrCodeControl qrCode;
        private Panel buttonPanel;
        private Panel infoPanel;
        private PictureBox pictureBox1;
        /// <summary>
        /// This list is static and ScheduleNextReminder removes from it, so countdown progress is
        /// shared by every instance in the process and is never refilled.
        /// </summary>
        private static readonly List<int> intervals = new List<int>() { 60, 45, 30, 15, 5, 1 };
        private System.Timers.Timer timer;

        // Methods
        public StartMigrationForm()
        {
            this.InitializeComponent();
            base.TopLevel = true;
        }

        public StartMigrationForm(MergeDialogModel<Runbook, MigrationPlan> model) : this()
        {
            this.model = model;
            this.LocalizeTexts();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // Disable the window's close button.
                createParams.ClassStyle |= 0x200;
                return createParams;
            }
        }

        private void NoButton_Click(object sender, EventArgs e)
        {
            NamedPipeChannel channel = new NamedPipeChannel(".", "PSP_MA_TRAY_PIPE");
            MigrationAgentPipesService.MigrationAgentPipesServiceClient client = new MigrationAgentPipesService.MigrationAgentPipesServiceClient(channel);
            StateMessage request = new StateMessage();
            request.State = AgentService.State.Idle;
            DateTime? deadline = null;
            // This is a blocking call with no deadline, so the form hides only after it returns.
            client.RequestStatusChange(request, null, deadline, default);
            base.Hide();
        }

        private void YesButton_Click(object sender, EventArgs e)
        {
            // Closes the pending timer so no reminder fires while the application shuts down.
            this.timer?.Close();
            Application.Exit();
        }

        private void StartMigrationForm_Load(object sender, EventArgs e)
        {
            this.ScheduleNextReminder();
            this.AbsorbControlWidth(this.qrCode, this.infoPanel);
            this.GrowHeightToFit(this.startMigrationLabel, this.qrCode);
        }

        private void StartMigrationForm_Shown(object sender, EventArgs e)
        {
            PrivilegeHelper.ApplyHandleAccess(base.Handle);
        }

        private void LocalizeTexts()
        {
            this.Text = this.model.Dialog.WindowTitle.Get(CultureHolder.Culture);
            this.yesButton.Text = this.model.Dialog.YesButton.Get(CultureHolder.Culture);
            this.noButton.Text = this.model.Dialog.NoButton.Get(CultureHolder.Culture);
            this.qrCode.Url = AccountNameExtensions.ResolveAccountName(this.model.QrCodeUrl, this.model.Dialog);
        }

        private void ScheduleNextReminder()
        {
            this.timer?.Close();

            // Reached when the timer after the final mark fires: the list is already empty, so the
            // application exits instead of reminding again.
            if (intervals.Count == 0)
            {
                Application.Exit();
                return;
            }

            int num = intervals.FirstOrDefault();
            intervals.RemoveAt(0);

            // Elapsed is raised on a thread-pool thread, so the label update and Show go through
            // Invoke. On the first call, from Load, this already runs on the UI thread.
            this.startMigrationLabel.Invoke((Action)(() =>
            {
                this.startMigrationLabel.Text = string.Format(this.model.Dialog.MainMessage.Get(CultureHolder.Culture), (object)num);
                this.Show();
                this.Activate();
            }));

            int nextInterval = intervals.FirstOrDefault();
            // This is the gap to the next mark: 60 then 45 gives a 15-minute wait. After the last
            // mark, 1, the list is empty, FirstOrDefault yields 0 and the wait is one minute.
            int minutes = num - nextInterval;
            this.timer = new System.Timers.Timer(TimeSpan.FromMinutes(minutes).TotalMilliseconds)
            {
                AutoReset = false,
                Enabled = true
            };
            this.timer.Elapsed += delegate (object sender, ElapsedEventArgs e)
            {
                this.ScheduleNextReminder();
            };
            this.timer.Start();
        }

    }
}
