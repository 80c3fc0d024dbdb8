// Stand-in for the game's HG library: pooled collections, and the type that the plug-in imports statically.
using System.Collections.Generic;

namespace HG
{
    public static class CollectionPool<TElement, TCollection> where TCollection : ICollection<TElement>, new()
    {
        private static readonly Stack<TCollection> pool = new Stack<TCollection>();

        public static TCollection RentCollection()
        {
            return pool.Count > 0 ? pool.Pop() : new TCollection();
        }

        public static void ReturnCollection(TCollection collection)
        {
            collection.Clear();
            pool.Push(collection);
        }
    }

    /// <summary>Only imported statically by the plug-in; nothing in it is used.</summary>
    public static class BlendableTypeArray
    {
    }
}
