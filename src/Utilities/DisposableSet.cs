using System;
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// Disposes everything added to it when it is disposed.
    /// </summary>
    public class DisposableSet : IDisposable
    {
        private readonly List<IDisposable> Items = new List<IDisposable>();

        public void AddRange(params IDisposable[] items)
        {
            lock (Items)
                Items.AddRange(items);
        }

        public void Dispose()
        {
            lock (Items)
            {
                foreach (var item in Items)
                    item.Dispose();
                Items.Clear();
            }
        }
    }

    public class DisposableAction : IDisposable
    {
        private readonly Action Action;

        public DisposableAction(Action action)
        {
            Action = action;
        }

        public void Dispose()
        {
            Action();
        }
    }
}
