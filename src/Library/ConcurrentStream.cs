/*
 * Wraps another stream so each member it overrides (the capability flags, Length, Position, Flush,
 * Read, Seek, SetLength and Write) runs inside a lock on a caller-supplied object. Wrappers or
 * other code that lock the same object are serialized against one another. The wrapper adds no
 * buffering of its own.
 */
using System.IO;

namespace MainApp.Library
{
    class ConcurrentStream : Stream
    {
        private readonly Stream _realStream;
        private readonly object _syncRoot;

        /// <summary>
        /// Neither argument is checked for null. Passing the same syncRoot to several holders makes
        /// their operations mutually exclusive with this wrapper's.
        /// </summary>
        public ConcurrentStream(Stream realStream, object syncRoot)
        {  
            _realStream = realStream;
            _syncRoot = syncRoot;
        }

        public override bool CanRead { get { lock (_syncRoot) return _realStream.CanRead; } }
        public override bool CanSeek { get { lock (_syncRoot) return _realStream.CanSeek; } }
        public override bool CanWrite { get { lock (_syncRoot) return _realStream.CanWrite; } }
        public override long Length { get { lock (_syncRoot) return _realStream.Length; } }
        /// <summary>
        /// The getter and setter each take the lock separately, so a caller's read-then-set of
        /// Position is not atomic unless the caller also holds syncRoot.
        /// </summary>
        public override long Position { get { lock (_syncRoot) return _realStream.Position; } set { lock (_syncRoot) _realStream.Position = value; } }

        public override void Flush()
        {
            lock (_syncRoot)
                _realStream.Flush();
        }

        /// <summary>
        /// A Seek followed by a Read takes the lock twice, so a caller that needs the position to
        /// stay put between them must lock syncRoot itself.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_syncRoot)
                return _realStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            lock (_syncRoot)
                return _realStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            lock (_syncRoot)
                _realStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_syncRoot)
                _realStream.Write(buffer, offset, count);
        }
    }
}
