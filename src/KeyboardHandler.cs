/*
 * Passes CEF key events through WinForms message preprocessing, so application message filters and
 * the control's own key handling see them before the page does. The key type is turned into the
 * matching Windows message and built on the UI thread, and the outcome is mapped onto CEF's two
 * answers: consume the key, or mark it as a shortcut. Tab and the arrow keys leave early,
 * unhandled.
 */
using CefSharp;
using System.Windows.Forms;

namespace CefSharpServer
{
    public class KeyboardHandler : IKeyboardHandler
    {
        /// <summary>
        /// Called just before a key event is handled by the browser.
        /// </summary>
        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // Cleared up front so every early return reports that the key is not a shortcut.
            isKeyboardShortcut = false;

            // Used to forward keys that are not normally forwarded (like tab) to our parent UI.
            if (windowsKeyCode == (int)Keys.Tab || windowsKeyCode == (int)Keys.Left || windowsKeyCode == (int)Keys.Up || windowsKeyCode == (int)Keys.Down || windowsKeyCode == (int)Keys.Right)
                return false;

            bool result = false;

            // Assumes a WinForms control; for any other IWebBrowser, control is null and Invoke
            // below throws.
            var control = browserControl as Control;

            // Stays 0 for any KeyType other than the three handled below.
            var eventMessage = 0;
            switch (type)
            {
                case KeyType.RawKeyDown:
                    if (isSystemKey)
                        eventMessage = 0x0104; // WM_SYSKEYDOWN
                    else
                        eventMessage = 0x0100; // WM_KEYDOWN
                    break;
                case KeyType.KeyUp:
                    if (isSystemKey)
                        eventMessage = 0x0105; // WM_SYSKEYUP
                    else
                        eventMessage = 0x0101; // WM_KEYUP
                    break;
                case KeyType.Char:
                    if (isSystemKey)
                        eventMessage = 0x0106; // WM_SYSCHAR
                    else
                        eventMessage = 0x0102; // WM_CHAR
                    break;
            }

            var preProcessControlState = PreProcessControlState.MessageNotNeeded;
            // Invoke blocks this CEF thread until the UI thread has run the lambda, so
            // preProcessControlState is set before it is read below.
            control.Invoke(new System.Action(() =>
            {
                //Create the message and call PreProcessControlMessage, this allows processing of WinForms Messages, see https://msdn.microsoft.com/en-us/library/system.windows.forms.control.preprocesscontrolmessage
                var message = new Message
                {
                    HWnd = control.Handle,
                    Msg = eventMessage,
                    WParam = new System.IntPtr(windowsKeyCode),
                    LParam = new System.IntPtr(nativeKeyCode)
                };

                //if this function call returns true, then key will be consumed: we don't want it
                if (Application.FilterMessage(ref message))
                {
                    preProcessControlState = PreProcessControlState.MessageProcessed;
                    return;
                }

                preProcessControlState = control.PreProcessControlMessage(ref message);
            }));

            // MessageNeeded marks the key as a shortcut for CEF, and MessageProcessed consumes it.
            // MessageNotNeeded leaves both false, so the page receives the key normally.
            if (preProcessControlState == PreProcessControlState.MessageNeeded)
            {
                //If this is a keyboard message, tell CEF to forward it along
                isKeyboardShortcut = true;
            }
            else if (preProcessControlState == PreProcessControlState.MessageProcessed)
            {
                //Don't let CEF handle our message!
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Never consumes a key after the page has seen it.
        /// </summary>
        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            return false;
        }
    }
}
