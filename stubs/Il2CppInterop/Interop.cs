// Stand-in for Il2CppInterop, which can't be had here: the base of every game object, the
// reference array the game hands out, and a class injector that has nothing to inject into.
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _lastPointer;

        public Il2CppObjectBase() => RenewPointer();

        /// <summary>Stands in for the native object's address: unique per object.</summary>
        public nint Pointer { get; private set; }

        /// <summary>Gives a copied object its own pointer.</summary>
        internal void RenewPointer() => Pointer = (nint)Interlocked.Increment(ref _lastPointer);

        public Il2CppSystem.Type GetIl2CppType() => new Il2CppSystem.Type(GetType().Name);
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppReferenceArray<T> : Il2CppObjectBase, IEnumerable<T> where T : Il2CppObjectBase
    {
        private readonly T[] _items;

        public Il2CppReferenceArray(int length) { _items = new T[length]; }

        public int Length => _items.Length;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        /// <summary>There is no Il2Cpp runtime here, so plain .NET types need no registering.</summary>
        public static void RegisterTypeInIl2Cpp<T>() where T : class { }
    }
}
