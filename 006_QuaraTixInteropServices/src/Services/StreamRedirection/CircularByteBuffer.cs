/*
 * Keeps a fixed-size ring of bytes that Write fills and Read drains under one lock, so a producer
 * and a consumer can run on different threads. The read and write positions wrap modulo the
 * capacity. When a write does not fit, the oldest unread bytes are dropped instead of the new ones
 * being rejected, so the buffer always holds the newest data.
 */
using System;

namespace QuaraTix.Interop.Services.Services.StreamRedirection;

public class CircularByteBuffer
{
    private readonly byte[] _buffer;
    private readonly object _lock = new();
    private int _readPos;
    private int _writePos;
    /// <summary>
    /// Bytes held, from 0 to capacity; this is needed because equal read and write positions can
    /// mean either empty or full.
    /// </summary>
    private int _count;

    public CircularByteBuffer(int capacityBytes)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(capacityBytes);
        _buffer = new byte[capacityBytes];
    }

    public int Count
    {
        get
        {
            lock (_lock)
            {
                return _count;
            }
        }
    }

    public int Write(byte[] source, int offset, int count)
    {
        ArgumentNullException.ThrowIfNull(source);

        if (offset is < 0 || offset > source.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(offset));
        }

        if (count < 0 || offset + count > source.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(count));
        }

        lock (_lock)
        {
            if (count == 0)
            {
                return 0;
            }

            // A write larger than the whole buffer keeps only its last capacity bytes: with
            // capacity 8, offset 0 and count 10, offset becomes 2, count becomes 8, and all older
            // content is discarded.
            if (count > _buffer.Length)
            {
                offset += count - _buffer.Length;
                count = _buffer.Length;
                _readPos = 0;
                _writePos = 0;
                _count = 0;
            }

            // With capacity 8 holding 6 bytes, writing 4 gives free 2 and overwrite 2, so the two
            // oldest bytes are dropped first.
            var free = _buffer.Length - _count;
            var overwrite = count - free;
            if (overwrite > 0)
            {
                DropOldestInternal(overwrite);
            }

            // Copies up to the end of the array, then wraps to index 0: with writePos 6 and count
            // 4 on capacity 8, two bytes land at 6..7, two at 0..1, and writePos becomes 2.
            var firstChunk = Math.Min(count, _buffer.Length - _writePos);
            Buffer.BlockCopy(source, offset, _buffer, _writePos, firstChunk);

            var secondChunk = count - firstChunk;
            if (secondChunk > 0)
            {
                Buffer.BlockCopy(source, offset + firstChunk, _buffer, 0, secondChunk);
            }

            _writePos = (_writePos + count) % _buffer.Length;
            _count += count;
            return count;
        }
    }

    public int Read(byte[] destination, int offset, int count)
    {
        ArgumentNullException.ThrowIfNull(destination);

        if (offset is < 0 || offset > destination.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(offset));
        }

        if (count < 0 || offset + count > destination.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(count));
        }

        lock (_lock)
        {
            // Returns fewer bytes than asked when less is held, and 0 when empty or when count is
            // 0, without waiting.
            var toRead = Math.Min(count, _count);
            if (toRead <= 0)
            {
                return 0;
            }

            var firstChunk = Math.Min(toRead, _buffer.Length - _readPos);
            Buffer.BlockCopy(_buffer, _readPos, destination, offset, firstChunk);

            var secondChunk = toRead - firstChunk;
            if (secondChunk > 0)
            {
                Buffer.BlockCopy(_buffer, 0, destination, offset + firstChunk, secondChunk);
            }

            _readPos = (_readPos + toRead) % _buffer.Length;
            _count -= toRead;
            return toRead;
        }
    }

    public void Clear()
    {
        lock (_lock)
        {
            _readPos = 0;
            _writePos = 0;
            _count = 0;
        }
    }

    private void DropOldestInternal(int count)
    {
        if (count <= 0)
        {
            return;
        }

        // Dropping everything resets both positions, so the next copy starts at the start of the
        // array.
        if (count >= _count)
        {
            _readPos = 0;
            _writePos = 0;
            _count = 0;
            return;
        }

        _readPos = (_readPos + count) % _buffer.Length;
        _count -= count;
    }
}
