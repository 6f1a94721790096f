/*
 * Defines nested helper types for HandleRegistry. One is a cache key that matches on the identity
 * of bjh() and a pinned flag. Another holds the reader and writer of an operation in progress and
 * releases them when disposed. A third pairs a callback with a priority byte.
 */
using System;
using System.Runtime;
using System.Security.Permissions;


internal sealed partial class HandleRegistry
{
    private struct ToggleFlag
    {
        public bool IsActive;
    }

    private partial struct CacheKey : System.IEquatable<HandleRegistry.CacheKey>
    {
        [ah]
        public bool IsPinned()
        {
            return this.pinned;
        }

        public override int GetHashCode()
        {
            // The hash XORs the two parts that Equals compares, so equal keys always get equal
            // hashes.
            return this.bjh().GetHashCode() ^ this.IsPinned().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is HandleRegistry.CacheKey)
            {
                HandleRegistry.CacheKey other = (HandleRegistry.CacheKey)obj;
                return this.Equals(other);
            }
            return false;
        }

        public bool Equals(HandleRegistry.CacheKey other)
        {
            // The casts to object force a reference comparison, so two distinct objects never make
            // equal keys, even if their contents are equal.
            return (object)this.bjh() == (object)other.bjh() && this.IsPinned() == other.IsPinned();
        }
    }

    private sealed class PendingOperation : System.IDisposable
    {
        public be Source;
        public i Reader;
        public aw Writer;
        public long Position;

        public void Dispose()
        {
            System.IDisposable reader = this.Reader;
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
            if (this.Writer != null)
            {
                this.Writer.Dispose();
                // The writer field is cleared, so calling Dispose again skips the writer.
                this.Writer = null;
            }
        }
    }

    private struct LookupEntry
    {
        public readonly byte Priority;

        public readonly HandleRegistry.Handle Callback;

        public LookupEntry(Descriptor descriptor, HandleRegistry.Handle callback)
        {
            // The priority is read from the descriptor once, here. Because the fields are
            // readonly, the entry never changes afterwards.
            this.Priority = descriptor.wr();
            this.Callback = callback;
        }
    }

    private delegate object ResultFactory(object p0, object[] p1);
}
