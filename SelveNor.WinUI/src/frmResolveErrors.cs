/*
 * Shows a dialog that lists file items in a with-errors group and a no-errors group, and lets the
 * user choose to resolve, delete or ignore them; the choice is read back through SelectedOption.
 * Callers fill the dialog with SetItems and may call SetLastError. The list view and the two
 * context-menu items are wrapped in skin objects, created once in the constructor and exposed
 * through the IResolveErrorsSkin properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using SelveNor.WinUI;
using SelveNor.WinUI.Localization;
using SelveNor.WinUI.Skins;

namespace SelveNor
{
    public partial class frmResolveErrors : Form, IResolveErrorsSkin
    {
        /// <summary>
        /// Skin wrappers for the context-menu items and the list view; assigned only in the
        /// constructor and returned read-only by the matching properties.
        /// </summary>
        private ISkinButton OpenSelectedSkin;
        private ISkinButton DeleteSelectedSkin;
        private ISkinMultipleSelector ItemsSelectorSkin;

        /// <summary>
        /// Exception given to SetLastError, kept so the link click can show it later.
        /// </summary>
        private Exception lastError;

        public frmResolveErrors()
        {
            // InitializeComponent must run first, because DPI fixing and skin creation both work
            // on the controls it creates.
            InitializeComponent();

            FormUtils.FixDpi(this);

            SkinFactory.Instance.Create<ISkinMultipleSelector, ListView>(lvItems, out ItemsSelectorSkin);
            SkinFactory.Instance.Create<ISkinButton, ToolStripMenuItem>(openToolStripMenuItem, out OpenSelectedSkin);
            SkinFactory.Instance.Create<ISkinButton, ToolStripMenuItem>(deleteToolStripMenuItem, out DeleteSelectedSkin);
        }

        public void ReapplyUiResources()
        {
            // Re-applies localized resources to every control. The group titles are looked up by
            // key, so they depend on the designer resources keeping the groupWithErrors and
            // groupNoErrors names.
            using (var helper = FormUtils.Localize(this))
            {
                var locale = helper.ControlLocalization;

                lvItems.View = View.Details;
                locale.ApplyResources(lvItems, "lvItems");
                locale.ApplyResources(lvItems.Groups["groupWithErrors"], "groupWithErrors");
                locale.ApplyResources(lvItems.Groups["groupNoErrors"], "groupNoErrors");

                locale.ApplyResources(columnFileName, "columnFileName");
                locale.ApplyResources(columnSize, "columnSize");
                locale.ApplyResources(columnError, "columnError");

                locale.ApplyResources(btnOk, "btnOk", ButtonCaptions.ButtonOkCaption);
                locale.ApplyResources(btnCancel, "btnCancel", ButtonCaptions.ButtonCancelCaption);
                locale.ApplyResources(contextMenuStrip, "contextMenuStrip");
                locale.ApplyResources(openToolStripMenuItem, "openToolStripMenuItem");
                locale.ApplyResources(deleteToolStripMenuItem, "deleteToolStripMenuItem");

                locale.ApplyResources(groupBoxOption, "groupBoxOption");
                locale.ApplyResources(optionIgnore, "optionIgnore");
                locale.ApplyResources(optionDelete, "optionDelete");
                locale.ApplyResources(optionResolve, "optionResolve");

                locale.ApplyResources(this, "$this");
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            UpdateLastColumnWidth();

            ReapplyUiResources();
        }

        private void lvItems_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            UpdateLastColumnWidth();
        }

        private void UpdateLastColumnWidth()
        {
        }

        /// <summary>
        /// An item counts as failed only when its error message is non-empty; a null or empty
        /// message puts it in the no-errors group.
        /// </summary>
        public static bool HasError(FileItem item)
        {
            return !string.IsNullOrEmpty(item.ErrorMessage);
        }

        /// <summary>
        /// Builds all rows in a local list, then clears the view and adds them in one call, which
        /// also removes the placeholder row loaded from the designer resources. Each row holds the
        /// FileItem in Tag, and gets an icon keyed by the full file name when the shell can supply
        /// one.
        /// </summary>
        public void SetItems(FileItem[] items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            var okGroup = lvItems.Groups["groupNoErrors"];
            var errorGroup = lvItems.Groups["groupWithErrors"];

            var linkItems = new List<ListViewItem>();

            foreach (var item in items)
            {
                var linkItem = new ListViewItem();

                linkItem.Text = item.Alias;

                linkItem.SubItems.Add(Utils.GetFileSize(item.BytesTotal));
                linkItem.SubItems.Add(item.ErrorMessage);

                // Example: an item whose ErrorMessage is "Access denied" goes to groupWithErrors,
                // and one with an empty message goes to groupNoErrors.
                linkItem.Group = HasError(item) ? errorGroup : okGroup;

                try
                {
                    Image image = ShellIcon.GetSmallIcon(item.FullFileName);
                    imageList16.Images.Add(item.FullFileName, image);

                    linkItem.ImageKey = item.FullFileName;
                }
                catch {} // if we can't get an icon because the file is not found, this would throw an exception.

                linkItem.Tag = item;

                linkItems.Add(linkItem);
            }

            lvItems.Items.Clear();
            lvItems.Items.AddRange(linkItems.ToArray());
        }

        /// <summary>
        /// Each time the context menu opens, the list selector skin's action is fired before the
        /// menu shows.
        /// </summary>
        private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            ((ISkinAction)ItemsSelectorSkin).FireAction();
        }

        public ISkinButton OpenSelected
        {
            get { return OpenSelectedSkin; }
        }

        public ISkinButton DeleteSelected
        {
            get { return DeleteSelectedSkin; }
        }

        public ISkinMultipleSelector ItemsSelector
        {
            get { return ItemsSelectorSkin; }
        }

        private void lvItems_Resize(object sender, EventArgs e)
        {
            UpdateLastColumnWidth();
        }

        /// <summary>
        /// All three radio buttons share this handler. Example: with Resolve checked and a selected
        /// row in groupWithErrors, the loop stops at that row and OK is disabled; choosing Delete
        /// or Ignore enables it again.
        /// </summary>
        private void optionResolve_CheckedChanged(object sender, EventArgs e)
        {
            bool canCommit = true;

            if (SelectedOption == ResolveErrorOption.Resolve) // can't resolve if any selected item is in error.
            {
                foreach (ListViewItem item in lvItems.SelectedItems)
                {
                    if (item.Group != null && item.Group.Name == "groupWithErrors")
                    {
                        canCommit = false;
                        break;
                    }
                }
            }

            btnOk.Enabled = canCommit;
        }

        /// <summary>
        /// When neither Delete nor Ignore is checked the result is Resolve, and this includes the
        /// case where no button is checked.
        /// </summary>
        public ResolveErrorOption SelectedOption
        {
            get
            {
                if (optionDelete.Checked)
                    return ResolveErrorOption.Delete;
                else if (optionIgnore.Checked)
                    return ResolveErrorOption.Ignore;
                else
                    return ResolveErrorOption.Resolve;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Null hides the link; otherwise the link shows the exception's full ToString text, stack
        /// trace included.
        /// </summary>
        public void SetLastError(Exception error)
        {
            lastError = error;

            if (error != null)
            {
                lnkLastError.Text = error.ToString();
                lnkLastError.Visible = true;
            }
            else
            {
                lnkLastError.Visible = false;
            }                       
        }

        private void lnkLastError_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.ShowEx(lastError.ToString());
        }
    }
}
