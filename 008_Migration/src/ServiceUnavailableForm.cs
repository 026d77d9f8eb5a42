/*
 * Shows a single notice whose title, message and button text come from a dialog model in the
 * current culture. Pressing OK ends the whole application rather than just closing this window.
 */
namespace Migration
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class ServiceUnavailableForm : Form
    {
        // Fields
        private MergeDialogModel<Runbook, ServiceNotice> model;
        private IContainer components;
        private Button okButton;
        private Label messageText;

        // Methods
        public ServiceUnavailableForm()
        {
            this.InitializeComponent();
            base.TopLevel = true;
        }

        /// <summary>
        /// Chaining to the parameterless constructor builds the controls first, so LocalizeTexts
        /// can overwrite the designer's default texts.
        /// </summary>
        public ServiceUnavailableForm(MergeDialogModel<Runbook, ServiceNotice> model) : this()
        {
            this.model = model;
            this.LocalizeTexts();
        }

        private void LocalizeTexts()
        {
            this.Text = this.model.Dialog.WindowTitle.Get(CultureHolder.Culture);
            this.messageText.Text = this.model.Dialog.MainMessage.Get(CultureHolder.Culture);
            this.okButton.Text = this.model.Dialog.OKButton.Get(CultureHolder.Culture);
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void ServiceUnavailableForm_Shown(object sender, EventArgs e)
        {
            // Runs on Shown, when the window handle already exists, so both calls act on a created
            // window.
            base.Activate();
            PrivilegeHelper.ApplyHandleAccess(base.Handle);
        }

    }
}
