using CefSharp;
using com.sap.nw.nwbc.browser.chromium.util;
using System;
using System.Windows.Forms;
using System.Windows.Input;

namespace com.sap.nw.nwbc.browser.chromium.Handler
{
    public class KeyboardHandler : IKeyboardHandler
    {
        /// <summary>
        /// called when the dev tools shall be opened
        /// </summary>
        public Action InternalShowDevTools;
        /// <summary>
        /// called if the user changed the zoom level
        /// </summary>
        public Action<ZoomDirection> UserZoomLevelChange;
        /// <summary>
        /// called when the user triggered a refresh
        /// </summary>
        public Action UserRefresh;
        /// <summary>
        /// called when the user triggered a new window
        /// </summary>
        public Action UserNewWindow;
        /// <summary>
        /// called if the user released a special system key
        /// </summary>
        public Action UserSysKeyUp;
        /// <summary>
        /// called when a keyboard key gesture happened
        /// </summary>
        public Func<KeyGesture, bool> OnKeyGesture;

        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            Key key = KeyInterop.KeyFromVirtualKey(windowsKeyCode);

            // Consuming Alt or F10 key-up keeps Chromium from handling it and lets the host handle
            // the menu key.
            if (isSystemKey && type == KeyType.KeyUp)  // == WM_KEYUP
            {
                if (key == Key.LeftAlt || key == Key.F10) // => WM_SYSKEYUP
                {
                    UserSysKeyUp?.Invoke();
                    return true;
                }
            }
            return false;
        }

        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            if (type == KeyType.RawKeyDown && windowsKeyCode == (int)Keys.F12)  // == WM_KEYDOWN
            {
                InternalShowDevTools?.Invoke();
                return true;
            }
            if (type == KeyType.RawKeyDown && windowsKeyCode == (int)Keys.F5)  // == WM_KEYDOWN
            {
                UserRefresh?.Invoke();
                return true;
            }
            // Requires Control exactly. With Shift or Alt also held, the event falls through to
            // the gesture check below.
            if (type == KeyType.RawKeyDown && modifiers == CefEventFlags.ControlDown)  // == WM_KEYDOWN;  CONTROL keys
            {
                // OemMinus and Oemplus are the minus and plus (equals) keys on the main keyboard; the
                // numpad keys are not matched here.
                if (windowsKeyCode == (int)Keys.OemMinus)
                {
                    UserZoomLevelChange?.Invoke(ZoomDirection.Down);
                    return true;
                }
                if (windowsKeyCode == (int)Keys.Oemplus)
                {
                    UserZoomLevelChange?.Invoke(ZoomDirection.Up);
                    return true;
                }
                if ( windowsKeyCode == (int)Keys.D0)
                {
                    UserZoomLevelChange?.Invoke(ZoomDirection.Reset);
                    return true;
                }
                if( windowsKeyCode == (int)Keys.N)
                {
                    UserNewWindow?.Invoke();
                    return true;
                }
                if (windowsKeyCode == (int)Keys.R)
                {
                    UserRefresh?.Invoke();
                    return true;
                }
            }

            try
            {
                if (type == KeyType.RawKeyDown)  // == WM_KEYDOWN
                {
                    Key key = KeyInterop.KeyFromVirtualKey(windowsKeyCode);
                    ModifierKeys modifierKeys = ConvertModifier(modifiers);

                    bool isFunctionKey = key >= Key.F1 && key <= Key.F24; // without modifiers only function keys are checked as shortcuts
                    // F10 alone is consumed without being passed to OnKeyGesture.
                    if ( modifierKeys == ModifierKeys.None && key == Key.F10) // + ALT alone is fine
                    {
                        return true;
                    }
                    if( modifierKeys == ModifierKeys.Alt)
                    {
                        if ( key == Key.LeftAlt || key == Key.RightAlt)
                        {
                            return true;
                        }
                    }
                    // OnKeyGesture must be assigned; it is invoked without a null check.
                    if ( modifierKeys != ModifierKeys.None || isFunctionKey)
                    {
                        KeyGesture keyGesture = new KeyGesture(key, modifierKeys);
                        return OnKeyGesture.Invoke(keyGesture);
                    }
                }
            }
            catch (NotSupportedException)
            {
                // not every key and modifier combination is supported as a key gesture; such key events are ignored
            }

            return false;
        }

        #region private functions

        /// <summary>
        /// Converts the Control, Alt and Shift flags into WPF ModifierKeys. All other CEF flags are
        /// dropped.
        /// </summary>
        private ModifierKeys ConvertModifier(CefEventFlags modifiers)
        {
            ModifierKeys retVal = ModifierKeys.None;
            if ((modifiers & CefEventFlags.ControlDown) == CefEventFlags.ControlDown)
            {
                retVal = ModifierKeys.Control;
            }
            if ((modifiers & CefEventFlags.AltDown) == CefEventFlags.AltDown)
            {
                retVal |= ModifierKeys.Alt;
            }
            if ((modifiers & CefEventFlags.ShiftDown) == CefEventFlags.ShiftDown)
            {
                retVal |= ModifierKeys.Shift;
            }

            return retVal;
        }

        #endregion private functions
    }
}
