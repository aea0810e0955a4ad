using System;
using System.Windows.Forms;

namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// Base of the adapters that skin one Windows Forms control.
    /// </summary>
    internal abstract class ControlSkin<T> : ISkinControl where T : Control
    {
        protected readonly T control;

        protected ControlSkin(T control)
        {
            this.control = control;
        }

        public void SetVisible(bool visible)
        {
            control.Visible = visible;
        }

        public void SetEnabled(bool enabled)
        {
            control.Enabled = enabled;
        }
    }

    /// <summary>
    /// Base of the adapters whose control raises an action; derived classes hook OnAction to the
    /// control's event.
    /// </summary>
    internal abstract class ActionSkin<T> : ControlSkin<T>, ISkinAction where T : Control
    {
        protected ActionSkin(T control)
            : base(control)
        {
        }

        public event EventHandler Action;

        public void FireAction()
        {
            OnAction(control, EventArgs.Empty);
        }

        protected void OnAction(object sender, EventArgs e)
        {
            var handler = Action;
            if (handler != null)
                handler(this, e);
        }
    }
}
