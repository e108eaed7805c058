// Stand-in for BestHTTP (the Unity HTTP client, v3 API), written from this project's calls.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Best.HTTP.Shared.PlatformSupport.Memory;

namespace Best.HTTP.Shared.PlatformSupport.Memory
{
    /// <summary>A slice of a byte array.</summary>
    public readonly struct BufferSegment
    {
        public BufferSegment(byte[] data, int offset, int count)
        {
            Data = data;
            Offset = offset;
            Count = count;
        }

        public byte[] Data { get; }
        public int Offset { get; }
        public int Count { get; }

        /// <summary>The part of this segment from offset, count bytes long.</summary>
        public BufferSegment Slice(int offset, int count) => new BufferSegment(Data, Offset + offset, count);
    }

    /// <summary>Byte arrays on loan, handed on to the shared array pool.</summary>
    public static class BufferPool
    {
        /// <summary>A segment of at least size bytes.</summary>
        public static BufferSegment Get(int size) => new BufferSegment(System.Buffers.ArrayPool<byte>.Shared.Rent(size), 0, size);

        /// <summary>Gives a segment's array back.</summary>
        public static void Release(BufferSegment segment)
        {
            if (segment.Data != null)
            {
                System.Buffers.ArrayPool<byte>.Shared.Return(segment.Data);
            }
        }
    }
}

namespace Best.HTTP.Response
{
    /// <summary>Told when a download stream has room again.</summary>
    public interface IDownloadContentBufferAvailable
    {
        void BufferAvailable(DownloadContentStream stream);
    }

    /// <summary>A streamed response body: segments written by the transfer, taken by the reader.</summary>
    public abstract class DownloadContentStream : IDisposable
    {
        /// <summary>Adds a received segment.</summary>
        public abstract void Write(BufferSegment segment);

        /// <summary>Marks the end of the body.</summary>
        public abstract void CompleteAdding();

        public abstract void Dispose();
    }

    /// <summary>
    /// A download stream that holds at most a set number of bytes: the transfer waits while it
    /// is full, the reader takes segments as they come.
    /// </summary>
    public class BlockingDownloadContentStream : DownloadContentStream
    {
        private readonly BlockingCollection<BufferSegment> _segments = new BlockingCollection<BufferSegment>();
        private readonly SemaphoreSlim _room;
        private readonly IDownloadContentBufferAvailable _bufferAvailable;
        private readonly long _maxBuffered;
        private long _buffered;

        public BlockingDownloadContentStream(HTTPResponse response, long maxBuffered, IDownloadContentBufferAvailable bufferAvailable)
        {
            Response = response;
            _maxBuffered = Math.Max(1, maxBuffered);
            _bufferAvailable = bufferAvailable;
            _room = new SemaphoreSlim(0);
        }

        /// <summary>The response the body belongs to.</summary>
        public HTTPResponse Response { get; }

        /// <summary>True once the body ended and every segment was taken.</summary>
        public bool IsCompleted => _segments.IsCompleted;

        public override void Write(BufferSegment segment)
        {
            while (Interlocked.Read(ref _buffered) + segment.Count > _maxBuffered && Interlocked.Read(ref _buffered) > 0)
            {
                _room.Wait(50);
            }

            Interlocked.Add(ref _buffered, segment.Count);
            _segments.Add(segment);
        }

        public override void CompleteAdding()
        {
            _segments.CompleteAdding();
        }

        /// <summary>Takes the next segment if one is there; the caller releases it to the pool.</summary>
        public bool TryTake(out BufferSegment segment)
        {
            if (!_segments.TryTake(out segment))
            {
                return false;
            }

            Interlocked.Add(ref _buffered, -segment.Count);
            _room.Release();
            _bufferAvailable?.BufferAvailable(this);
            return true;
        }

        public override void Dispose()
        {
            while (_segments.TryTake(out var left))
            {
                BufferPool.Release(left);
            }

            _segments.Dispose();
        }
    }
}
