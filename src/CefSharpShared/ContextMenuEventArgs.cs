using System;
using System.Collections.Generic;
using CefSharp;
using Utilities;

namespace CefSharpShared
{
    /// <summary>
    /// The menu that RunMenu subscribers build.
    /// </summary>
    public class ContextMenuEventArgs : EventArgs
    {
        public List<ContextMenuItem> Items { get; } = new List<ContextMenuItem>();
    }

    /// <summary>
    /// An item with null Data is a separator.
    /// </summary>
    public class ContextMenuItem
    {
        public ContextMenuItemData Data { get; }

        public ContextMenuItem(ContextMenuItemData data)
        {
            Data = data;
        }
    }

    /// <summary>
    /// The command is an action of the host or a command of the browser.
    /// </summary>
    public class ContextMenuItemData
    {
        public string Label { get; }
        public Either<Action, CefMenuCommand> Command { get; }
        public bool Enabled { get; }

        public ContextMenuItemData(string label, Either<Action, CefMenuCommand> command, bool enabled = true)
        {
            Label = label;
            Command = command;
            Enabled = enabled;
        }
    }
}
