// Job 13: chunked streaming upload and download through the "Nolics" streaming provider, and the streaming settings.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MySqlConnector;
using Telerik.Cms.Engine.Configuration;
using Telerik.Cms.Engine.Data.Providers;
using Telerik.Cms.Engine.Streaming;
using Xunit;

namespace Telerik.Cms.Engine.Data.Tests
{
    /// <summary>
    /// Each test wraps its work in a Host, so the chunk size of 4 and the en-US UI culture hold
    /// only for that test. Rows then checks what the "Nolics" provider left in the sf_ChunkInfo and
    /// sf_ChunkData tables of the test database.
    /// </summary>
    public class StreamingTests
    {
        // 14 bytes: with chunks of 4 bytes, written as 4 + 8 + 2, they fill chunks of 4, 4, 4 and 2 bytes.
        static readonly byte[] Data = Enumerable.Range(1, 14).Select(i => (byte)i).ToArray();

        // The chunk size (ConfigHelper.Handler) and the thread's UI culture are shared: set for one test, then restored.
        sealed class Host : IDisposable
        {
            /// <summary>
            /// Every Host starts a provider under the same name and application, so rows from
            /// earlier tests stay in the database; Rows filters by ContentID, which keeps each
            /// count to the content of the running test.
            /// </summary>
            public readonly DefaultProvider Provider = TestDatabase.StartProvider("StreamingContent", "streamapp");
            readonly long chunkSize;
            /// <summary>
            /// A field initializer runs before the constructor body, so this captures the culture
            /// as it was before the constructor replaces it.
            /// </summary>
            readonly CultureInfo culture = Thread.CurrentThread.CurrentUICulture;

            public Host()
            {
                // The old size is read before it is overwritten, so Dispose can put it back.
                chunkSize = Provider.StreamingChunkSize;
                // At 4 bytes per chunk, the 14 bytes of Data span four chunks, so a single write
                // or read has to cross chunk boundaries.
                Provider.StreamingChunkSize = 4;
                // The Culture column asserted as 1033 in the upload test follows from this
                // setting, since 1033 is the LCID of en-US.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            }

            /// <summary>
            /// The tests below assert that this returns the same instance as the default streaming
            /// provider and as loaded.StreamingProvider.
            /// </summary>
            public IChunkContentProvider Chunks { get { return (IChunkContentProvider)Provider.AvailableStreamingProviders["Nolics"]; } }

            /// <summary>
            /// The content is saved before any upload, so its ID already has a stored row that the
            /// chunks can refer to. An octet-stream type is used because text content refuses an
            /// upload stream, as the last test shows.
            /// </summary>
            public IContent NewContent()
            {
                IContent content = Provider.CreateContent("application/octet-stream");
                Provider.SaveContent(content, true);
                return content;
            }

            /// <summary>
            /// The middle write of 8 bytes starts on a chunk boundary and spans two whole chunks.
            /// Disposing the stream at the end of the using block is what ends the upload.
            /// </summary>
            public IContent Upload()
            {
                IContent content = NewContent();
                using (Stream upload = ((IStreamingContentProvider)Chunks).GetUploadStream((IStreamableContent)content))
                {
                    upload.Write(Data, 0, 4);
                    upload.Write(Data, 4, 8);
                    upload.Write(Data, 12, 2);
                }
                return content;
            }

            /// <summary>
            /// This restores the values saved in the constructor, so the next test sees the
            /// provider and thread as they were.
            /// </summary>
            public void Dispose()
            {
                Provider.StreamingChunkSize = chunkSize;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        /// <summary>
        /// The column text is joined into the SQL as it stands, while the ID goes in as a string
        /// parameter. The result is an object because COUNT(*) returns a long, which is compared
        /// with 0L, while the CONCAT expressions return strings.
        /// </summary>
        static object Rows(string table, IContent content, string column = "COUNT(*)")
        {
            return TestDatabase.Scalar("SELECT " + column + " FROM " + table + " WHERE ContentID = @id", new MySqlParameter("@id", content.ID.ToString()));
        }

        [Fact]
        public void The_streaming_settings_are_the_hosts_and_name_the_Nolics_chunk_provider()
        {
            using (var host = new Host())
            {
                // The setting is flipped through the provider and read back through
                // ConfigHelper.Handler. It is restored before the assert, so a failing assert
                // cannot leave the shared setting flipped.
                bool enabled = host.Provider.StreamingIsEnabled;
                host.Provider.StreamingIsEnabled = !enabled;
                bool seen = ConfigHelper.Handler.StreamingIsEnabled;
                host.Provider.StreamingIsEnabled = enabled;
                Assert.Equal(!enabled, seen);

                // The chunk size of 4 set by Host is seen both by the config handler and by the
                // chunk provider.
                Assert.Equal(4L, ConfigHelper.Handler.StreamingChunkSize);
                Assert.Equal(4L, host.Chunks.ChunkSize);
                Assert.Same(host.Chunks, host.Provider.AvailableStreamingProviders[host.Provider.DefaultStreamingProvider]);
            }
        }

        [Fact]
        public void Upload_stores_the_data_in_chunks_and_the_content_keeps_the_streaming_provider()
        {
            using (var host = new Host())
            {
                IContent content = host.Upload();
                Assert.Equal("Nolics", content.StreamingProviderName);
                // This second save is what stores the streaming provider name on the content; the
                // asserts after the reload check that it was kept.
                host.Provider.SaveContent(content, true);

                IContent loaded = host.Provider.GetContent(content.ID);
                Assert.Equal("Nolics", loaded.StreamingProviderName);
                Assert.Same(host.Chunks, loaded.StreamingProvider);
                // The row reads 14 total bytes, 4 chunks (14 / 4 rounded up), a chunk size of 4
                // and the culture set by Host.
                Assert.Equal("14 4 4 1033", Rows("sf_ChunkInfo", content, "CONCAT_WS(' ', TotalSize, NumberOfChunks, ChunkSize, Culture)"));
                // The writes of 4, 8 and 2 bytes are stored as full chunks with only the last one
                // partly used: 4 + 4 + 4 + 2 = 14.
                Assert.Equal("4,4,4,2", Rows("sf_ChunkData", content, "GROUP_CONCAT(BytesUsed ORDER BY Ordinal)"));
                Assert.Equal("1033", Rows("sf_ChunkData", content, "GROUP_CONCAT(DISTINCT Culture)"));
            }
        }

        [Fact]
        public void Download_reads_the_same_bytes_in_pieces_and_seeks_from_each_origin()
        {
            using (var host = new Host())
            {
                IContent content = host.Upload();
                host.Provider.SaveContent(content, true);
                var loaded = (IStreamableContent)host.Provider.GetContent(content.ID);

                using (Stream download = loaded.StreamingProvider.GetDownloadStream(loaded))
                {
                    Assert.Equal(14L, download.Length);
                    var read = new byte[14];
                    // Reading at most 3 bytes at a time gives 3, 3, 3, 3 and 2, so the reads cross
                    // every chunk boundary. The NotEqual check makes a premature end fail the test
                    // instead of looping forever.
                    for (int n = 0, r; n < read.Length; n += r)
                        Assert.NotEqual(0, r = download.Read(read, n, Math.Min(3, read.Length - n)));
                    Assert.Equal(Data, read);
                    Assert.Equal(14L, download.Position);
                    // At position 14, the end of the data, Read returns 0.
                    Assert.Equal(0, download.Read(read, 0, 3));

                    // Data[i] is i + 1. A seek to 2 followed by a 4-byte read gives the values
                    // 3..6 and leaves the position at 6.
                    Assert.Equal(2L, download.Seek(2, SeekOrigin.Begin));
                    Assert.Equal(4, download.Read(read, 0, 4));
                    Assert.Equal(new byte[] { 3, 4, 5, 6 }, read.Take(4));
                    // From 6, a seek of 3 from Current gives 9, and Data[9] is 10.
                    Assert.Equal(9L, download.Seek(3, SeekOrigin.Current));
                    Assert.Equal(1, download.Read(read, 0, 1));
                    Assert.Equal(10, read[0]);
                    // A seek of -3 from End gives 14 - 3 = 11, so a 4-byte read returns only the 3
                    // bytes left: 12, 13 and 14.
                    Assert.Equal(11L, download.Seek(-3, SeekOrigin.End));
                    Assert.Equal(3, download.Read(read, 0, 4));
                    Assert.Equal(new byte[] { 12, 13, 14 }, read.Take(3));
                }
            }
        }

        [Fact]
        public void Uneven_writes_fill_every_chunk_but_the_last_so_Position_and_Seek_are_right()
        {
            using (var host = new Host())
            {
                IContent content = host.NewContent();
                using (Stream upload = ((IStreamingContentProvider)host.Chunks).GetUploadStream((IStreamableContent)content))
                {
                    // The writes of 3, 6 and 5 bytes never end on a chunk boundary, yet the stored
                    // chunks must still be 4, 4, 4 and 2.
                    upload.Write(Data, 0, 3);
                    upload.Write(Data, 3, 6);
                    upload.Write(Data, 9, 5);
                }
                host.Provider.SaveContent(content, true);
                Assert.Equal("4,4,4,2", Rows("sf_ChunkData", content, "GROUP_CONCAT(BytesUsed ORDER BY Ordinal)"));

                var loaded = (IStreamableContent)host.Provider.GetContent(content.ID);
                using (Stream download = loaded.StreamingProvider.GetDownloadStream(loaded))
                {
                    var read = new byte[6];
                    for (int n = 0; n < 6; n += download.Read(read, n, 6 - n)) { }
                    Assert.Equal(6L, download.Position);
                    // A seek to 10 lands in the third chunk at offset 2, and Data[10] is 11.
                    Assert.Equal(10L, download.Seek(10, SeekOrigin.Begin));
                    Assert.Equal(1, download.Read(read, 0, 1));
                    Assert.Equal(11, read[0]);
                }
            }
        }

        // Through a BufferedStream, which flushes the upload as it closes; the end of a full last chunk, and of content with no chunk.
        [Fact]
        public void A_buffered_upload_is_stored_and_its_end_is_a_position_to_read_from()
        {
            using (var host = new Host())
            {
                // A length of 8 fills exactly two chunks, so the end falls on a chunk boundary; a
                // length of 0 stores no chunk at all.
                foreach (int length in new[] { 8, 0 })
                {
                    IContent content = host.NewContent();
                    using (var upload = new BufferedStream(((IStreamingContentProvider)host.Chunks).GetUploadStream((IStreamableContent)content)))
                        upload.Write(Data, 0, length);
                    host.Provider.SaveContent(content, true);

                    var loaded = (IStreamableContent)host.Provider.GetContent(content.ID);
                    using (Stream download = loaded.StreamingProvider.GetDownloadStream(loaded))
                    {
                        Assert.Equal((long)length, download.Length);
                        // Setting Position to Length is accepted, and a read from there returns 0
                        // bytes.
                        download.Position = length;
                        Assert.Equal((long)length, download.Position);
                        Assert.Equal(0, download.Read(new byte[4], 0, 4));
                    }
                }
            }
        }

        [Fact]
        public void The_chunk_calls_of_the_host_create_find_save_and_delete_chunks()
        {
            using (var host = new Host())
            {
                // Language-neutral content: its chunks are the same found by the content or by its ID.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                IChunkContentProvider chunks = host.Chunks;
                IContent content = host.NewContent();

                // The chunk info is created from the content ID and the first chunk from the
                // content object, so both overloads are used. The info is saved after the data and
                // describes 4 + 1 = 5 bytes.
                IChunkInfo info = chunks.CreateChunkInfo(content.ID);
                info.NumberOfChunks = 2;
                info.TotalSize = 5;
                IChunkData first = chunks.CreateChunkData(content, 0);
                first.Data = new byte[] { 1, 2, 3, 4 };
                first.BytesUsed = 4;
                chunks.SaveChunkData(first);
                IChunkData second = chunks.CreateChunkData(content.ID, 1);
                second.Data = new byte[] { 5 };
                second.BytesUsed = 1;
                chunks.SaveChunkData(second);
                chunks.SaveChunkInfo(info);

                // Each lookup overload, by ID, by loaded content and by the Query form, finds the
                // same info and chunks.
                Assert.Equal(5L, chunks.GetChunkInfo(content.ID).TotalSize);
                Assert.Equal(5L, chunks.GetChunkInfo(host.Provider.GetContent(content.ID)).TotalSize);
                Assert.Equal(5L, chunks.QueryChunkInfo(content).TotalSize);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, chunks.GetChunkData(content.ID, 0).Data);
                Assert.Equal(new byte[] { 5 }, chunks.QueryChunkData(content, 1).Data);

                // Once a chunk and the info are deleted, the Query calls return null. The chunk
                // data count then drops to 0 because chunk 0 is removed along with the info.
                chunks.DeleteChunkData(chunks.GetChunkData(content, 1));
                Assert.Null(chunks.QueryChunkData(content.ID, 1));
                chunks.DeleteChunkInfo(chunks.GetChunkInfo(content.ID));
                Assert.Null(chunks.QueryChunkInfo(content.ID));
                Assert.Equal(0L, Rows("sf_ChunkData", content));
            }
        }

        [Fact]
        public void Deleting_the_content_deletes_its_chunks()
        {
            using (var host = new Host())
            {
                IContent content = host.Upload();
                host.Provider.SaveContent(content, true);

                host.Provider.DeleteContent(host.Provider.GetContent(content.ID), true);

                Assert.Equal(0L, Rows("sf_ChunkInfo", content));
                Assert.Equal(0L, Rows("sf_ChunkData", content));
            }
        }

        [Fact]
        public void A_cancelled_Executing_gives_no_chunk_info_and_saves_nothing()
        {
            using (var host = new Host())
            {
                IContent content = host.NewContent();
                // This info is created before the handler is added, so it is not null and can be
                // passed to SaveChunkInfo after the cancel.
                IChunkInfo info = host.Chunks.CreateChunkInfo(content);
                // From here on, every Executing event of the provider is cancelled. Both the
                // create call and the save call below then come back empty or write nothing.
                host.Provider.Executing += (sender, e) => e.Cancel = true;

                Assert.Null(host.Chunks.CreateChunkInfo(content));
                host.Chunks.SaveChunkInfo(info);
                Assert.Equal(0L, Rows("sf_ChunkInfo", content));
            }
        }

        [Fact]
        public void The_streams_reject_a_null_buffer_and_a_negative_offset_or_count()
        {
            using (var host = new Host())
            {
                IContent content = host.NewContent();
                var streaming = (IStreamingContentProvider)host.Chunks;
                var buffer = new byte[4];
                using (Stream upload = streaming.GetUploadStream((IStreamableContent)content))
                {
                    // Upload and download streams check their arguments the same way: a null
                    // buffer throws ArgumentNullException, and a negative offset or count throws
                    // ArgumentException.
                    Assert.Throws<ArgumentNullException>(() => upload.Write(null, 0, 0));
                    Assert.Throws<ArgumentException>(() => upload.Write(buffer, -1, 1));
                    Assert.Throws<ArgumentException>(() => upload.Write(buffer, 0, -1));
                }
                using (Stream download = streaming.GetDownloadStream((IStreamableContent)host.Provider.GetContent(content.ID)))
                {
                    Assert.Throws<ArgumentNullException>(() => download.Read(null, 0, 0));
                    Assert.Throws<ArgumentException>(() => download.Read(buffer, -1, 1));
                    Assert.Throws<ArgumentException>(() => download.Read(buffer, 0, -1));
                }
            }
        }

        [Fact]
        public void Uploading_onto_text_content_is_not_supported_and_keeps_the_text()
        {
            using (var host = new Host())
            {
                // Text content holds its body in the Content property, and the upload request must
                // not change it.
                IContent text = host.Provider.CreateContent("text/html");
                text.Content = "<p>Hi</p>";
                host.Provider.SaveContent(text, true);

                var loaded = (IStreamableContent)host.Provider.GetContent(text.ID);
                Assert.Throws<NotSupportedException>(() => ((IStreamingContentProvider)host.Chunks).GetUploadStream(loaded));
                Assert.Equal("<p>Hi</p>", host.Provider.GetContent(text.ID).Content);
            }
        }
    }
}
