/*
 * Keeps Guid keys mapped to byte values in an append-only log on a stream, either in memory or in
 * a file. The constructor replays the log once to build an in-memory index of where each key's
 * latest value starts and how long it is. Put and Remove only ever append records and update that
 * index. Get seeks to the indexed spot and checks the stored checksum. Every public member except
 * Dispose holds the lock on the index, which also guards the shared stream position.
 */
namespace Manager.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    // The project's own file store: Guid keys to byte values, one file per business.
    // The file is a log of records, each: key (16 bytes), length (4 bytes, -1 removes the key), checksum (4 bytes), value.
    // Opening reads the log; a record that cannot be read back intact makes Get of its key raise FileCorruptedException.
    public sealed class PersistentDictionary : IDisposable
    {
        /// <summary>
        /// 16 bytes of key, 4 of length and 4 of checksum come before each value.
        /// </summary>
        const int HeaderSize = 24;

        readonly Stream stream;

        /// <summary>
        /// Item1 is the value's offset in the stream and Item2 its length; Item1 of -1 marks a key
        /// whose value could not be located.
        /// </summary>
        readonly Dictionary<Guid, Tuple<long, int>> index = new Dictionary<Guid, Tuple<long, int>>();

        public PersistentDictionary() : this(new MemoryStream())
        {
        }

        public PersistentDictionary(string path) : this(new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
        {
        }

        PersistentDictionary(Stream stream)
        {
            this.stream = stream;
            var header = new byte[HeaderSize];
            var position = 0L;
            // A value of 10 bytes in a record at 0 sits at 24..33, and the next record starts at
            // 34.
            while (position < stream.Length)
            {
                stream.Position = position;
                // Fewer than 16 bytes left means not even the key is complete.
                if (Read(header) < 16)
                {
                    // a key cut short: nothing of the record can be read, so later records go in its place
                    stream.SetLength(position);
                    break;
                }
                var key = new Guid(header.AsSpan(0, 16));
                // A header cut short before its 24 bytes gets int.MinValue, so it falls into the
                // damaged-tail branch below.
                var length = position + HeaderSize <= stream.Length ? BitConverter.ToInt32(header, 16) : int.MinValue;
                if (length == -1)
                {
                    // A removal record (length -1) has no value bytes, so the next record follows
                    // straight after its header.
                    index.Remove(key);
                    position += HeaderSize;
                    continue;
                }
                if (length < 0 || position + HeaderSize + length > stream.Length)
                {
                    // damaged tail: the key is known, its value is not
                    index[key] = Tuple.Create(-1L, 0);
                    break;
                }
                index[key] = Tuple.Create(position + HeaderSize, length);
                position += HeaderSize + length;
            }
        }

        public IEnumerable<Guid> Keys
        {
            get
            {
                // Copied so that callers can enumerate while other threads change the index.
                lock (index)
                    return index.Keys.ToArray();
            }
        }

        public byte[] Get(Guid key)
        {
            lock (index)
            {
                Tuple<long, int> entry;
                if (!index.TryGetValue(key, out entry))
                    throw new KeyNotFoundException();
                if (entry.Item1 >= 0)
                {
                    var value = new byte[entry.Item2];
                    var checksum = new byte[4];
                    // The checksum field is the last 4 header bytes, just before the value.
                    stream.Position = entry.Item1 - 4;
                    if (Read(checksum) == 4 && Read(value) == value.Length && BitConverter.ToUInt32(checksum, 0) == Checksum(key, value))
                        return value;
                }
                // Reached both for keys marked unreadable at opening and for short reads or
                // checksum mismatches.
                throw new FileCorruptedException("The value of " + key + " cannot be read.");
            }
        }

        public void Put(Guid key, byte[] value)
        {
            lock (index)
            {
                var position = Append(key, value.Length, Checksum(key, value), value);
                // Append returns the record's start, so the value begins HeaderSize bytes later.
                index[key] = Tuple.Create(position + HeaderSize, value.Length);
            }
        }

        public void Remove(Guid key)
        {
            lock (index)
            {
                // A key that is not present writes no record.
                if (index.Remove(key))
                    Append(key, -1, 0, new byte[0]);
            }
        }

        public byte[] ToArray()
        {
            lock (index)
            {
                // The whole log, superseded records and removal records included.
                var bytes = new byte[stream.Length];
                stream.Position = 0;
                Read(bytes);
                return bytes;
            }
        }

        public void Dispose()
        {
            stream.Dispose();
        }

        long Append(Guid key, int length, uint checksum, byte[] value)
        {
            var position = stream.Seek(0, SeekOrigin.End);
            var record = new byte[HeaderSize + value.Length];
            key.ToByteArray().CopyTo(record, 0);
            BitConverter.GetBytes(length).CopyTo(record, 16);
            BitConverter.GetBytes(checksum).CopyTo(record, 20);
            value.CopyTo(record, HeaderSize);
            stream.Write(record, 0, record.Length);
            stream.Flush();
            return position;
        }

        int Read(byte[] buffer)
        {
            var total = 0;
            int read;
            // Stream.Read may return fewer bytes than asked, so it loops until the buffer is full
            // or the stream ends (0).
            while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
                total += read;
            return total;
        }

        // FNV-1a over the key and the value
        static uint Checksum(Guid key, byte[] value)
        {
            // The literal exceeds int, so hash is a uint and the multiplication wraps modulo 2^32.
            var hash = 2166136261;
            foreach (var b in key.ToByteArray().Concat(value))
                hash = (hash ^ b) * 16777619;
            return hash;
        }
    }
}
