// Stand-in for the parts of the Nemerle runtime that the tasks use (NuGet does not serve it):
// the immutable list, NList.FromArray and the two-field tuple.
using System.Collections;
using System.Collections.Generic;

namespace Nemerle.Core
{
#pragma warning disable CS8981 // the runtime's own lower-case name
    /// <summary>
    /// An immutable list that enumerates its items in order.
    /// </summary>
    public sealed class list<T> : IEnumerable<T>
    {
        private readonly T[] _items;

        public list(IEnumerable<T> items)
        {
            _items = new List<T>(items).ToArray();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>) _items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
#pragma warning restore CS8981
}

namespace Nemerle.Collections
{
    public static class NList
    {
        public static Nemerle.Core.list<T> FromArray<T>(T[] array)
        {
            return new Nemerle.Core.list<T>(array);
        }
    }
}

namespace Nemerle.Builtins
{
    public sealed class Tuple<T0, T1>
    {
        public readonly T0 Field0;
        public readonly T1 Field1;

        public Tuple(T0 field0, T1 field1)
        {
            Field0 = field0;
            Field1 = field1;
        }
    }
}
