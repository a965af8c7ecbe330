// Stand-in for the CircularStack package: a LIFO stack of fixed capacity; a push onto a full stack drops the oldest item.
using System;

namespace CircularStack
{
    public class CircularStack<T>
    {
        private readonly T[] _items;
        private int _top; // index the next push writes to
        private int _count;

        public CircularStack(int capacity)
        {
            _items = new T[capacity];
        }

        public bool IsEmpty => _count == 0;

        public void Push(T item)
        {
            _items[_top] = item;
            _top = (_top + 1) % _items.Length;
            _count = Math.Min(_count + 1, _items.Length);
        }

        /// <summary>Removes and returns the newest item.</summary>
        public T Pop()
        {
            if (_count == 0)
                throw new InvalidOperationException("The stack is empty.");
            _top = (_top - 1 + _items.Length) % _items.Length;
            var item = _items[_top];
            _items[_top] = default;
            _count--;
            return item;
        }
    }
}
