using System;
using System.Collections.Generic;
using System.Threading;

namespace Dorvorio.IO.API
{
	/// <summary>
	/// Single-producer, single-reader byte pipe: Write queues copies of each chunk, Read blocks
	/// until data arrives or writing is completed, then returns 0 for end of stream.
	/// </summary>
	public sealed class ProducerStream : System.IO.Stream
	{
		#region Queue Variables
		//store bytes array for our read/write process
		private readonly Queue<byte[]> _buffers = new Queue<byte[]>();
		//locker for support multithread process
		private readonly object _lock = new object();
		//Thread Synch event to block read method when no data in buffer
		private readonly AutoResetEvent _dataArrived = new AutoResetEvent(false);
		//boolean flag to notify that data write process is completed
		private bool _isCompleted;
		//read process complete head buffer byte num
		private int _readOffsetInHead;
		#endregion

		#region Stream Properties & Methods

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }

		public override long Length { get { throw new NotSupportedException(); } }

		public override long Position
		{
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public override void Flush() { }

		/// <summary>
		/// Invoked from Data Producer
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException(nameof(buffer));
			}

			if (count == 0)
			{
				return;
			}

			//copy specified number of bytes from the buffer byte array and save in another byte array 
			byte[] chunk = new byte[count];
			// The caller's array is copied so it may be reused or changed after Write returns
			// without altering queued data.
			Buffer.BlockCopy(buffer, offset, chunk, 0, count);

			lock (_lock)
			{
				//save data byte array in buffer queue
				_buffers.Enqueue(chunk);
				//signal that data has arrived
				_dataArrived.Set();
			}
		}

		/// <summary>
		/// Invoked from Data Producer
		/// </summary>
		public void CompleteWriting()
		{
			lock (_lock)
			{
				_isCompleted = true;
				//signal waiting reader
				_dataArrived.Set();
			}
		}

		/// <summary>
		/// Invoked from Data Reader
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			// Read takes only from the head chunk, so one call never returns more than what
			// remains of that chunk, even when count is larger.
			byte[] current = null;
			var readCount = 0;

			//will be retry until get data or empty message
			while (true)
			{
				current = null;
				readCount = 0;

				lock (_lock)
				{
					if (_buffers.Count > 0)
					{
						//get buffer from the head of queue
						current = _buffers.Peek();
						//calculate remain data count in buffer
						readCount = current.Length - _readOffsetInHead;
						// Leaving the lock here is fine because only the reader advances
						// _readOffsetInHead and dequeues; the writer only appends to the tail.
						break;
					}
					else
					{
						//completed
						if (_isCompleted) { return 0; }
					}
				}

				//wait for message from data write function
				if (current != null) { break; }
				// AutoResetEvent may already be set by an earlier Write; the loop re-checks the
				// queue after waking, so a spare signal costs only one extra pass.
				try
				{
					_dataArrived.WaitOne();
				}
				catch (ObjectDisposedException)
				{
					//stream disposed while waiting: end of stream
					return 0;
				}
			}

			// Example: head chunk of 10 bytes with 4 already read and count 100 gives available 6,
			// after which the chunk is dequeued.
			int available = Math.Min(count, readCount);
			Buffer.BlockCopy(current, _readOffsetInHead, buffer, offset, available);

			lock (_lock)
			{
				//queue emptied by Dispose: end of stream
				if (_buffers.Count == 0)
				{
					_readOffsetInHead = 0;
					return 0;
				}

				//append readed data count to header buffer readed count
				_readOffsetInHead += available;

				//if header buffer data have been completed read
				if (_readOffsetInHead >= current.Length)
				{
					//remove the header byte array
					_buffers.Dequeue();
					//reset header array readed count
					_readOffsetInHead = 0;
				}
			}

			return available;
		}

		/// <summary>
		/// Marks the stream completed and signals before disposing the event, so a blocked reader
		/// can wake and return 0 instead of waiting forever.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (_lock)
				{
					_buffers.Clear();
					_isCompleted = true;
					_dataArrived.Set();
				}

				_dataArrived.Dispose();
			}
			base.Dispose(disposing);
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }

		#endregion
	}
}
