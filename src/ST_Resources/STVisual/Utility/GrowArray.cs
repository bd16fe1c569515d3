/*
 * Keeps items in an array that Add doubles when it is full, and exposes the first Count of them.
 */
using System;

namespace STVisual.Utility
{
    /// <summary>
    /// Array that grows when items are added
    /// </summary>
    public class GrowArray<T>
    {
        private T[] items;

        public int Count { get; private set; }

        public GrowArray(int capacity)
        {
            items = new T[capacity];
        }

        public GrowArray(T[] items)
        {
            // Uses the given array itself and counts all of it as items. The first Add after that
            // moves the items to a new array.
            this.items = items;
            Count = items.Length;
        }

        public T this[int index]
        {
            get
            {
                return items[index];
            }
        }

        public void Add(T item)
        {
            if (Count == items.Length)
            {
                // Max with 1 lets a capacity of 0 grow: 0, 1, 2, 4.
                Array.Resize(ref items, Math.Max(items.Length * 2, 1));
            }

            items[Count++] = item;
        }

        public T[] ToArray()
        {
            T[] result = new T[Count];
            Array.Copy(items, result, Count);
            return result;
        }
    }
}
