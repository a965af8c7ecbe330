/*
 * Keeps a process-wide table of byte ring buffers keyed by Guid, so one thread can append received
 * bytes while others drain them by id. AddBuffer creates a buffer with room for 500,000 bytes and
 * RemoveBuffer drops it. Reads and writes for Guid.Empty, or for an id that was never added or was
 * removed, do nothing and return null or an empty result. ListAccessLock guards the list itself,
 * and ReadLock, one lock shared by every buffer, guards buffer contents. The two locks are never
 * held at once, because each call finds its buffer first and only then locks the contents.
 */
namespace Privivia.ObdeRex.Domain.Entities.Net
{
    using System;
    using global::System.Collections.Generic;
    using global::System.Linq;

    using Common.Extensions;

    using Cyotek.Collections.Generic;

    /// <summary>Just some test stuff to reduce risks of select process..</summary>
    public static class GlobalDataExchangeHub
    {
        /// <summary>The buffer list.</summary>
        private static readonly List<KeyValuePair<Guid, CircularBuffer<byte>>> BufferList = new();

        /// <summary>The data lock.</summary>
        private static readonly object ReadLock = new();

        /// <summary>The data lock.</summary>
        private static readonly object ListAccessLock = new();

        /// <summary>The buffer.</summary>
        /// <param name="bufferId">The buffer id.</param>
        /// <returns>The buffer<see cref="CircularBuffer{T}"/>.</returns>
        private static CircularBuffer<byte> GetBuffer(Guid bufferId)
        {
            // Lookup is a linear scan under ListAccessLock; if an id was added twice, the first
            // entry added wins.
            lock (ListAccessLock)
            {
                if (bufferId.IsDefault())
                {
                    return null;
                }

                // When no key matches, FirstOrDefault gives the default pair, whose Value is null.
                var bufferset = BufferList.FirstOrDefault(a => a.Key == bufferId);

                if (!bufferset.IsDefault())
                {
                    return bufferset.Value;
                }
            }

            return null;
        }

        /// <summary>The check and get buffer.</summary>
        /// <param name="bufferId">The buffer id.</param>
        /// <returns>The <see cref="(bool, CircularBuffer{T})"/>.</returns>
        private static (bool, CircularBuffer<byte>) CheckAndGetBuffer(Guid bufferId)
        {
            var found = false;
            CircularBuffer<byte> value = null;

            // Empty ids are turned away before GetBuffer takes the list lock; found is true only
            // when a non-null buffer came back.
            if (!bufferId.IsDefault())
            {
                var buffer = GetBuffer(bufferId);

                if (buffer != null)
                {
                    found = true;
                    value = buffer;
                }
            }

            return (found, value);
        }

        /// <summary>The write single data.</summary>
        /// <param name="bufferId">The buffer id.</param>
        /// <param name="newData">The new data.</param>
        public static void WriteSingleData(Guid bufferId, byte newData)
        {
            var (found, value) = CheckAndGetBuffer(bufferId);

            if (found)
            {
                // Writes to every buffer go through the one shared ReadLock, so writers on
                // different ids also wait for each other.
                lock (ReadLock)
                {
                    value.Put(newData);
                }
            }
        }

        /// <summary>The write all data.</summary>
        /// <param name="bufferId">The buffer id.</param>
        /// <param name="newData">The new data.</param>
        public static void WriteAllData(Guid bufferId, byte[] newData)
        {
            var (found, value) = CheckAndGetBuffer(bufferId);

            if (found)
            {
                lock (ReadLock)
                {
                    value.Put(newData);
                }
            }
        }

        /// <summary>The read single data.</summary>
        /// <param name="bufferId">The buffer id.</param>
        public static byte? ReadSingleData(Guid bufferId)
        {
            // Null means either that no such buffer exists or that it holds nothing; a stored byte
            // 0 comes back as 0.
            byte? result = default;

            var (found, value) = CheckAndGetBuffer(bufferId);

            if (found)
            {
                lock (ReadLock)
                {
                    if (!value.IsEmpty)
                    {
                        result = value.Get();
                    }
                }
            }

            return result;
        }

        /// <summary>The read all data.</summary>
        /// <param name="bufferId">The buffer id.</param>
        public static byte[] ReadAllData(Guid bufferId)
        {
            byte[] result = Array.Empty<byte>();

            var (found, value) = CheckAndGetBuffer(bufferId);

            if (found)
            {
                lock (ReadLock)
                {
                    // An unknown id gives an empty array, but a known buffer that is empty gives
                    // null, so callers must handle both.
                    if (value.IsEmpty)
                    {
                        return null;
                    }

                    // Size is the count of bytes currently stored, so Get(size) drains the buffer
                    // completely: with 3 bytes queued, the call returns those 3 in arrival order
                    // and leaves the buffer empty.
                    var size = value.Size;
                    result = value.Get(size);
                }
            }

            return result;
        }

        /// <summary>The reset buffer.</summary>
        /// <param name="bufferId">The buffer id.</param>
        public static void ResetBuffer(Guid bufferId)
        {
            var (found, value) = CheckAndGetBuffer(bufferId);

            if (found)
            {
                lock (ReadLock)
                {
                    // Clear discards the queued bytes but leaves the buffer registered under its
                    // id.
                    value.Clear();
                }
            }
        }

        /// <summary>The add buffer.</summary>
        /// <param name="bufferId">The buffer id.</param>
        public static void AddBuffer(Guid bufferId)
        {
            lock (ListAccessLock)
            {
                if (!bufferId.IsDefault())
                {
                    var buffer = new CircularBuffer<byte>(500_000);

                    // Ids are not checked for duplicates: adding an id twice stores two entries,
                    // and lookups and RemoveBuffer act only on the first.
                    BufferList.Add(new KeyValuePair<Guid, CircularBuffer<byte>>(bufferId, buffer));
                }
            }
        }

        /// <summary>The remove buffer.</summary>
        /// <param name="bufferId">The buffer id.</param>
        public static void RemoveBuffer(Guid bufferId)
        {
            lock (ListAccessLock)
            {
                if (!bufferId.IsDefault())
                {
                    var bufferset = BufferList.FirstOrDefault(a => a.Key == bufferId);

                    if (!bufferset.IsDefault())
                    {
                        BufferList.Remove(bufferset);
                    }
                }
            }
        }
    }
}
