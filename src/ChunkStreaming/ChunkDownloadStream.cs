using System;
using System.IO;
using Telerik.Cms.Engine.Streaming;

namespace Telerik.Cms.Engine.Data.ChunkStreaming
{
    /// <summary>
    /// Represents a download stream based on chunks provided by a provider.
    /// It is generic, so any provider could potentially use it as long as it implements 
    /// <see cref="Telerik.Cms.Engine.Streaming.IChunkContentProvider"/>
    /// </summary>
    public class ChunkDownloadStream : DownloadStream
    {
        /// <summary>
        /// Chunk currently being read; null until the first read or position change, which then
        /// loads a chunk.
        /// </summary>
        private IChunkData currentChunk;
        private IChunkInfo chunkInfo;
        /// <summary>
        /// When false, content that is not an IChunkInfo yields a stream that behaves like
        /// Stream.Null instead of throwing.
        /// </summary>
        private bool throwErrors;

        /// <summary>
        /// Offset within currentChunk of the next byte to read, always measured from the start of
        /// that chunk.
        /// </summary>
        private long currentChunkPosition;
        private long chunkSize;

        /// <summary>
        /// Instantiates the instance
        /// </summary>
        /// <param name="cnt"></param>
        /// <param name="provider"></param>
        public ChunkDownloadStream(IContent cnt, IChunkContentProvider provider) : this(cnt,provider,true)
        {

        }

        /// <summary>
        /// Instantiates the instance and treats errors according to the throwOnError parameter
        /// </summary>
        /// <param name="cnt"></param>
        /// <param name="provider"></param>
        /// <param name="throwOnError"></param>
        public ChunkDownloadStream(IContent cnt, IChunkContentProvider provider, bool throwOnError)
        {
            throwErrors = throwOnError;

            // A null Content fails the "is" test, so null content takes the else branch and throws
            // when throwOnError is true.
            if (cnt.Content is IChunkInfo)
            {
                if (cnt.Content != null)
                {
                    this.chunkInfo = (IChunkInfo)cnt.Content;
                    // The stored chunk size is used to map absolute positions to chunk ordinals,
                    // so it must match the size the chunks were written with.
                    chunkSize = chunkInfo.ChunkSize;                    
                }
                else
                {
                    this.chunkInfo = null;
                }                
            }
            else
            {
                if (throwOnError)
                {
                    throw new NotSupportedException("Content must be assignable to IChunkInfo");
                }

                this.chunkInfo = null;
            }

        }

        /// <summary>
        /// Every member below falls back to Stream.Null when there is no chunk info, so an
        /// unsupported stream reads as empty.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                if (chunkInfo != null)
                {
                    return true;
                }

                return Stream.Null.CanSeek;
            }
        }

        public override long Length
        {
            get
            {
                if (chunkInfo != null)
                {
                    return chunkInfo.TotalSize;
                }

                return Stream.Null.Length;
            }
        }

        public override long Position
        {
            get
            {
                if (chunkInfo != null)
                {
                    // special cases
                    if (currentChunk == null)
                    {
                        return 0;
                    }
                    
                    // Position assumes every chunk before the current one is full. For example,
                    // with a chunk size of 1000, ordinal 2 and offset 50, the position is 2050.
                    long pos = currentChunk.Ordinal * chunkSize;
                    return pos + currentChunkPosition;
                }

                return Stream.Null.Position;
            }
            set
            {
                if (chunkInfo != null)
                {
                    if (value < 0)
                    {
                        throw new IOException("Position cannot be negative");
                    }

                    // A position equal to Length leaves the stream at end-of-stream.
                    if (value > this.Length)
                    {
                        throw new IOException("Position is greater than the stream's length");
                    }

                    long rem;
                    // Example: with a chunk size of 1000, value 2050 gives chunk 2 with a
                    // remainder of 50.
                    int chunkNo = (int)Math.DivRem(value, chunkSize, out rem);
                    // The end of content whose last chunk is full is the end of that chunk.
                    if (rem == 0 && chunkNo > 0 && value == this.Length)
                    {
                        chunkNo--;
                        rem = chunkSize;
                    }

                    // if the new position lies in another chunk, release the current one before fetching
                    if (currentChunk != null && currentChunk.Ordinal != chunkNo)
                    {
                        currentChunk = null;
                        GC.Collect();
                    }

                    // The chunk is fetched again even when the ordinal is unchanged.
                    currentChunk = chunkInfo.GetChunk(chunkNo);
                    currentChunkPosition = rem;
                }
                else
                {
                    Stream.Null.Position = value;
                }
            }
        }

        public override void Flush()
        {
            if (chunkInfo != null)
            {
                // A stream backed by chunk info is read-only, so Flush throws instead of doing
                // nothing.
                throw new IOException("Flushing in a read-only stream is illegal");
            }

            Stream.Null.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (count < 0)
            {
                throw new ArgumentException("count cannot be less than zero");
            }

            if (offset < 0)
            {
                throw new ArgumentException("offset cannot be less than zero");
            }

            if (buffer.Length < count + offset)
            {
                throw new ArgumentException("buffer is too small to fit the requested data");
            }

            if(chunkInfo == null)
            {                
                return Stream.Null.Read(buffer, offset, count);                
            }

            // bytesRead is the write index into the buffer, so it starts at offset; read counts
            // the bytes actually returned.
            int bytesRead = offset;
            if(currentChunk == null)
            {
                // start from the beginning                
                currentChunk = this.chunkInfo.GetChunk(0);
                currentChunkPosition = 0;
            }

            int availableByteCount;
            int read = 0;
            // The loop stops early and returns fewer bytes than requested at the end of the last
            // chunk, or when a chunk cannot be loaded (empty content has none).
            while(count>0 && currentChunk != null)
            {
                // try to read from the current chunk
                availableByteCount = ((int)currentChunk.BytesUsed) - ((int)currentChunkPosition);
                if (availableByteCount > 0)
                {
                    // if there are bytes left to be read
                    int bytesToRead;

                    bytesToRead = count >= availableByteCount ? availableByteCount : count;
                    Array.Copy(currentChunk.Data, currentChunkPosition, buffer, bytesRead, bytesToRead);

                    availableByteCount -= bytesToRead;
                    bytesRead += bytesToRead;

                    currentChunkPosition += bytesToRead;
                    count -= bytesToRead;
                    read += bytesToRead;
                }
                else
                {
                    // If there are no bytes to read from the current chunk, try the next one
                    int newOrd = currentChunk.Ordinal + 1;
                    // Stops when the next ordinal reaches NumberOfChunks, which is the end of the
                    // content.
                    if (newOrd < this.chunkInfo.NumberOfChunks)
                    {
                        // there are more chunks
                        // force garbage collector to forget about existing byte[] data
                        // so that we have less memory consumption in the loop
                        currentChunk = null;
                        // The old chunk's byte array is dropped before the next one is loaded, so
                        // at most one chunk's data is held during the loop.
                        GC.Collect();

                        currentChunk = this.chunkInfo.GetChunk(newOrd);

                        if (currentChunk != null)
                        {                            
                            currentChunkPosition = 0;
                            continue;
                        }

                    }

                    break;
                }             
            }

            return read;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            long newPos;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    newPos = offset;
                    break;
                case SeekOrigin.Current:
                    newPos = this.Position + offset;
                    break;
                case SeekOrigin.End:
                    // Offsets from the end are added to Length, so a negative offset moves back
                    // from the end.
                    newPos = Length + offset;
                    break;
                default:
                    throw new NotImplementedException();
            }

            // Reuses the Position setter, so the same range checks apply and out-of-range seeks
            // throw IOException.
            this.Position = newPos;

            return this.Position;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Only the references are released; the chunks themselves are not saved or deleted
            // here.
            chunkInfo = null;
            currentChunk = null;            
        }
    }
}
