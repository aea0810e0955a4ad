/*
 * Builds the built-in progress panel skin from plain Windows Forms controls and hands each one out
 * through a skin interface made by SkinFactory. The constructor first lays out the controls in
 * InitializeComponent, then wraps them; callers work through those wrappers and the DoOpen and
 * DoDelete events, not through the controls themselves. Captions are localized on load by
 * ReapplyUiResources. The list's single column follows the list's width, and three labels follow
 * the visibility of the controls they name.
 */
using System;
using System.Windows.Forms;
using SelveNor.WinUI;
using SelveNor.WinUI.Skins;
using SelveNor.WinUI.Skins.Controls;

namespace SelveNor
{
    /// <summary>
    /// Built-in skin of the progress panel, made of plain Windows Forms controls: a row of commands
    /// and options, the list of files, and the progress bars below it.
    /// </summary>
    public class ProgressControlSkin : UserControl, IProgressControlSkin
    {
        public ProgressControlSkin()
        {
            // This has to run first: CreateSkin wraps the controls created here, and every control
            // field is null until then.
            InitializeComponent();

            // Every wrapper is built once, here, and the properties only have private setters, so
            // the same wrapper objects are handed out for the skin's whole life.
            ItemsSelector = CreateSkin<ISkinMultipleSelector>(lvItems);
            SecurityModeSelector = CreateSkin<ISkinListSelector>(cmbSecurityMode);
            ProgressTotal = CreateSkin<ISkinProgress>(pbTotal);
            ProgressCurrent = CreateSkin<ISkinProgress>(pbCurrent);
            SendBox = CreateSkin<ISkinButton>(btnSend);
            SecureSendBox = CreateSkin<ISkinButton>(btnSecureSend);
            OptionsBox = CreateSkin<ISkinButton>(btnOptions);
            SecureAttachBox = CreateSkin<ISkinButton>(btnSecureAttach);
            SecureAttachFolderBox = CreateSkin<ISkinButton>(btnSecureAttachFolder);
            ResendFilesBox = CreateSkin<ISkinButton>(btnResendFiles);
            ClosePanel = CreateSkin<ISkinButton>(btnClose);
            PrivateMessageBox = CreateSkin<ISkinCheckBox>(chkPrivateMessage);
            AutoStartSend = CreateSkin<ISkinCheckBox>(chkAutoStartSend);
            ZipFile = CreateSkin<ISkinCheckBox>(chkZipFile);
            ExpirationDate = CreateSkin<ISkinDateSelector>(dtExpiration);
            ExpirationCount = CreateSkin<ISkinNumericSelector>(numDownloads);

            // Each label follows the control it names when the handler shows or hides that.
            cmbSecurityMode.VisibleChanged += (s, e) => lblAccessRestriction.Visible = cmbSecurityMode.Visible;
            dtExpiration.VisibleChanged += (s, e) => lblFilesExpire.Visible = dtExpiration.Visible;
            numDownloads.VisibleChanged += (s, e) => lblDownloads.Visible = numDownloads.Visible;
        }

        /// <summary>
        /// Returns whatever adapter of type T SkinFactory.Instance hands back through its out
        /// parameter for this control.
        /// </summary>
        static T CreateSkin<T>(Control control) where T : class
        {
            T skin;
            SkinFactory.Instance.Create(control, out skin);
            return skin;
        }

        public ISkinMultipleSelector ItemsSelector { get; private set; }
        public ISkinListSelector SecurityModeSelector { get; private set; }
        public ISkinProgress ProgressTotal { get; private set; }
        public ISkinProgress ProgressCurrent { get; private set; }
        public ISkinButton SendBox { get; private set; }
        public ISkinButton SecureSendBox { get; private set; }
        public ISkinButton OptionsBox { get; private set; }
        public ISkinButton SecureAttachBox { get; private set; }
        public ISkinButton SecureAttachFolderBox { get; private set; }
        public ISkinButton ResendFilesBox { get; private set; }
        public ISkinButton ClosePanel { get; private set; }
        public ISkinCheckBox PrivateMessageBox { get; private set; }
        public ISkinCheckBox AutoStartSend { get; private set; }
        public ISkinCheckBox ZipFile { get; private set; }
        public ISkinDateSelector ExpirationDate { get; private set; }
        public ISkinNumericSelector ExpirationCount { get; private set; }

        public event EventHandler DoOpen;
        public event EventHandler DoDelete;

        /// <summary>
        /// The progress panel starts hidden, so the total label and both bars appear only once this
        /// is set true. Reading it goes through Control.Visible, which also reports false while the
        /// skin itself or one of its parents is hidden.
        /// </summary>
        public bool ProgressPanelVisible
        {
            get { return pnlProgress.Visible; }
            set { pnlProgress.Visible = value; }
        }

        public void SetProgressTotal(string text)
        {
            lblTotal.Text = text;
        }

        /// <summary>
        /// Runs on every load and can be called again; each call reapplies captions to the listed
        /// controls and, under "$this", to the skin itself. The localization helper is disposed
        /// when the block ends.
        /// </summary>
        public void ReapplyUiResources()
        {
            using (var helper = FormUtils.Localize(this))
            {
                var locale = helper.ControlLocalization;

                locale.ApplyResources(btnSecureSend, "btnSecureSend", ButtonCaptions.SecureSendCaption);
                locale.ApplyResources(btnSecureAttach, "btnSecureAttach");
                locale.ApplyResources(btnSecureAttachFolder, "btnSecureAttachFolder");
                locale.ApplyResources(btnResendFiles, "btnResendFiles");
                locale.ApplyResources(btnOptions, "btnOptions");
                locale.ApplyResources(btnSend, "btnSend", ButtonCaptions.ButtonSendCaption);
                locale.ApplyResources(chkAutoStartSend, "chkAutoStartSend");
                locale.ApplyResources(chkZipFile, "chkZipFile");
                locale.ApplyResources(chkPrivateMessage, "chkPrivateMessage");
                locale.ApplyResources(lblAccessRestriction, "lblAccessRestriction", ButtonCaptions.LabelAccessRestriction);
                locale.ApplyResources(lblFilesExpire, "lblFilesExpire", ButtonCaptions.LabelFilesExpire);
                locale.ApplyResources(lblDownloads, "lblDownloads", ButtonCaptions.LabelNumberOfDownloadsShort);
                locale.ApplyResources(btnClose, "btnClose");
                locale.ApplyResources(openToolStripMenuItem, "openToolStripMenuItem");
                locale.ApplyResources(deleteToolStripMenuItem, "deleteToolStripMenuItem");
                locale.ApplyResources(this, "$this");
            }
        }

        /// <summary>
        /// Load subscribers run inside base.OnLoad, so they still see the designer captions; the
        /// localized ones are applied after them.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ReapplyUiResources();
        }

        /// <summary>
        /// Used by both list activation and the Open menu item. It always passes this skin as
        /// sender with empty arguments, so subscribers cannot tell which source fired it. Copying
        /// the delegate to a local keeps an unsubscribe between the null test and the call from
        /// causing a null call.
        /// </summary>
        void RaiseDoOpen(object sender, EventArgs e)
        {
            var handler = DoOpen;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Used by both the Delete key and the Remove menu item, with the same sender and argument
        /// rules as RaiseDoOpen.
        /// </summary>
        void RaiseDoDelete(object sender, EventArgs e)
        {
            var handler = DoDelete;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only the Delete key raises DoDelete. The key event is not marked handled, so the list
        /// still gets the key.
        /// </summary>
        void lvItems_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
                RaiseDoDelete(sender, e);
        }

        /// <summary>
        /// ClientSize width can be 0, for example when the list is collapsed, so Math.Max keeps the
        /// column at least 1 pixel wide.
        /// </summary>
        void lvItems_Resize(object sender, EventArgs e)
        {
            // The single column spans the list, so each row's progress bar does too.
            columnFileName.Width = Math.Max(lvItems.ClientSize.Width, 1);
        }

        /// <summary>
        /// The components container owns the context menu, which was created with it. Child
        /// controls are disposed by base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel pnlCommands;
        private Button btnSecureSend;
        private Button btnSecureAttach;
        private Button btnSecureAttachFolder;
        private Button btnResendFiles;
        private Button btnOptions;
        private Button btnSend;
        private CheckBox chkAutoStartSend;
        private CheckBox chkZipFile;
        private CheckBox chkPrivateMessage;
        private Label lblAccessRestriction;
        private ComboBox cmbSecurityMode;
        private Label lblFilesExpire;
        private DateTimePicker dtExpiration;
        private Label lblDownloads;
        private NumericUpDown numDownloads;
        private Button btnClose;
        private ListView lvItems;
        private ColumnHeader columnFileName;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private FlowLayoutPanel pnlProgress;
        private Label lblTotal;
        private ProgressBar pbTotal;
        private ProgressBar pbCurrent;

        /// <summary>
        /// Docking is laid out from the last control added to the first. pnlCommands is added last,
        /// so it takes the top first; pnlProgress then takes the bottom; lvItems, added first,
        /// fills what remains between them. The loop over pnlCommands turns on AutoSize for every
        /// control, so btnClose gets AutoSize set back to false afterwards to keep its 24 by 23
        /// size. The combo box, date picker and number box also get AutoSize false after the loop,
        /// so their fixed widths hold.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlCommands = new FlowLayoutPanel();
            this.btnSecureSend = new Button();
            this.btnSecureAttach = new Button();
            this.btnSecureAttachFolder = new Button();
            this.btnResendFiles = new Button();
            this.btnOptions = new Button();
            this.btnSend = new Button();
            this.chkAutoStartSend = new CheckBox();
            this.chkZipFile = new CheckBox();
            this.chkPrivateMessage = new CheckBox();
            this.lblAccessRestriction = new Label();
            this.cmbSecurityMode = new ComboBox();
            this.lblFilesExpire = new Label();
            this.dtExpiration = new DateTimePicker();
            this.lblDownloads = new Label();
            this.numDownloads = new NumericUpDown();
            this.btnClose = new Button();
            this.lvItems = new ListView();
            this.columnFileName = new ColumnHeader();
            this.contextMenuStrip = new ContextMenuStrip(this.components);
            this.openToolStripMenuItem = new ToolStripMenuItem();
            this.deleteToolStripMenuItem = new ToolStripMenuItem();
            this.pnlProgress = new FlowLayoutPanel();
            this.lblTotal = new Label();
            this.pbTotal = new ProgressBar();
            this.pbCurrent = new ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.numDownloads)).BeginInit();
            this.pnlCommands.SuspendLayout();
            this.pnlProgress.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlCommands
            // 
            this.pnlCommands.AutoSize = true;
            this.pnlCommands.Dock = DockStyle.Top;
            this.pnlCommands.Name = "pnlCommands";
            this.pnlCommands.Controls.AddRange(new Control[] {
                this.btnSecureSend, this.btnSecureAttach, this.btnSecureAttachFolder, this.btnResendFiles, this.btnOptions, this.btnSend,
                this.chkAutoStartSend, this.chkZipFile, this.chkPrivateMessage,
                this.lblAccessRestriction, this.cmbSecurityMode, this.lblFilesExpire, this.dtExpiration, this.lblDownloads, this.numDownloads,
                this.btnClose});
            // 
            // buttons and check boxes
            // 
            this.btnSecureSend.Text = "Secure send";
            this.btnSecureSend.Name = "btnSecureSend";
            this.btnSecureAttach.Text = "Attach files";
            this.btnSecureAttach.Name = "btnSecureAttach";
            this.btnSecureAttachFolder.Text = "Attach folder";
            this.btnSecureAttachFolder.Name = "btnSecureAttachFolder";
            this.btnResendFiles.Text = "Resend files";
            this.btnResendFiles.Name = "btnResendFiles";
            this.btnOptions.Text = "Options";
            this.btnOptions.Name = "btnOptions";
            this.btnSend.Text = "Send";
            this.btnSend.Name = "btnSend";
            this.btnClose.Text = "X";
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(24, 23);
            this.chkAutoStartSend.Text = "Upload when sending";
            this.chkAutoStartSend.Name = "chkAutoStartSend";
            this.chkZipFile.Text = "Zip files";
            this.chkZipFile.Name = "chkZipFile";
            this.chkPrivateMessage.Text = "Private message";
            this.chkPrivateMessage.Name = "chkPrivateMessage";
            foreach (Control control in this.pnlCommands.Controls)
            {
                control.AutoSize = true;
                // Anchored left only, each control is centred in the height of its row.
                control.Anchor = AnchorStyles.Left;
            }
            this.btnClose.AutoSize = false;
            // 
            // lblAccessRestriction, cmbSecurityMode
            // 
            this.lblAccessRestriction.Text = "Access";
            this.lblAccessRestriction.Name = "lblAccessRestriction";
            this.cmbSecurityMode.AutoSize = false;
            this.cmbSecurityMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSecurityMode.Name = "cmbSecurityMode";
            this.cmbSecurityMode.Width = 200;
            // 
            // lblFilesExpire, dtExpiration
            // 
            this.lblFilesExpire.Text = "Files expire";
            this.lblFilesExpire.Name = "lblFilesExpire";
            this.dtExpiration.AutoSize = false;
            this.dtExpiration.Format = DateTimePickerFormat.Short;
            this.dtExpiration.Name = "dtExpiration";
            this.dtExpiration.Width = 110;
            // 
            // lblDownloads, numDownloads
            // 
            this.lblDownloads.Text = "Downloads";
            this.lblDownloads.Name = "lblDownloads";
            this.numDownloads.AutoSize = false;
            this.numDownloads.Maximum = int.MaxValue;
            this.numDownloads.Name = "numDownloads";
            this.numDownloads.Width = 70;
            // 
            // lvItems
            // 
            this.lvItems.Columns.Add(this.columnFileName);
            this.lvItems.ContextMenuStrip = this.contextMenuStrip;
            this.lvItems.Dock = DockStyle.Fill;
            this.lvItems.FullRowSelect = true;
            this.lvItems.HeaderStyle = ColumnHeaderStyle.None;
            this.lvItems.Name = "lvItems";
            this.lvItems.View = View.Details;
            this.lvItems.ItemActivate += new EventHandler(this.RaiseDoOpen);
            this.lvItems.KeyDown += new KeyEventHandler(this.lvItems_KeyDown);
            this.lvItems.Resize += new EventHandler(this.lvItems_Resize);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.openToolStripMenuItem,
                this.deleteToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new EventHandler(this.RaiseDoOpen);
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Text = "Remove";
            this.deleteToolStripMenuItem.Click += new EventHandler(this.RaiseDoDelete);
            // 
            // pnlProgress
            // 
            this.pnlProgress.AutoSize = true;
            this.pnlProgress.Dock = DockStyle.Bottom;
            this.pnlProgress.Name = "pnlProgress";
            this.pnlProgress.Visible = false;
            this.pnlProgress.Controls.AddRange(new Control[] { this.lblTotal, this.pbTotal, this.pbCurrent });
            this.lblTotal.Anchor = AnchorStyles.Left;
            this.lblTotal.AutoSize = true;
            this.lblTotal.Name = "lblTotal";
            this.pbTotal.Name = "pbTotal";
            this.pbTotal.Width = 200;
            this.pbCurrent.Name = "pbCurrent";
            this.pbCurrent.Width = 200;
            // 
            // ProgressControlSkin
            // 
            this.Controls.Add(this.lvItems);
            this.Controls.Add(this.pnlProgress);
            this.Controls.Add(this.pnlCommands);
            this.Name = "ProgressControlSkin";
            this.Size = new System.Drawing.Size(600, 160);
            ((System.ComponentModel.ISupportInitialize)(this.numDownloads)).EndInit();
            this.contextMenuStrip.ResumeLayout(false);
            this.pnlProgress.ResumeLayout(false);
            this.pnlProgress.PerformLayout();
            this.pnlCommands.ResumeLayout(false);
            this.pnlCommands.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
