using System;
using System.Collections.Generic;

namespace Utilities
{
    public interface IProperty<T> : IChangeNotifier
    {
        T Value { get; set; }
    }

    public interface IChangeNotifier
    {
        /// <summary>
        /// Raised when a change is notified.
        /// </summary>
        event Action Changed;
    }

    /// <summary>
    /// What a property's handler gets on a set: Set stores the desired value, Notify tells the
    /// subscribers.
    /// </summary>
    public class PropertyChangeData<T>
    {
        public T CurrentValue { get; }
        public T DesiredValue { get; }
        public Action Set { get; }
        public Action Notify { get; }

        public PropertyChangeData(T currentValue, T desiredValue, Action set, Action notify)
        {
            CurrentValue = currentValue;
            DesiredValue = desiredValue;
            Set = set;
            Notify = notify;
        }
    }

    public static class Property
    {
        /// <summary>
        /// Stores a set value and notifies only when it differs from the current one.
        /// </summary>
        public static IProperty<T> FromValue<T>(T value)
        {
            return FromValue(value, data =>
            {
                if (!EqualityComparer<T>.Default.Equals(data.CurrentValue, data.DesiredValue))
                {
                    data.Set();
                    data.Notify();
                }
            });
        }

        public static IProperty<T> FromValue<T>(T value, Action<PropertyChangeData<T>> handler)
        {
            return new ValueProperty<T>(value, handler);
        }

        private class ValueProperty<T> : IProperty<T>
        {
            private T _Value;
            private readonly Action<PropertyChangeData<T>> Handler;

            public event Action Changed;

            public ValueProperty(T value, Action<PropertyChangeData<T>> handler)
            {
                _Value = value;
                Handler = handler;
            }

            public T Value
            {
                get => _Value;
                set => Handler(new PropertyChangeData<T>(_Value, value, () => _Value = value, () => Changed?.Invoke()));
            }
        }
    }

    public static class PropertySource
    {
        /// <summary>
        /// Calls the action with the current value at once and on each notified change.
        /// </summary>
        public static IDisposable Subscribe<T>(IProperty<T> property, Action<T> action)
        {
            return Subscribe(() => action(property.Value), property);
        }

        public static IDisposable MergeSubscribe<T1, T2>(IProperty<T1> property1, IProperty<T2> property2, Action<T1, T2> action)
        {
            return Subscribe(() => action(property1.Value, property2.Value), property1, property2);
        }

        private static IDisposable Subscribe(Action action, params IChangeNotifier[] properties)
        {
            action();
            foreach (var property in properties)
                property.Changed += action;
            return new DisposableAction(() =>
            {
                foreach (var property in properties)
                    property.Changed -= action;
            });
        }
    }
}
