// Stand-in for Cyotek.CircularBuffer: a FIFO ring buffer of fixed capacity; a put into a full buffer overwrites the oldest items.
using System;

namespace Cyotek.Collections.Generic
{
    public class CircularBuffer<T>
    {
        private readonly T[] _buffer;
        private int _head; // index of the oldest item
        private int _size;

        public CircularBuffer(int capacity)
        {
            _buffer = new T[capacity];
        }

        /// <summary>Number of items stored.</summary>
        public int Size => _size;

        public bool IsEmpty => _size == 0;

        public void Put(T item)
        {
            _buffer[(_head + _size) % _buffer.Length] = item;
            if (_size == _buffer.Length)
                _head = (_head + 1) % _buffer.Length;
            else
                _size++;
        }

        public void Put(T[] items)
        {
            foreach (var item in items)
                Put(item);
        }

        /// <summary>Removes and returns the oldest item.</summary>
        public T Get()
        {
            if (_size == 0)
                throw new InvalidOperationException("The buffer is empty.");
            var item = _buffer[_head];
            _buffer[_head] = default;
            _head = (_head + 1) % _buffer.Length;
            _size--;
            return item;
        }

        /// <summary>Removes and returns up to count of the oldest items, oldest first.</summary>
        public T[] Get(int count)
        {
            var result = new T[Math.Min(count, _size)];
            for (var i = 0; i < result.Length; i++)
                result[i] = Get();
            return result;
        }

        public void Clear()
        {
            Array.Clear(_buffer);
            _head = 0;
            _size = 0;
        }
    }
}
