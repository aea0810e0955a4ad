/*
 * Adds to the shared SkinFactory the adapters that present the standard Windows Forms controls
 * through the skin interfaces. Each adapter keeps the control it wraps and passes property reads
 * and writes straight through; the button, check box and list view adapters also hook a control
 * event to OnAction. Because SkinFactory.Create walks up base classes, the Control registration
 * turns any control into a button unless a nearer class has its own ISkinButton adapter. Register
 * has to run before forms create skins.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using SelveNor.WinUI.Skins.Controls;

namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// Registers the adapters that skin the standard Windows Forms controls.
    /// </summary>
    public static class WindowsFormsSkinFactory
    {
        public static void Register()
        {
            var factory = SkinFactory.Instance;

            // Any control can serve as a button through its Click.
            factory.Register<ISkinButton, Control>(c => new ButtonSkin(c));
            // ToolStripItem does not derive from Control, so the Control registration never
            // reaches it and it needs its own adapter.
            factory.Register<ISkinButton, ToolStripItem>(c => new ToolStripItemSkin(c));
            factory.Register<ISkinCheckBox, CheckBox>(c => new CheckBoxSkin(c));
            factory.Register<ISkinListSelector, ComboBox>(c => new ComboBoxSkin(c));
            factory.Register<ISkinMultipleSelector, ListView>(c => new ListViewSkin(c));
            factory.Register<ISkinProgress, ProgressBar>(c => new ProgressBarSkin(c));
            factory.Register<ISkinDateSelector, DateTimePicker>(c => new DateTimePickerSkin(c));
            factory.Register<ISkinNumericSelector, NumericUpDown>(c => new NumericUpDownSkin(c));
        }

        sealed class ButtonSkin : ActionSkin<Control>, ISkinButton
        {
            public ButtonSkin(Control control)
                : base(control)
            {
                control.Click += OnAction;
            }
        }

        /// <summary>
        /// The item's Click goes through FireAction, so a real click and a call to FireAction both
        /// raise Action with this skin as the sender.
        /// </summary>
        sealed class ToolStripItemSkin : ISkinButton
        {
            readonly ToolStripItem item;

            public ToolStripItemSkin(ToolStripItem item)
            {
                this.item = item;
                item.Click += (s, e) => FireAction();
            }

            public event EventHandler Action;

            public void FireAction()
            {
                // The delegate is copied first, so a listener removed between the check and the
                // call cannot cause a NullReferenceException.
                var handler = Action;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }

            public void SetVisible(bool visible)
            {
                item.Visible = visible;
            }

            public void SetEnabled(bool enabled)
            {
                item.Enabled = enabled;
            }
        }

        sealed class CheckBoxSkin : ActionSkin<CheckBox>, ISkinCheckBox
        {
            public CheckBoxSkin(CheckBox control)
                : base(control)
            {
                // Setting Selected to a different value raises CheckedChanged as well and so
                // reaches OnAction; setting the value it already has does not.
                control.CheckedChanged += OnAction;
            }

            public bool Selected
            {
                get { return control.Checked; }
                set { control.Checked = value; }
            }
        }

        sealed class ComboBoxSkin : ControlSkin<ComboBox>, ISkinListSelector
        {
            public ComboBoxSkin(ComboBox control)
                : base(control)
            {
            }

            public int SelectedIndex
            {
                get { return control.SelectedIndex; }
                // -1 clears the choice; any other index outside the rows throws
                // ArgumentOutOfRangeException.
                set { control.SelectedIndex = value; }
            }

            public void SetItems(string[] items)
            {
                // BeginUpdate holds off repainting until all rows are in, and finally makes sure
                // EndUpdate runs even if AddRange throws, for example on a null array.
                control.BeginUpdate();
                try
                {
                    control.Items.Clear();
                    control.Items.AddRange(items);
                }
                finally
                {
                    control.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Each row keeps its object in Tag. With custom draw on, the handler paints the row's
        /// background, then the row's image and text are drawn over it.
        /// </summary>
        sealed class ListViewSkin : ActionSkin<ListView>, ISkinMultipleSelector
        {
            /// <summary>
            /// DrawItem and DrawSubItem fire only while OwnerDraw is on, which EnableCustomDraw
            /// switches; column headers are always left to default painting.
            /// </summary>
            public ListViewSkin(ListView control)
                : base(control)
            {
                control.SelectedIndexChanged += OnAction;
                control.DrawItem += OnDrawItem;
                control.DrawSubItem += OnDrawSubItem;
                control.DrawColumnHeader += (s, e) => e.DrawDefault = true;
            }

            public event EventHandler<ItemDrawEventArgs> ItemCustomDraw;

            public bool EnableCustomDraw
            {
                // Turning OwnerDraw off hands all painting back to the control, so ItemCustomDraw
                // stops being raised.
                set { control.OwnerDraw = value; }
            }

            public object[] GetItems()
            {
                // Rows added by other code without a Tag show up here as null.
                return control.Items.Cast<ListViewItem>().Select(row => row.Tag).ToArray();
            }

            public object[] GetSelectedItems()
            {
                return control.SelectedItems.Cast<ListViewItem>().Select(row => row.Tag).ToArray();
            }

            public void AddItem(string text, string toolTip, object item, Func<Image> imageFactory)
            {
                var row = new ListViewItem(text) { Tag = item, ToolTipText = toolTip };

                // Images are kept by the row's text, so files of the same name share one image.
                if (imageFactory != null && !string.IsNullOrEmpty(text))
                {
                    // The image list is created only once the first image is needed, with 32-bit
                    // depth so alpha transparency is kept.
                    if (control.SmallImageList == null)
                        control.SmallImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit };

                    if (!control.SmallImageList.Images.ContainsKey(text))
                    {
                        var image = imageFactory();
                        if (image != null)
                            control.SmallImageList.Images.Add(text, image);
                    }
                    // The key is set even when the factory returned null; such a row shows no
                    // image, and the next row with the same text calls its factory again.
                    row.ImageKey = text;
                }

                // Once any row has a tooltip, tooltips stay on; rows added later without one do
                // not turn them off.
                if (!string.IsNullOrEmpty(toolTip))
                    control.ShowItemToolTips = true;

                control.Items.Add(row);
            }

            ListViewItem FindRow(object item)
            {
                // Equals copes with a null Tag and uses the item's own equality; only the first
                // match is returned, so for duplicate items RemoveItem and SetSelected touch only
                // the first row.
                return control.Items.Cast<ListViewItem>().FirstOrDefault(row => Equals(row.Tag, item));
            }

            public void RemoveItem(object item)
            {
                var row = FindRow(item);
                if (row != null)
                    control.Items.Remove(row);
            }

            public void SetSelected(object item, bool selected)
            {
                var row = FindRow(item);
                if (row != null)
                    row.Selected = selected;
            }

            void OnDrawItem(object sender, DrawListViewItemEventArgs e)
            {
                // Every row reports BeforeDrawBackground, and a selected row adds BeforeDrawFocus.
                var phases = DrawPhase.BeforeDrawBackground;
                if (e.Item.Selected)
                    phases |= DrawPhase.BeforeDrawFocus;

                var args = new ItemDrawEventArgs(e.Item.Tag, phases, e.Graphics, e.Bounds);
                var handler = ItemCustomDraw;
                if (handler != null)
                    handler(this, args);

                // The highlight colours are used only when the list paints the background itself;
                // a row the handler painted keeps its ForeColor text even when selected.
                bool highlight = !args.Handled && e.Item.Selected;
                if (!args.Handled)
                {
                    if (highlight)
                        e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
                    else
                        e.DrawBackground();
                    if (e.Item.Focused)
                        e.DrawFocusRectangle();
                }

                var images = e.Item.ImageList;
                // ContainsKey is needed because a row can carry a key whose image was never
                // stored.
                if (images != null && !string.IsNullOrEmpty(e.Item.ImageKey) && images.Images.ContainsKey(e.Item.ImageKey))
                    e.Graphics.DrawImage(images.Images[e.Item.ImageKey], new Rectangle(e.Item.GetBounds(ItemBoundsPortion.Icon).Location, images.ImageSize));

                // The label is drawn whether or not the handler painted the row; NoPrefix keeps an
                // ampersand visible and EndEllipsis cuts long names.
                TextRenderer.DrawText(e.Graphics, e.Item.Text, e.Item.Font, e.Item.GetBounds(ItemBoundsPortion.Label),
                    highlight ? SystemColors.HighlightText : e.Item.ForeColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }

            void OnDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
            {
                // The first column is drawn with its row in OnDrawItem.
                if (e.ColumnIndex > 0)
                    e.DrawText(TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        /// <summary>
        /// The text is shown as the bar's tooltip.
        /// </summary>
        sealed class ProgressBarSkin : ControlSkin<ProgressBar>, ISkinProgress
        {
            /// <summary>
            /// Stays null until the first non-null text arrives, and is disposed together with the
            /// bar.
            /// </summary>
            ToolTip toolTip;

            public ProgressBarSkin(ProgressBar control)
                : base(control)
            {
            }

            public void SetProgress(int value, string text)
            {
                // ProgressBar.Value throws outside its range, so the value is clamped first: with
                // 0 to 100, 130 becomes 100 and -5 becomes 0.
                control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, value));

                if (toolTip == null && text != null)
                {
                    toolTip = new ToolTip();
                    control.Disposed += (s, e) => toolTip.Dispose();
                }
                // Once it exists the tooltip is kept, and a null text just clears its caption.
                if (toolTip != null)
                    toolTip.SetToolTip(control, text);
            }
        }

        sealed class DateTimePickerSkin : ControlSkin<DateTimePicker>, ISkinDateSelector
        {
            public DateTimePickerSkin(DateTimePicker control)
                : base(control)
            {
            }

            public DateTime MinValue
            {
                get { return control.MinDate; }
                set { control.MinDate = value; }
            }

            public DateTime MaxValue
            {
                get { return control.MaxDate; }
                set { control.MaxDate = value; }
            }

            public DateTime SelectedDate
            {
                get { return control.Value; }
                // DateTimePicker throws ArgumentOutOfRangeException for a date outside MinDate and
                // MaxDate.
                set { control.Value = value; }
            }
        }

        /// <summary>
        /// An empty box reads as null.
        /// </summary>
        sealed class NumericUpDownSkin : ControlSkin<NumericUpDown>, ISkinNumericSelector
        {
            public NumericUpDownSkin(NumericUpDown control)
                : base(control)
            {
            }

            public int MinValue
            {
                // The decimal cast cuts off any fraction, so 2.7 reads as 2, and throws
                // OverflowException beyond the int range.
                get { return (int)control.Minimum; }
                set { control.Minimum = value; }
            }

            public int MaxValue
            {
                get { return (int)control.Maximum; }
                set { control.Maximum = value; }
            }

            public int? Value
            {
                // An empty text, whether the user emptied the box or the setter did, counts as no
                // value even though Value still holds a number.
                get { return string.IsNullOrEmpty(control.Text) ? (int?)null : (int)control.Value; }
                set
                {
                    if (value == null)
                    {
                        control.Text = string.Empty;
                        return;
                    }
                    // NumericUpDown.Value throws outside its range, so the value is clamped first:
                    // with a Maximum of 100, 150 is stored as 100.
                    control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, value.Value));
                    // The text is set too, since an emptied box keeps its old Value.
                    control.Text = control.Value.ToString(CultureInfo.CurrentCulture);
                }
            }
        }
    }
}
