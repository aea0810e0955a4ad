using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.ComponentModel;
using System.Diagnostics;
using Messages = SelveNor.WinUI.Base.Messages;

namespace SelveNor
{
    /// <summary>
    /// Provides low level keyboard hooks for global processing
    /// </summary>
    public sealed class GlobalKeyboardHook : IDisposable
    {

        // Event keys used for event handlers
        private static readonly object KeyDownEventKey = new object();
        private static readonly object KeyUpEventKey = new object();

        // Stored results
        private Dictionary<Keys, HookKeyModifiers> hookedKeys = new Dictionary<Keys, HookKeyModifiers>();
        private EventHandlerList eventHandlers = new EventHandlerList();

        // Win32 hook
        private IntPtr hhook = IntPtr.Zero;
        /// <summary>
        /// Kept in a field so the delegate handed to native code is not garbage collected while the
        /// hook is installed.
        /// </summary>
        private readonly NativeMethods.KeyboardHookProc hookDelegate;

        /// <summary>
        /// Constructor
        /// </summary>
        public GlobalKeyboardHook()
        {
            // Created once so the same instance is used for every Hook call during this object's
            // lifetime.
            hookDelegate = new NativeMethods.KeyboardHookProc(hookProc);
        }

        /// <summary>
        /// Add a key to the global hooking dictionary
        /// </summary>
        public void AddKey(Keys key, HookKeyModifiers keyModifiers)
        {
            // Save results
            hookedKeys[key] = keyModifiers;
        }

        /// <summary>
        /// Fired upon a key down
        /// </summary>
        public event KeyEventHandler KeyDown
        {
            add { eventHandlers.AddHandler(KeyDownEventKey, value); }
            remove { eventHandlers.RemoveHandler(KeyDownEventKey, value); }
        }

        /// <summary>
        /// Fired upon a key up
        /// </summary>
        public event KeyEventHandler KeyUp
        {
            add { eventHandlers.AddHandler(KeyUpEventKey, value); }
            remove { eventHandlers.RemoveHandler(KeyUpEventKey, value); }
        }

        /// <summary>
        /// Hook onto to the windows message handler
        /// </summary>
        public void Hook()
        {
            // Hook onto the windows process
            hhook = NativeMethods.SetWindowsHookEx(NativeMethods.HookType.WH_KEYBOARD, hookDelegate, IntPtr.Zero, NativeMethods.GetCurrentThreadId());
        }

        /// <summary>
        /// Unhook this delegate back to windows
        /// </summary>
        public void Unhook( )
        {
            // Remove the hook
            if (hhook != IntPtr.Zero)
            {
                // Resetting the handle afterwards makes repeated Unhook calls, such as from
                // Dispose and then the finalizer, do nothing.
                NativeMethods.UnhookWindowsHookEx(hhook);
                hhook = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Unhook();
            // Drops every registered KeyDown and KeyUp handler.
            eventHandlers.Dispose();
            GC.SuppressFinalize(this);
        }

        // Destructor
        ~GlobalKeyboardHook()
        {
            // The finalizer only releases the native hook. The handler list is managed memory and
            // needs no cleanup here.
            Unhook();
        }

        /// <summary>
        /// This is true only while a non-zero handle is stored. It is false before Hook, after
        /// Unhook, or when installation returned zero.
        /// </summary>
        public bool IsHooked { get { return hhook != IntPtr.Zero; } }
        
        /// <summary>
        /// Guards against reentry. If a handler causes another key message to arrive, the nested
        /// call passes straight to the next hook.
        /// </summary>
        bool inHook = false;

        /// <summary>
        /// Process the hooked key
        /// </summary>
        private int hookProc(int code, IntPtr wParam, IntPtr lParam)
        {
            // Are we listening to this message
            if (code >= 0 && !inHook)
            {
                try
                {
                    inHook = true;

                    // Matched key, callback
                    Keys key = (Keys)wParam.ToInt32();
                    // For this hook wParam carries the virtual key code. Only one modifier set is
                    // kept per key, because AddKey overwrites earlier entries. Modifiers are
                    // checked only for keys found here.
                    if (hookedKeys.ContainsKey(key))
                    {
                        // Invoke handlers
                        HookKeyModifiers keyMods = hookedKeys[key];

                        // Default results as down
                        bool bHandled = false;

                        // Try to match the control state to the message
                        if (keyMods.IsMatch)
                        {
                            // Event args
                            KeyEventArgs kea = new KeyEventArgs(key | keyMods.KeyModifiers);

                            // Call this delegate
                            bool isKeyDown = (((lParam.ToInt64() & 0x80000000) >> 31) == 0);
                            // Bit 31 of lParam is the transition state, 0 for press and 1 for
                            // release. For example, 0xC0000001 has bit 31 set, so it is treated as
                            // key up. ToInt64 keeps the mask correct when IntPtr is 32 bits.
                            KeyEventHandler eh = (KeyEventHandler)eventHandlers[isKeyDown ? KeyDownEventKey : KeyUpEventKey];
                            // EventHandlerList yields null when no handler is registered. If a
                            // handler sets Handled, 1 is returned and the next hook is not called,
                            // so the key is swallowed.
                            if (eh != null) eh(this, kea);

                            // Handled?
                            bHandled = kea.Handled;
                        }

                        // Calling code wants to consume this key
                        if (bHandled) return 1;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed so they never unwind into native code.
                    // The key then continues down the hook chain.
                    Trace.TraceError(ex.ToString());
                }
                finally
                {
                    // Cleared in finally so a throwing handler cannot leave the hook permanently
                    // ignoring keys.
                    inHook = false;
                }
            }

            // Next hook in the chain
            return NativeMethods.CallNextHookEx(hhook, code, wParam, lParam);
        }
    }

    /// <summary>
    /// Extends <see cref="Keys" /> enumeration to include key modifiers (shift, ctrl or alt keys)
    /// </summary>
    public struct HookKeyModifiers
    {
        /// <summary>
        /// Gets a <see cref="HookKeyModifiers" /> for no key
        /// </summary>
        public static HookKeyModifiers None
        {
            // All flags are false, so IsMatch is always true and KeyModifiers is Keys.None.
            get { return new HookKeyModifiers(); }
        }

        /// <summary>
        /// Gets or sets if control should be pressed
        /// </summary>
        public bool Control { get; set; }

        /// <summary>
        /// Gets or sets if the shift key should be pressed
        /// </summary>
        public bool Shift { get; set; }

        /// <summary>
        /// Gets or sets if the alt key should be pressed
        /// </summary>
        public bool Alt { get; set; }

        /// <summary>
        /// Gets a <see cref="HookKeyModifiers" /> with only control
        /// </summary>
        public static HookKeyModifiers ControlOnly
        {
            get { return new HookKeyModifiers() { Control = true }; }
        }

        /// <summary>
        /// Gets a <see cref="HookKeyModifiers" /> with only alt
        /// </summary>
        public static HookKeyModifiers AltOnly
        {
            get { return new HookKeyModifiers() { Alt = true }; }
        }

        /// <summary>
        /// Gets a <see cref="HookKeyModifiers" /> with only shift
        /// </summary>
        public static HookKeyModifiers ShiftOnly
        {
            get { return new HookKeyModifiers() { Shift = true }; }
        }

        /// <summary>
        /// Gets a flag indicating if the key/control combination matches the current application state
        /// </summary>
        public bool IsMatch
        {
            // Checks only that each required modifier is down, on either the left or right side.
            // Extra held modifiers do not prevent a match, so ControlOnly also matches Ctrl+Shift.
            get
            {
                // If control is defined, make sure control is pressed.
                if (Control && !NativeMethods.IsVirtualKeyPressed(Keys.LControlKey) && !NativeMethods.IsVirtualKeyPressed(Keys.RControlKey))
                    return false;

                // If alt is defined, make sure alt is pressed
                if (Alt && !NativeMethods.IsVirtualKeyPressed(Keys.LMenu) && !NativeMethods.IsVirtualKeyPressed(Keys.RMenu))
                    return false;

                // If shift is defined, make sure shift is pressed
                if (Shift && !NativeMethods.IsVirtualKeyPressed(Keys.LShiftKey) && !NativeMethods.IsVirtualKeyPressed(Keys.RShiftKey))
                    return false;

                // Match
                return true;
            }
        }

        /// <summary>
        /// Gets the Keys element this hook uses
        /// </summary>
        public Keys KeyModifiers
        {
            get
            {
                // Combines the flags into Keys modifier bits. For example, Control and Shift give
                // Keys.Control | Keys.Shift, which the hook ORs with the key code for
                // KeyEventArgs.
                Keys keyReturn = Keys.None;
                if (Control)
                    keyReturn |= Keys.Control;
                if (Alt)
                    keyReturn |= Keys.Alt;
                if (Shift)
                    keyReturn |= Keys.Shift;

                // Return
                return keyReturn;
            }
        }
    }

}
