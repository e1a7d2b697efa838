using System;
using System.IO;
using Telerik.Cms.Engine.Streaming;

namespace Telerik.Cms.Engine.Data.ChunkStreaming
{
    /// <summary>
    /// Represents an upload stream based on chunk info provided by an 
    /// implementation of the<see cref="IChunkContentProvider"/>
    /// </summary>
    public class ChunkUploadStream : UploadStream
    {
        private IChunkData currentChunk;
        private IChunkInfo chunkInfo;        
        private long currentChunkPosition;
        private long chunkSize;

        private IChunkContentProvider provider;
        /// <summary>
        /// Starts at -1 so that Dispose always saves chunk 0 when no chunk has been saved yet.
        /// </summary>
        private int lastSavedChunkOrdinal;

        private IStreamableContent content;
        private bool disposed;

        /// <summary>
        /// Instantiates the instance and attaches it to a chunk info on the specified provider
        /// </summary>
        /// <param name="cnt"></param>
        /// <param name="provider"></param>
        public ChunkUploadStream(IStreamableContent cnt, IChunkContentProvider provider)
        {
            if (cnt == null)
            {
                throw new ArgumentNullException("cnt");
            }

            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            content = cnt;

            // Any existing chunk info is deleted and committed before the new upload begins, so
            // the old content is gone even if the upload later fails.
            if (((IContent)cnt).Content != null)
            {
                if ((((IContent)cnt).Content is IChunkInfo))
                {
                    provider.DeleteChunkInfo((IChunkInfo)((IContent)cnt).Content);
                    ((IContent)cnt).Content = null;
                }
                else
                {
                    throw new NotSupportedException("IContent.Content must be of type assignable to IChunkInfo");
                }
            }

            this.chunkSize = provider.ChunkSize;
            // CreateChunkInfo returns null when a handler cancels it; there is then nothing to
            // upload to.
            this.chunkInfo = provider.CreateChunkInfo((IContent)cnt);
            if (this.chunkInfo == null)
            {
                throw new OperationCanceledException("Creating the chunk info was cancelled");
            }

            this.chunkInfo.TotalSize = 0;
            this.chunkInfo.NumberOfChunks = 0;
            this.chunkInfo.ChunkSize = this.chunkSize;

            this.currentChunkPosition = 0;
            this.currentChunk = null;

            this.provider = provider;
            this.lastSavedChunkOrdinal = -1;
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { return chunkInfo.TotalSize; }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override void Flush()
        {
            // Chunks are saved as they fill and when the stream is closed; there is nothing to flush.
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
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

            int bufferNextBytePosition = offset;

            // The first write creates chunk 0. Its buffer is sized to the smaller of count and
            // chunkSize; for example, a first write of 100 bytes with a chunk size of 1000 gives a
            // 100-byte buffer, which later writes grow.
            if (this.chunkInfo.NumberOfChunks == 0)
            {
                this.currentChunk = provider.CreateChunkData(chunkInfo.ContentID, 0);
                
                // allocate buffer space
                if (currentChunk.Data == null)
                {
                    long len = count <= this.chunkSize ? count : this.chunkSize;
                    this.currentChunk.Data = new byte[len];
                }
                chunkInfo.NumberOfChunks++;
            }

            int availableByteCount;            

            while (count > 0)
            {
                availableByteCount = ((int)currentChunk.Data.Length) - ((int)currentChunk.BytesUsed);
                // A short buffer is grown (up to chunkSize) before a new chunk is begun, so every
                // chunk but the last holds chunkSize bytes whatever the sizes of the writes.
                if (availableByteCount == 0 && currentChunk.Data.Length < this.chunkSize)
                {
                    byte[] data = currentChunk.Data;
                    Array.Resize(ref data, (int)Math.Min(this.chunkSize, currentChunk.BytesUsed + count));
                    currentChunk.Data = data;
                    availableByteCount = data.Length - (int)currentChunk.BytesUsed;
                }
                if (availableByteCount > 0)
                {
                    // if there is room left in the current chunk, copy into it
                    // otherwise save this one, create a new one and let the code forget about the current one
                    int bytesToCopy;
                    bytesToCopy = count >= availableByteCount ? availableByteCount : count;

                    Array.Copy(buffer, bufferNextBytePosition, currentChunk.Data, currentChunkPosition, bytesToCopy);

                    availableByteCount -= bytesToCopy;                                       
                    bufferNextBytePosition += bytesToCopy;
                    count -= bytesToCopy;

                    currentChunkPosition += bytesToCopy;
                    chunkInfo.TotalSize += bytesToCopy;
                    currentChunk.BytesUsed += bytesToCopy;                    
                }
                else if(count != 0)
                {
                    // A full chunk is committed before the next one is created, so at most one
                    // unsaved chunk is held in memory.
                    provider.SaveChunkData(currentChunk);
                    this.lastSavedChunkOrdinal = currentChunk.Ordinal;
                    
                    int newOrd = currentChunk.Ordinal + 1;
                    currentChunk = null;

                    GC.Collect();

                    currentChunk = provider.CreateChunkData(chunkInfo.ContentID, newOrd);

                    if (currentChunk.Data == null)
                    {
                        // Each new chunk is sized to what is still left to write, capped at
                        // chunkSize.
                        long len = count <= this.chunkSize ? count : this.chunkSize;
                        currentChunk.Data = new byte[len];
                    }
                    this.chunkInfo.NumberOfChunks++;
                    currentChunkPosition = 0;
                }                
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Close followed by Dispose saves the chunks once.
            if (disposed)
            {
                return;
            }
            disposed = true;

            // Marks the content as being served by this streaming provider.
            content.StreamingProviderName = "Nolics";

            // The last chunk is saved only when the write loop did not already save it, which
            // avoids committing the same chunk twice.
            if(currentChunk != null && currentChunk.Ordinal != lastSavedChunkOrdinal)
            {
                provider.SaveChunkData(currentChunk);
            }

            // Saving the info last stores the final TotalSize and NumberOfChunks after all the
            // chunk data is saved.
            provider.SaveChunkInfo(chunkInfo);            
        }
    }
}
