// Stand-in for Il2CppSystem (the game's own copy of the .NET base library, reached through
// Il2CppInterop), which can't be had here: a type's name, and a list over the ordinary .NET list.
using System.Collections;
using System.Collections.Generic;

namespace Il2CppSystem
{
    public class Type
    {
        internal Type(string name) { Name = name; }

        public string Name { get; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : IEnumerable<T>
    {
        private readonly global::System.Collections.Generic.List<T> _items = new global::System.Collections.Generic.List<T>();

        public int Count => _items.Count;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Add(T item) => _items.Add(item);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
