/*
 * A row control that shows either column headers or one file's alias, size and creation date. The
 * add button and the clickable name both mark the row as added, disable themselves and raise
 * AddCommand. Assigning FileInfo resets that state, and an empty info turns the row back into a
 * header. Rows that are not headers paint a separator line at the bottom.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SelveNor;

namespace SelveNor
{
    public class ShowExistingFilesElement : UserControl
    {
        private IContainer components;
        private Button cmdAdd;
        private Label lblFileSizeHeader;
        private LinkLabel lblFileName;
        private Label lblFileSize;
        private Label lblFileNameHeader;
        private Label lblDateHeader;
        private Label lblDate;

        public ShowExistingFilesElement()
        {
            InitializeComponent();
            FormUtils.FixDpi(this);
            ReapplyUiResources();
        }

        public void ReapplyUiResources()
        {
            using (var resources = FormUtils.Localize(this))
            {
                var localization = resources.ControlLocalization;
                localization.ApplyResources(lblFileNameHeader, "lblFileNameHeader");
                localization.ApplyResources(lblFileSizeHeader, "lblFileSizeHeader");
                localization.ApplyResources(lblFileName, "lblFileName");
                localization.ApplyResources(lblFileSize, "lblFileSize");
                localization.ApplyResources(lblDate, "lblDate");
                localization.ApplyResources(lblDateHeader, "lblDateHeader");
                localization.ApplyResources(cmdAdd, "cmdAdd");
                localization.ApplyResources(this, "$this");
                cmdAdd.Image = resources.GetBitmap("add");
                // Run after the resources are applied, so the header or data visibility matches
                // IsHeader again.
                UpdateAddVisible();
            }
        }

        /// <summary>
        /// Header mode shows only the three header labels, and data mode shows only the data labels
        /// and the add button.
        /// </summary>
        void UpdateAddVisible()
        {
            cmdAdd.Visible = !_isHeader;
            lblDate.Visible = !_isHeader;
            lblFileName.Visible = !_isHeader;
            lblFileSize.Visible = !_isHeader;
            lblDateHeader.Visible = _isHeader;
            lblFileNameHeader.Visible = _isHeader;
            lblFileSizeHeader.Visible = _isHeader;
        }

        /// <summary>
        /// Starts as true, so a new row shows headers until a non-empty FileInfo is assigned.
        /// </summary>
        bool _isHeader = true;

        [DefaultValueAttribute(true)]
        public bool IsHeader
        {
            get
            {
                return _isHeader;
            }
            set
            {
                _isHeader = value;
                UpdateAddVisible();
            }
        }

        private ResendFileInfo _currentFileInfo;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ResendFileInfo FileInfo
        {
            get
            {
                if (!IsHeader)
                {
                    return _currentFileInfo;
                }
                return default(ResendFileInfo);
            }
            set
            {
                // Resetting here lets a reused row be added again after an earlier ExecuteAdd
                // disabled it.
                Added = false;
                cmdAdd.Enabled = true;
                lblFileName.Enabled = true;
                _currentFileInfo = value;
                // An empty info switches the row to header mode, and the data labels below are
                // then left unchanged.
                IsHeader = _currentFileInfo.IsEmpty;
                lblDate.Text = "";
                if (!IsHeader)
                {
                    lblFileName.Text = value.Alias;
                    lblFileSize.Text = Utils.BytesToString(value.FileSize, 1, 1);
                    if (value.CreatedAt.HasValue)
                    {
                        // "g" gives the current culture's short date and short time.
                        lblDate.Text = value.CreatedAt.Value.ToString("g");
                    }
                }
                // Runs in both modes and right-aligns the date against the left edge of the size
                // label. For example, size at 300 and a date width of 120 put the date at 180.
                lblDate.Left = lblFileSize.Left - lblDate.Width;
            }
        }

        public bool Added { get; private set; }

        public event EventHandler AddCommand;

        /// <summary>
        /// Both triggers are disabled before the event is raised, so a row cannot fire AddCommand
        /// twice until FileInfo is set again.
        /// </summary>
        private void ExecuteAdd()
        {
            Added = true;
            lblFileName.Enabled = false;
            cmdAdd.Enabled = false;
            if (AddCommand != null)
            {
                AddCommand(this, EventArgs.Empty);
            }
        }

        private void cmdAdd_Click(object sender, EventArgs e)
        {
            ExecuteAdd();
        }

        private void ShowExistingFilesElement_Paint(object sender, PaintEventArgs e)
        {
            // The line sits two pixels above the bottom edge. It is drawn only when the clip
            // covers that row, and only across the clip's width.
            int yPos = this.Height - 2;
            if (!IsHeader)
            {
                var clip = e.ClipRectangle;
                if (clip.Top <= yPos && clip.Bottom >= yPos)
                {
                    e.Graphics.DrawLine(System.Drawing.Pens.Black, clip.Left, yPos, clip.Right, yPos);
                }
            }
        }

        private void lblFileName_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ExecuteAdd();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ShowExistingFilesElement));
            lblFileNameHeader = new Label();
            lblFileSizeHeader = new Label();
            lblFileName = new LinkLabel();
            lblFileSize = new Label();
            cmdAdd = new Button();
            lblDateHeader = new Label();
            lblDate = new Label();
            SuspendLayout();
            // 
            // lblFileNameHeader
            // 
            resources.ApplyResources(lblFileNameHeader, "lblFileNameHeader");
            lblFileNameHeader.Name = "lblFileNameHeader";
            lblFileNameHeader.TabStop = true;
            // 
            // lblFileSizeHeader
            // 
            resources.ApplyResources(lblFileSizeHeader, "lblFileSizeHeader");
            lblFileSizeHeader.Name = "lblFileSizeHeader";
            // 
            // lblFileName
            // 
            resources.ApplyResources(lblFileName, "lblFileName");
            lblFileName.AutoEllipsis = true;
            lblFileName.Name = "lblFileName";
            lblFileName.TabStop = true;
            lblFileName.LinkClicked += new LinkLabelLinkClickedEventHandler(lblFileName_LinkClicked);
            // 
            // lblFileSize
            // 
            resources.ApplyResources(lblFileSize, "lblFileSize");
            lblFileSize.Name = "lblFileSize";
            // 
            // cmdAdd
            // 
            resources.ApplyResources(cmdAdd, "cmdAdd");
            cmdAdd.Name = "cmdAdd";
            cmdAdd.UseVisualStyleBackColor = true;
            cmdAdd.Click += new EventHandler(cmdAdd_Click);
            // 
            // lblDateHeader
            // 
            resources.ApplyResources(lblDateHeader, "lblDateHeader");
            lblDateHeader.Name = "lblDateHeader";
            lblDateHeader.TabStop = true;
            // 
            // lblDate
            // 
            resources.ApplyResources(lblDate, "lblDate");
            lblDate.Name = "lblDate";
            // 
            // ShowExistingFilesElement
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Dpi;
            Controls.Add(lblDate);
            Controls.Add(lblDateHeader);
            Controls.Add(lblFileSizeHeader);
            Controls.Add(lblFileSize);
            Controls.Add(cmdAdd);
            Controls.Add(lblFileNameHeader);
            Controls.Add(lblFileName);
            Name = "ShowExistingFilesElement";
            Paint += new PaintEventHandler(ShowExistingFilesElement_Paint);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
