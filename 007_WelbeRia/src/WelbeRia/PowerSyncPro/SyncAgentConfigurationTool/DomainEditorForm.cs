/*
 * Edits the list of LDAP domain entries held by an IDataProvider inside a Windows Forms dialog.
 * When the form is shown, it waits on a connecting dialog for the domain state channel. It then
 * loads the entries into a DomainDetails collection bound to the list box and keeps one current
 * entry in _domainDetail. Switching entries, cancelling or saving first copies the controls back
 * into the current entry, which can also ask the directory's RootDSE for its domain name; the list
 * box is then rebound so its text refreshes. Save writes the whole collection back through the
 * provider, reconnecting first if needed.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Model;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;

namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool;

public class DomainEditorForm : Form
{
    /// <summary>
    /// Entry whose values the edit controls show and change; null when the collection is empty,
    /// which keeps the edit panel disabled.
    /// </summary>
    private DomainDetail _domainDetail;
    private DomainDetails _domainDetails = new DomainDetails();
    private readonly IDomainStateChannel _domainStateChannel;
    /// <summary>
    /// When true, committing the controls skips the directory lookup; the Discover button still
    /// performs one.
    /// </summary>
    private readonly bool _mockExternalSystems;
    private readonly IDataProvider _dataProvider;
    private bool _updatingDomainListBox;

    private IContainer components;
    private GroupBox groupBox1;
    private Panel listPanel;
    private ListBox domainListBox;
    private Panel panel2;
    private Button newButton;
    private Panel panel1;
    private Button removeButton;
    private TextBox passwordTextBox;
    private TextBox usernameTextBox;
    private Label usernameLabel;
    private Label passwordLabel;
    private TextBox serverNameTextBox;
    private Label serverNameLabel;
    private Button discoverButton;
    private Label portLabel;
    private NumericUpDown ldapPortNumericUpDown;
    private CheckBox useSslCheckBox;
    private Button cancelButton;
    private Button saveButton;

    /// <summary>
    /// Chains to the parameterless constructor so the controls exist before the dependencies are
    /// stored.
    /// </summary>
    public DomainEditorForm(IDataProvider dataProvider, IDomainStateChannel domainStateChannel, bool mockExternalSystems = false) : this()
    {
        _dataProvider = dataProvider;
        _domainStateChannel = domainStateChannel;
        _mockExternalSystems = mockExternalSystems;
    }

    /// <summary>
    /// Designer ctor.
    /// </summary>
    public DomainEditorForm()
    {
        InitializeComponent();
    }

    private void DomainEditorForm_Shown(object sender, EventArgs e)
    {
        // Wait until we're definitely connected before we read the domain list.
        Enabled = false;
        DialogResult result = new ConnectingDialog(_domainStateChannel).ShowDialog(this);
        Enabled = true;

        _dataProvider.Read().ForEach(_domainDetails.AddDomainDetail);
        // Clears tracking so the entries just loaded do not count as unsaved changes when Cancel
        // checks.
        _domainDetails.ResetChangeTracking();

        domainListBox.DataSource = _domainDetails;

        if (_domainDetails.Any())
        {
            _domainDetail = _domainDetails.First();
            DetailFromScreen();
        }
        else
        {
            panel1.Enabled = false;
            removeButton.Enabled = _domainDetails.Any();
        }
        // Subscribed after the initial binding, so the binding's own selection change does not run
        // the handler.
        domainListBox.SelectedIndexChanged += domainListBox_SelectedIndexChanged;
    }

    private void domainListBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        SelectedIndexChanged();
    }

    /// <summary>
    /// Commits the controls into the entry being left, then makes the selected entry current, or
    /// the first entry when nothing is selected, and loads it into the controls.
    /// </summary>
    private void SelectedIndexChanged()
    {
        if (_domainDetail != null)
        {
            DetailToScreen(false);
        }
        if (domainListBox.SelectedItem != null)
        {
            _domainDetail = (DomainDetail)domainListBox.SelectedItem;
        }
        else
        {
            _domainDetail = _domainDetails.FirstOrDefault();
        }

        DetailFromScreen();
        removeButton.Enabled = _domainDetails.Any();
    }

    private void newButton_Click(object sender, EventArgs e)
    {
        // A new entry starts with the name "New" and an empty second value and is selected, which
        // normally runs the selection handler.
        _domainDetails.AddDomainDetail(new DomainDetail("New", string.Empty));
        domainListBox.SelectedItem = _domainDetails.LastOrDefault();
        // If the selection change did not make an entry current, the handler runs directly so the
        // new entry is loaded and the edit panel enabled.
        if (_domainDetail == null)
        {
            SelectedIndexChanged();
        }
    }

    private void removeButton_Click(object sender, EventArgs e)
    {
        _domainDetails.RemoveDomainDetail(_domainDetail);
        // The last remaining entry becomes current; with none left, DetailFromScreen clears the
        // controls and disables the panel.
        domainListBox.SelectedItem = _domainDetail = _domainDetails.LastOrDefault();
        DetailFromScreen();
    }

    private void passwordTextBox_TextChanged(object sender, EventArgs e)
    {
        // Discover connects with the typed password, so the button is enabled only while the box
        // has text.
        discoverButton.Enabled = passwordTextBox.Text.Length > 0;
    }

    private void discoverButton_Click(object sender, EventArgs e)
    {
        DiscoverServer(true);
    }

    private void cancelButton_Click(object sender, EventArgs e)
    {
        // Committing first means edits not yet copied into an entry still count when
        // UnsavedChanges is checked.
        DetailToScreen(false);
        if (_domainDetails.UnsavedChanges)
        {
            DialogResult result = MessageBox.Show("You have unsaved changes. Do you wish to discard those changes and close the window?", "Unsaved changes", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result != DialogResult.OK) return;
        }
        Close();
    }

    private void saveButton_Click(object sender, EventArgs e)
    {
        // Edits reach an entry only through this commit or a selection change, so the current
        // controls are committed before writing.
        DetailToScreen(false);
        Write();
        Close();
    }

    /// <summary>
    /// Copies the current entry into the controls, using empty text, unchecked and port 0 when
    /// there is none. A stored port outside 0 to 65535 makes the NumericUpDown assignment throw.
    /// </summary>
    private void DetailFromScreen()
    {
        serverNameTextBox.Text = _domainDetail?.ServerName ?? string.Empty;
        passwordTextBox.Text = _domainDetail?.Password ?? string.Empty;
        usernameTextBox.Text = _domainDetail?.Username ?? string.Empty;
        useSslCheckBox.Checked = _domainDetail?.UseSsl ?? false;
        ldapPortNumericUpDown.Value = _domainDetail?.Port ?? 0;
        panel1.Enabled = (_domainDetail != null);
    }


    private void DetailToScreen(bool showConnectHelp = false)
    {
        if (_domainDetail == null)
        {
            return;
        }

        if (!_mockExternalSystems)
        {
            // Silent lookup that may overwrite DomainName from the directory; whether it succeeds
            // or fails, the commit goes on.
            DiscoverServer(false);
        }

        _domainDetail.ServerName = serverNameTextBox.Text;

        // A blank password box keeps the stored password, so clearing the box cannot erase it.
        if (!string.IsNullOrWhiteSpace(passwordTextBox.Text))
        {
            _domainDetail.Password = passwordTextBox.Text;
        }
        _domainDetail.Username = usernameTextBox.Text;
        _domainDetail.Port = (int)ldapPortNumericUpDown.Value;
        _domainDetail.UseSsl = useSslCheckBox.Checked;

        UpdateDomainListBox();
    }

    private void UpdateDomainListBox()
    {
        // Setting the source to null and back makes the list box read the display text again after
        // an entry changes.
        // Each set raises SelectedIndexChanged, whose handler comes back here; .NET ignores a
        // DataSource set made inside another, Mono does not, so the flag stops that loop on both.
        if (_updatingDomainListBox) return;
        _updatingDomainListBox = true;
        domainListBox.DataSource = null;
        domainListBox.DataSource = _domainDetails;
        _updatingDomainListBox = false;
    }

    /// <summary>
    /// Binds to the server's RootDSE using the values in the controls, not the stored entry, and
    /// sets DomainName from dnsHostName. Returns true on success. Any exception, including a
    /// missing dnsHostName, returns false and shows a warning only when showSuccessMessage is true.
    /// </summary>
    private bool DiscoverServer(bool showSuccessMessage)
    {
        try
        {
            using ActiveDirectoryConnectionHelper activeDirectoryConnectionHelper = new ActiveDirectoryConnectionHelper(null);
            // The server box text serves as both directory name and server name.
            var dataProviderValues = new DirectoryConnectionData
            {
                DirectoryName = serverNameTextBox.Text,
                ServerName = serverNameTextBox.Text,
                UserName = usernameTextBox.Text,
                Password = passwordTextBox.Text,
                UseSsl = useSslCheckBox.Checked,
                PortNumber = (int)ldapPortNumericUpDown.Value
            };

            using DirectoryEntry dse = activeDirectoryConnectionHelper.CreateDirectoryEntry(dataProviderValues, "LDAP://RootDSE");
            string hostName = dse.Properties["dnsHostName"].Value as string;

            // Drops the first label, so dc01.corp.example.com becomes corp.example.com. With no
            // dot, IndexOf gives -1, the start index is 0 and the whole name is kept.
            hostName = hostName.Substring(hostName.IndexOf('.') + 1);
            if (!string.IsNullOrWhiteSpace(hostName))
            {
                _domainDetail.DomainName = hostName;
            }

            if (showSuccessMessage)
            {
                DialogResult result = MessageBox.Show("Account information has been updated from the network.\n\nDomain located at: " + hostName, "Successful Connection", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return true;
        }
        catch (Exception exception)
        {
            if (showSuccessMessage)
            {
                DialogResult result = MessageBox.Show("Failed to establish a connection to the network.\n\nError: " + exception.Message, "Connection Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        return false;
    }

    /// <summary>
    /// Saves the whole collection through the provider. When the channel is not connected, it first
    /// shows the modal connecting dialog and reads one message from the channel before writing.
    /// </summary>
    private void Write()
    {
        if (!_domainStateChannel.IsConnected())
        {
            // Stop the user interacting with the screen until we're definitely connected.
            Enabled = false;
            DialogResult connectionResult = new ConnectingDialog(_domainStateChannel).ShowDialog(this);
            PipeMessage domainList = _domainStateChannel.ReadMessage();
            Enabled = true;
        }
        _dataProvider.Write(_domainDetails);
        DialogResult result = MessageBox.Show("The data has been written to the cloud.\n\nTo have this configuration write to On-Premise Active Directory,\na sync must be executed in the Sync Tool.", "The data has been written to the cloud.\n\nTo have this configuration write to On-Premise Active Directory,\na sync must be executed in the Sync Tool.", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Disposes the designer components together with the form.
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
    /// Designer layout: the list panel docks left and the edit panel fills the rest. The port box
    /// allows 0 to 65535, Discover starts disabled, and the Shown handler that loads the data is
    /// wired here.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(DomainEditorForm));
        groupBox1 = new GroupBox();
        panel1 = new Panel();
        portLabel = new Label();
        ldapPortNumericUpDown = new NumericUpDown();
        useSslCheckBox = new CheckBox();
        discoverButton = new Button();
        passwordTextBox = new TextBox();
        usernameTextBox = new TextBox();
        usernameLabel = new Label();
        passwordLabel = new Label();
        serverNameTextBox = new TextBox();
        serverNameLabel = new Label();
        listPanel = new Panel();
        domainListBox = new ListBox();
        panel2 = new Panel();
        removeButton = new Button();
        newButton = new Button();
        cancelButton = new Button();
        saveButton = new Button();
        groupBox1.SuspendLayout();
        panel1.SuspendLayout();
        ((ISupportInitialize)ldapPortNumericUpDown).BeginInit();
        listPanel.SuspendLayout();
        panel2.SuspendLayout();
        SuspendLayout();
        // 
        // groupBox1
        // 
        groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        groupBox1.Controls.Add(panel1);
        groupBox1.Controls.Add(listPanel);
        groupBox1.Location = new Point(12, 12);
        groupBox1.Name = "groupBox1";
        groupBox1.Size = new Size(738, 493);
        groupBox1.TabIndex = 0;
        groupBox1.TabStop = false;
        groupBox1.Text = "groupBox1";
        // 
        // panel1
        // 
        panel1.Controls.Add(portLabel);
        panel1.Controls.Add(ldapPortNumericUpDown);
        panel1.Controls.Add(useSslCheckBox);
        panel1.Controls.Add(discoverButton);
        panel1.Controls.Add(passwordTextBox);
        panel1.Controls.Add(usernameTextBox);
        panel1.Controls.Add(usernameLabel);
        panel1.Controls.Add(passwordLabel);
        panel1.Controls.Add(serverNameTextBox);
        panel1.Controls.Add(serverNameLabel);
        panel1.Dock = DockStyle.Fill;
        panel1.Location = new Point(251, 19);
        panel1.Name = "panel1";
        panel1.Size = new Size(484, 471);
        panel1.TabIndex = 1;
        // 
        // portLabel
        // 
        portLabel.AutoSize = true;
        portLabel.Location = new Point(284, 59);
        portLabel.Name = "Server ELDAP Port:";
        portLabel.Size = new Size(107, 15);
        portLabel.TabIndex = 10;
        portLabel.Text = "Server ELDAP Port:";
        // 
        // ldapPortNumericUpDown
        // 
        ldapPortNumericUpDown.Location = new Point(397, 57);
        ldapPortNumericUpDown.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
        ldapPortNumericUpDown.Name = "LDAPPort";
        ldapPortNumericUpDown.Size = new Size(74, 23);
        ldapPortNumericUpDown.TabIndex = 9;
        // 
        // useSslCheckBox
        // 
        useSslCheckBox.AutoSize = true;
        useSslCheckBox.Location = new Point(131, 58);
        useSslCheckBox.Name = "UseSSL";
        useSslCheckBox.Size = new Size(66, 19);
        useSslCheckBox.TabIndex = 8;
        useSslCheckBox.Text = "Use SSL";
        useSslCheckBox.UseVisualStyleBackColor = true;
        // 
        // discoverButton
        // 
        discoverButton.Enabled = false;
        discoverButton.Location = new Point(131, 172);
        discoverButton.Name = "Discover";
        discoverButton.Size = new Size(103, 28);
        discoverButton.TabIndex = 7;
        discoverButton.Text = "Discover";
        discoverButton.UseVisualStyleBackColor = true;
        discoverButton.Click += discoverButton_Click;
        // 
        // passwordTextBox
        // 
        passwordTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        passwordTextBox.Location = new Point(131, 134);
        passwordTextBox.Name = "LDAPPassword";
        passwordTextBox.PasswordChar = '*';
        passwordTextBox.Size = new Size(340, 23);
        passwordTextBox.TabIndex = 5;
        passwordTextBox.TextChanged += passwordTextBox_TextChanged;
        // 
        // usernameTextBox
        // 
        usernameTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        usernameTextBox.Location = new Point(131, 95);
        usernameTextBox.Name = "LDAPUsername";
        usernameTextBox.Size = new Size(340, 23);
        usernameTextBox.TabIndex = 4;
        // 
        // usernameLabel
        // 
        usernameLabel.AutoSize = true;
        usernameLabel.Location = new Point(17, 98);
        usernameLabel.Name = "LDAP Username:";
        usernameLabel.Size = new Size(63, 15);
        usernameLabel.TabIndex = 3;
        usernameLabel.Text = "LDAP Username:";
        // 
        // passwordLabel
        // 
        passwordLabel.AutoSize = true;
        passwordLabel.Location = new Point(17, 137);
        passwordLabel.Name = "LDAP Password:";
        passwordLabel.Size = new Size(60, 15);
        passwordLabel.TabIndex = 2;
        passwordLabel.Text = "LDAP Password:";
        // 
        // serverNameTextBox
        // 
        serverNameTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        serverNameTextBox.Location = new Point(131, 29);
        serverNameTextBox.Name = "LDAPServerName";
        serverNameTextBox.Size = new Size(340, 23);
        serverNameTextBox.TabIndex = 1;
        // 
        // serverNameLabel
        // 
        serverNameLabel.AutoSize = true;
        serverNameLabel.Location = new Point(17, 32);
        serverNameLabel.Name = "LDAP Domain / Server Name:";
        serverNameLabel.Size = new Size(108, 15);
        serverNameLabel.TabIndex = 0;
        serverNameLabel.Text = "LDAP Domain / Server Name:";
        // 
        // listPanel
        // 
        listPanel.Controls.Add(domainListBox);
        listPanel.Controls.Add(panel2);
        listPanel.Dock = DockStyle.Left;
        listPanel.Location = new Point(3, 19);
        listPanel.Name = "panel1";
        listPanel.Size = new Size(248, 471);
        listPanel.TabIndex = 0;
        // 
        // domainListBox
        // 
        domainListBox.Dock = DockStyle.Fill;
        domainListBox.FormattingEnabled = true;
        domainListBox.ItemHeight = 15;
        domainListBox.Location = new Point(0, 32);
        domainListBox.Name = "domainListBox";
        domainListBox.Size = new Size(248, 439);
        domainListBox.TabIndex = 2;
        // 
        // panel2
        // 
        panel2.Controls.Add(removeButton);
        panel2.Controls.Add(newButton);
        panel2.Dock = DockStyle.Top;
        panel2.Location = new Point(0, 0);
        panel2.Name = "panel2";
        panel2.Size = new Size(248, 32);
        panel2.TabIndex = 1;
        // 
        // removeButton
        // 
        removeButton.Location = new Point(128, 6);
        removeButton.Name = "removeButton";
        removeButton.Size = new Size(117, 23);
        removeButton.TabIndex = 1;
        removeButton.Text = "Remove";
        removeButton.UseVisualStyleBackColor = true;
        removeButton.Click += removeButton_Click;
        // 
        // newButton
        // 
        newButton.Location = new Point(8, 6);
        newButton.Name = "newButton";
        newButton.Size = new Size(75, 23);
        newButton.TabIndex = 0;
        newButton.Text = "New";
        newButton.UseVisualStyleBackColor = true;
        newButton.Click += newButton_Click;
        // 
        // cancelButton
        // 
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cancelButton.Location = new Point(581, 511);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(165, 40);
        cancelButton.TabIndex = 12;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += cancelButton_Click;
        // 
        // saveButton
        // 
        saveButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        saveButton.Location = new Point(410, 511);
        saveButton.Name = "saveButton";
        saveButton.Size = new Size(165, 40);
        saveButton.TabIndex = 11;
        saveButton.Text = "Save";
        saveButton.UseVisualStyleBackColor = true;
        saveButton.Click += saveButton_Click;
        // 
        // DomainEditorForm
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(753, 564);
        Controls.Add(cancelButton);
        Controls.Add(saveButton);
        Controls.Add(groupBox1);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Icon = (Icon)resources.GetObject("icon");
        MaximizeBox = false;
        Name = "DomainEditorForm";
        Text = "LDAP Domain / Server Editor";
        Shown += DomainEditorForm_Shown;
        groupBox1.ResumeLayout(false);
        panel1.ResumeLayout(false);
        panel1.PerformLayout();
        ((ISupportInitialize)ldapPortNumericUpDown).EndInit();
        listPanel.ResumeLayout(false);
        panel2.ResumeLayout(false);
        ResumeLayout(false);
    }
}
