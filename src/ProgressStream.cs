using System;
using System.IO;

/// <summary>
/// Read-only wrapper around a stream that reports how far reading has got: ProgressChanged is
/// raised each time another reportInterval bytes have been read, and once more at the end.
/// Disposing it disposes the inner stream.
/// </summary>
public sealed class ProgressStream : Stream
{
    private readonly Stream _inner;
    private readonly long _reportInterval;
    private readonly long _totalLength;
    private long _bytesRead;
    private long _nextReport;

    public ProgressStream(Stream inner, int reportInterval)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        _reportInterval = Math.Max(1, reportInterval);
        _totalLength = inner.CanSeek ? inner.Length : 0;
        _nextReport = _reportInterval;
    }

    public event EventHandler<ProgressStreamEventArgs>? ProgressChanged;

    public override bool CanRead => _inner.CanRead;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => _totalLength;

    public override long Position
    {
        get => _bytesRead;
        set => throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int read = _inner.Read(buffer, offset, count);
        _bytesRead += read;
        // A step is reported once even when one read crosses several of them; the end of the
        // stream is always reported.
        if (_bytesRead >= _nextReport || (read == 0 && count > 0))
        {
            while (_nextReport <= _bytesRead)
            {
                _nextReport += _reportInterval;
            }
            // An unseekable stream of unknown length reports against what has been read so far.
            ProgressChanged?.Invoke(this, new ProgressStreamEventArgs(_bytesRead, _totalLength > 0 ? _totalLength : Math.Max(_bytesRead, 1)));
        }
        return read;
    }

    public override void Flush()
    {
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _inner.Dispose();
        }
        base.Dispose(disposing);
    }
}

/// <summary>Bytes read so far out of the stream's total length.</summary>
public sealed class ProgressStreamEventArgs(long bytesRead, long totalLength) : EventArgs
{
    public long BytesRead { get; } = bytesRead;
    public long TotalLength { get; } = totalLength;
}
