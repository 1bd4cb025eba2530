/*
 * Stores values by integer index in fixed-size chunks, kept in a dictionary by chunk number (index
 * divided by chunk size). At most maxChunks chunks exist at once. When a write needs a new chunk
 * and the limit is reached, the chunk with the oldest timestamp is emptied and reused. Both reads
 * and writes refresh a chunk's timestamp, so eviction picks the least recently touched chunk.
 * Reads of negative indices or of absent chunks return default(T). GetMaxIndex and GetMinIndex use
 * that to find the edges of a run of non-default values.
 */
using System;
using System.Collections.Generic;

public class SSChunkData<T>
{
    /// <summary>
    /// Copy of the dictionary key, so an evicted chunk can be removed by it.
    /// </summary>
    public int _key;
    /// <summary>
    /// Set to DateTime.Now on every get or set that reaches this chunk. The lowest value is evicted
    /// first.
    /// </summary>
    public DateTime _timestamp;
    public List<T> _chunk;
}

/*
* Chunk List
*/

public class SSChunkList<T>
{
    private Dictionary<int, SSChunkData<T>> _data;

    private int _chunkSize;
    private int _maxChunks;

    public SSChunkList(int maxChunks, int chunkSize)
    {
        _data = new Dictionary<int, SSChunkData<T>>();
        _maxChunks = maxChunks;
        _chunkSize = chunkSize;
    }

    public T this[int i]
    {
        get
        {
            // Without this, a negative index would map to chunk 0 with a negative offset.
            if (i < 0)
            {
                return default(T);
            }

            // Example: with chunkSize 100, i = 250 gives key 2 and offset 50.
            int key = i / _chunkSize;
            int j = i % _chunkSize;

            if (!_data.ContainsKey(key))
            {
                return default(T);
            }

            SSChunkData<T> chunkData = _data[key];
            chunkData._timestamp = System.DateTime.Now;

            return chunkData._chunk[j];
        }
        set
        {
            // get key
            int key = i / _chunkSize;

            // get offset
            int j = i % _chunkSize;
            if (_data.ContainsKey(key))
            {
                SSChunkData<T> chunkData = _data[key];
                chunkData._timestamp = System.DateTime.Now;
                chunkData._chunk[j] = value;
            }
            else
            {
                if (_data.Keys.Count < _maxChunks)
                {
                    // add new
                    SSChunkData<T> chunkData = new SSChunkData<T>();
                    chunkData._timestamp = System.DateTime.Now;
                    // Prefilled with default(T) so that any offset can be assigned directly and
                    // unwritten slots read as default.
                    chunkData._chunk = new List<T>(_chunkSize);
                    for (int k = 0; k < _chunkSize; k++)
                    {
                        chunkData._chunk.Add(default(T));
                    }

                    chunkData._key = key;
                    chunkData._chunk[j] = value;

                    _data.Add(key, chunkData);
                }
                else
                {
                    // find oldest
                    SSChunkData<T> oldestChunkData = null;
                    // Starting from MaxValue makes the first chunk seen a candidate. On equal
                    // timestamps the earliest in enumeration order stays chosen.
                    System.DateTime oldestMatch = DateTime.MaxValue;

                    foreach (SSChunkData<T> cd in _data.Values)
                    {
                        if (cd._timestamp < oldestMatch)
                        {
                            oldestChunkData = cd;
                            oldestMatch = cd._timestamp;
                        }
                    }

                    // The chunk's list is reused: it is removed under its old key, reset to
                    // defaults and added under the new key, so its old values are lost.
                    _data.Remove(oldestChunkData._key);
                    oldestChunkData._key = key;
                    oldestChunkData._timestamp = System.DateTime.Now;
                    for (int k = 0; k < _chunkSize; k++)
                    {
                        oldestChunkData._chunk[k] = default(T);
                    }

                    oldestChunkData._chunk[j] = value;

                    _data.Add(key, oldestChunkData);
                }
            }
        }
    }

    /* find the first piece of data after this one that is null */
    public int GetMaxIndex(int baseIndex)
    {
        // Walks upward through the indexer until it reads default(T) and returns the index before
        // it. Example: with values at 5..8 and base 6, it reads 6, 7, 8 and 9, and returns 8. A
        // default at baseIndex gives baseIndex - 1. Each read refreshes chunk timestamps.
        int i = baseIndex;
        do
        {
            if (EqualityComparer<T>.Default.Equals(this[i], default(T)))
            {
                return i - 1;
            }

            i++;

        }
        while (true);
    }

    /* find the first piece of data before this one that is null */
    public int GetMinIndex(int baseIndex)
    {
        // Mirror of GetMaxIndex going downward. Because negative indices read as default, a run
        // starting at 0 stops at -1 and returns 0.
        int i = baseIndex;
        do
        {
            if (EqualityComparer<T>.Default.Equals(this[i], default(T)))
            {
                return i + 1;
            }

            i--;

        }
        while (true);
    }
}
