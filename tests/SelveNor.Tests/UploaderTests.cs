/*
 * Tests Uploader against a StubServer through a ClassFactory clone bound to a static settings
 * provider, so the uploader uses this test's base URL and the KEY1 API key. Upload creates a
 * session for a file, sets its alias and chunk length, and returns the attachment id that the
 * tests look up in the server's records.
 */
using System;
using System.IO;
using SelveNor.FTA;
using SelveNor.Settings;
using Xunit;

namespace SelveNor.Tests
{
    public class UploaderTests : IDisposable
    {
        private readonly StubServer server = new StubServer().AddUser("u@x.test", "pw", "KEY1").Start();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selvenor-uploader-" + Guid.NewGuid().ToString("N"));
        private readonly SharedSettings settings;
        private readonly IClassFactory factory;

        public UploaderTests()
        {
            Directory.CreateDirectory(folder);
            WindowsServicesTests.BootstrapInTestRunFolder();
            settings = new SharedSettings { DefaultBaseUrl = server.BaseUrl };
            var provider = new SettingsProviderStatic(settings, ClassFactory.Instance.CreatePolicy<SettingsProviderWorker>());
            // The key is set on the same settings object the provider wraps, so the factory clone
            // sees it too.
            settings.PersistedApiKey = "KEY1";
            factory = ((ClassFactory)ClassFactory.Instance).CloneWithSettings(provider);
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }

        private string MakeFile(string name, int length)
        {
            var bytes = new byte[length];
            // Seeding Random with the length gives a file of a given size the same contents in
            // every run.
            new Random(length).NextBytes(bytes);
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static string Upload(Uploader uploader, string path, long chunkLength)
        {
            var session = uploader.UploadStateFactory.CreateNewSession(path);
            session.FileAlias = Path.GetFileName(path);
            session.ChunkLengthInBytes = chunkLength;
            return uploader.UploadAttachment(session, null, null);
        }

        [Fact]
        public void ChunkedUploadIsReassembledOnTheServer()
        {
            var path = MakeFile("big.bin", 2500);
            using (var uploader = new Uploader(factory) { SelectedSettings = settings })
            {
                // With 1000-byte chunks, the 2500-byte file goes up as 1000, 1000 and 500 bytes,
                // which the server must join in order to match the file.
                var id = Upload(uploader, path, 1000);

                Assert.Equal(File.ReadAllBytes(path), server.AttachmentBytes(id));
            }
        }

        [Fact]
        public void RejectedRecipientStopsTheSend()
        {
            using (var uploader = new Uploader(factory) { SelectedSettings = settings })
            {
                // Validation returns messages instead of throwing, and one of them names the bad
                // address.
                var errors = uploader.ValidateRecipients(new[] { "a@x.test", "not-an-address" });
                Assert.Contains(errors, e => e.Contains("not-an-address"));

                // Sending to an invalid address throws, and the server keeps no message.
                Assert.ThrowsAny<Exception>(() => uploader.SendMessage(new[] { "not-an-address" }, null, null, null, "S", "M", new SendMessageOptions()));
                Assert.Empty(server.Messages());
            }
        }

        [Fact]
        public void UnconfirmedAttachmentIsDeletedOnDispose()
        {
            string kept, dropped;
            using (var uploader = new UploaderWithAutoTrackingAttachments(factory, settings))
            {
                kept = Upload(uploader, MakeFile("kept.txt", 10), 0);
                dropped = Upload(uploader, MakeFile("dropped.txt", 12), 0);
                // Only kept is confirmed, so disposing the auto-tracking uploader deletes dropped
                // from the server, as the null record below shows.
                uploader.ConfirmAttachment(kept);
            }

            Assert.NotNull(server.Attachment(kept));
            Assert.Null(server.Attachment(dropped));
        }
    }
}
