/*
 * Replaces the browser's context menu with items supplied by the handlers of the RunMenu event and
 * runs the chosen item's callback. Each time a menu opens, custom actions get fresh command ids
 * starting at UserFirst. The ids go into a table that OnContextMenuCommand looks up, while
 * built-in commands go to the model unchanged. If the event has no handlers or they return no
 * items, the default menu stays as it is.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CefSharp;
using CefSharpShared;
using Utilities;

namespace CefSharpServer
{
    /// <summary>
    /// Manages the context menus.
    /// </summary>
    public class ContextMenuHandler : IContextMenuHandler
    {
        public event EventHandler<ContextMenuEventArgs> RunMenu;

        /// <summary>
        /// Rebuilt each time a menu opens, so ids refer only to the menu currently shown.
        /// </summary>
        private Dictionary<CefMenuCommand, Action> Actions;

        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            Actions = new Dictionary<CefMenuCommand, Action>();

            var runMenu = RunMenu;
            if (runMenu != null)
            {
                var args = new ContextMenuEventArgs();
                runMenu(this, args);

                if (args.Items.Count > 0)
                {
                    int customId = 0;
                    // The model is cleared only after items are known, so an empty item list
                    // leaves the default menu in place.
                    model.Clear();
                    foreach (var item in args.Items)
                    {
                        var data = item.Data;
                        // An item with null Data becomes a separator.
                        if (data != null)
                        {
                            // A custom action gets the next id and a table entry; a built-in CEF
                            // command is added under its own id.
                            data.Command.Do(action =>
                            {
                                // The postfix increment numbers custom items in order: the third
                                // custom item gets UserFirst + 2.
                                CefMenuCommand id = CefMenuCommand.UserFirst + customId++;
                                model.AddItem(id, data.Label);
                                Actions[id] = action;
                            }).ElseDo(cefCommand => model.AddItem(cefCommand, data.Label));
                            // The item just added is the last one in the model, so Count - 1
                            // addresses it.
                            model.SetEnabledAt(model.Count - 1, data.Enabled);
                        }
                        else
                            model.AddSeparator();
                    }
                }
            }
        }

        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            // Actions is null until a menu has opened; unknown ids return false, which leaves
            // built-in commands to the browser.
            if (Actions != null && Actions.TryGetValue(commandId, out var action))
            {
                action();
                return true;
            }
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {

        }

        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            // Returning false leaves the browser to show the menu from the model prepared above.
            return false;
        }
    }
}
