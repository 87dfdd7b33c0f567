using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Utilities
{
    public interface ICountable<out T> : IEnumerable<T>
    {
        int Count { get; }
    }

    public static class Countable
    {
        public static ICountable<T> Empty<T>()
        {
            return new CountableCollection<T>(new T[0]);
        }

        public static ICountable<T> ToCountable<T>(this IEnumerable<T> source)
        {
            return new CountableCollection<T>(source.ToList());
        }

        private class CountableCollection<T> : ReadOnlyCollection<T>, ICountable<T>
        {
            public CountableCollection(IList<T> items) : base(items)
            {
            }
        }
    }
}
