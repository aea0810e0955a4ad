/*
 * Hosts an add-in Outlook control in a resizable tool window and exposes it to callers as a
 * progress-window inspector. SetControlHost attaches the control to an inspector host. A
 * one-second timer polls whether that inspector still has a current item; when it doesn't, the
 * timer detaches the host and closes the form. While the inspector is connected, a user close only
 * hides the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using AddinExpress.MSO;
using System.ComponentModel;

namespace SelveNor
{
    [ComVisible(false)]
    public class ExternalWindowProgressHost : Form
    {
        readonly ADXOlControl olControl;

        private IContainer components;
        private Timer tmrCheckIsConnected;

        public ExternalWindowProgressHost()
        {
            InitializeComponent();

            FormUtils.FixDpi(this);

            olControl = new ADXOlControl();
            olControl.Dock = DockStyle.Fill;
            Controls.Add(olControl);
            // The timer starts here, so the first tick closes the form unless SetControlHost has
            // attached a live host by then.
            tmrCheckIsConnected.Enabled = true;
        }

        /// <summary>
        /// Callers receive the hosted control itself, typed as the inspector interface.
        /// </summary>
        public IProgressWindowInspector ProgressWindowInspector => olControl;

        public void SetControlHost(IAdxControlHost host)
        {
            olControl.ControlHost = host;
            olControl.InitControl(true);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // The host is cleared after the base close handling, so the closed form no longer
            // references the inspector.
            olControl.ControlHost = null;
        }

        private void ExternalWindowProgressHost_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close while connected becomes a hide, so the window can be shown again.
            // Closes from code, such as the timer tick, go through.
            if (e.CloseReason == CloseReason.UserClosing && IsConnected())
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void tmrCheckIsConnected_Tick(object sender, EventArgs e)
        {
            if (!IsConnected())
            {
                if (olControl != null)
                    olControl.ControlHost = null;
                Close();
            }
        }

        private bool IsConnected()
        {
            if (olControl == null)
                return false;

            var hostRef = olControl.ControlHost;

            if (hostRef == null)
                return false;

            _Inspector insp = hostRef.InspectorObj;

            object currentItem = null;
            bool isConnected = false;
            // Reading CurrentItem may throw once the inspector is gone. The empty catch leaves
            // isConnected false in that case.
            try
            {
                currentItem = insp.CurrentItem;
                isConnected = (null != currentItem);
            }
            catch
            {
            }
            finally
            {
                // The item is read only to test it for null, so its COM reference is released
                // straight away.
                if (null != currentItem)
                {
                    OutlookProcessingLogic.ReleaseComObject(currentItem);
                }
            }
            return isConnected;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmrCheckIsConnected = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tmrCheckIsConnected
            // 
            this.tmrCheckIsConnected.Interval = 1000;
            this.tmrCheckIsConnected.Tick += new System.EventHandler(this.tmrCheckIsConnected_Tick);
            // 
            // ExternalWindowProgressHost
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(624, 235);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ExternalWindowProgressHost";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExternalWindowProgressHost_FormClosing);
            this.ResumeLayout(false);

        }
    }
}
