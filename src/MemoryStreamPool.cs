/*
 * Pool of reusable MemoryStream objects, guarded by a lock on the pool list. GetStream hands out
 * the first entry with no user and adds a new entry when none is free. ReleaseStream and
 * ReleaseStreams empty the stream and clear its user so it can be handed out again. The pool only
 * grows, and Dispose disposes every stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class MemoryStreamPool : IMemoryStreamPool, IDisposable
{
    private bool disposed = false;

    /// <summary>
    /// Each entry pairs a stream with the object currently using it; a null User marks the entry as
    /// free.
    /// </summary>
    private List<PooledStream> pool = null;

    public MemoryStreamPool(int initialStreamCount = 0)
    {
        pool = new List<PooledStream>(initialStreamCount);
        for (int index = 0; index < initialStreamCount; index++)
        {
            pool.Add(new PooledStream());
        }
    }

    ~MemoryStreamPool()
    {
        this.Dispose(false);
    }

    /// <summary>
    /// Number of stream currently pooled.
    /// </summary>
    public int NumberOfStreamPooled
    {
        get
        {
            // Counts every entry, whether in use or free.
            lock (pool)
            {
                return pool.Count;
            }
        }
    }

    /// <summary>
    /// Get an available <see cref="MemoryStream"/> or create a new one.
    /// </summary>
    public MemoryStream GetStream(object user)
    {
        MemoryStream stream = null;

        #region Thread-Safe Code
        lock (pool)
        {
            for (int i = 0; i < pool.Count; i++)
            {
                if (pool[i].User == null)
                {
                    pool[i].User = user;
                    stream = pool[i].Stream;
                    break;
                }
            }

            if (stream == null) // No available stream in the pool; we have to create a new one.
            {
                // The new entry is created already owned by user, so no other caller can take it
                // before it is returned.
                PooledStream pooledStream = new PooledStream(user);
                pool.Add(pooledStream);
                stream = pooledStream.Stream;
            }
        }
        #endregion

        return stream;
    }

    /// <summary>
    /// Release the provided stream.
    /// </summary>
    /// <returns>Return true if the provided stream was found and released; otherwise, return false.</returns>
    public bool ReleaseStream(MemoryStream stream)
    {
        #region Thread-Safe Code
        lock (pool)
        {
            for (int i = 0; i < pool.Count; i++)
            {
                // Streams are matched by reference, so only a stream obtained from this pool is
                // found.
                if (pool[i].Stream == stream)
                {
                    // SetLength(0) drops the contents and moves Position back to 0, so the next
                    // user starts with an empty stream.
                    pool[i].Stream.SetLength(0);
                    pool[i].User = null;
                    return true;
                }
            }
        }
        #endregion

        return false;
    }

    /// <summary>
    /// Release the stream(s) related to the provided user.
    /// </summary>
    /// <returns>Return the number of released streams.</returns>
    public int ReleaseStreams(object user)
    {
        int countReleased = 0;
        #region Thread-Safe Code
        lock (pool)
        {
            for (int i = 0; i < pool.Count; i++)
            {
                // Every entry owned by user is released, so an owner holding several streams frees
                // them all in one call.
                if (pool[i].User == user)
                {
                    pool[i].Stream.SetLength(0);
                    pool[i].User = null;
                    countReleased++;
                }
            }
        }
        #endregion

        return countReleased;
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            // The finalizer passes false, so the streams are disposed only through an explicit
            // Dispose call.
            if (disposing)
            {
                if (pool != null)
                {
                    for (int index = 0; index < pool.Count; index++)
                    {
                        pool[index].Release();
                    }
                    pool = null;
                }
            }
            this.disposed = true;
        }
    }

    private class PooledStream
    {
        public MemoryStream Stream = null;

        public object User = null;

        public PooledStream(object user = null)
        {
            User = user;
            this.Stream = new MemoryStream();
        }

        public void Release()
        {
            Stream.Dispose();
            Stream = null;
            User = null;
        }
    }
}
