/*
 * Tests UploadQueueLogic directly. Each test builds its own queue, adds files written to a temp
 * folder, calls Start, and polls FileItem states. It then compares those states with the
 * attachment records and bytes the StubServer stores. Files are added, and cancels or deletions
 * made, before Start, so they are in place before the queue begins work. Dispose ends the queue,
 * then the server, then deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SelveNor.WCF;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// The upload queue the agent's service runs, against the server stand-in.
    /// </summary>
    public class UploadQueueTests : IDisposable
    {
        private readonly StubServer server = new StubServer().AddUser("u@x.test", "pw", "KEY1", null).Start();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selvenor-queue-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A fresh instance per test rather than UploadQueueLogic.Instance, so items from other
        /// tests are not in it.
        /// </summary>
        private readonly UploadQueueLogic queue = new UploadQueueLogic();

        public UploadQueueTests()
        {
            Directory.CreateDirectory(folder);
            AgentScreenTests.SignedInTo(server);
        }

        public void Dispose()
        {
            queue.Dispose();
            server.Dispose();
            Directory.Delete(folder, true);
        }

        private string MakeFile(string name, int length)
        {
            var path = Path.Combine(folder, name);
            // Byte i is i*7 mod 256, so the content is not uniform; at i = 37, for example, 259
            // wraps to 3.
            File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray());
            return path;
        }

        private static SessionInfo NewSession()
        {
            return new SessionInfo { SessionId = Guid.NewGuid(), ShowDialog = DialogAfterUpload.NoDialog };
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // Checks up to 300 times, 100 ms apart (about 30 seconds), then asserts, so a timeout
            // fails the test.
            for (var i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        private byte[] ServerBytes(FileItem item)
        {
            return server.AttachmentBytes(item.AttachmentId);
        }

        [Fact]
        public void QueuedFileIsUploadedWithItsBytes()
        {
            var path = MakeFile("a.bin", 200000);
            var item = queue.AddFile(NewSession(), path, null);
            Assert.Equal(UploadingState.NotUploaded, item.State);
            // BytesTotal is the file length as soon as the item is queued, before any upload.
            Assert.Equal(200000, item.BytesTotal);

            queue.Start();

            WaitUntil(() => item.State == UploadingState.Uploaded);
            Assert.Equal(item.BytesTotal, item.BytesUploaded);
            Assert.Equal(File.ReadAllBytes(path), ServerBytes(item));
            // QueryFileStatus finds the item again by its element id.
            Assert.Equal(item.ElementId, queue.QueryFileStatus(new[] { item.ElementId }).Single().ElementId);
        }

        [Fact]
        public void CanceledFileAndSessionAreNotUploaded()
        {
            var first = NewSession();
            var canceledFile = queue.AddFile(first, MakeFile("a.bin", 100), null);
            var kept = queue.AddFile(first, MakeFile("b.bin", 100), null);
            var second = NewSession();
            var inCanceledSession = queue.AddFile(second, MakeFile("c.bin", 100), null);

            // Cancelling one file leaves its sibling in the first session; cancelling the second
            // session removes it from the queue and marks its file Canceled.
            queue.CancelItems(new[] { canceledFile.ElementId });
            queue.CancelSessions(new[] { second.SessionId });
            queue.Start();

            WaitUntil(() => kept.State == UploadingState.Uploaded);
            Assert.Equal(new[] { kept.ElementId }, queue.GetPendingItems().Select(b => b.FileItem.ElementId));
            Assert.Null(queue.GetSession(second.SessionId, false));
            Assert.Equal(UploadingState.Canceled, inCanceledSession.State);
            // Only the kept file reached the server.
            Assert.Single(server.Records("attachments"));
        }

        [Fact]
        public void OneFailingFileDoesNotStopTheOthers()
        {
            // With exe blocked in the signed-in settings, d.exe must fail with a message naming
            // .exe.
            AgentScreenTests.SignedInTo(server).BlockedExtensionsArray = new[] { "exe" };
            var session = NewSession();
            var before = queue.AddFile(session, MakeFile("a.bin", 100), null);
            var gone = queue.AddFile(session, MakeFile("b.bin", 100), null);
            var after = queue.AddFile(session, MakeFile("c.bin", 100), null);
            var blocked = queue.AddFile(session, MakeFile("d.exe", 100), null);
            // b.bin is deleted after being queued, so its upload fails for lack of the file.
            File.Delete(gone.FullFileName);

            queue.Start();

            // Waiting on files on both sides of the failing ones shows that the queue carried on
            // past each error.
            WaitUntil(() => after.State == UploadingState.Uploaded && before.State == UploadingState.Uploaded);
            Assert.Equal(UploadingState.Error, gone.State);
            Assert.False(string.IsNullOrEmpty(gone.ErrorMessage));
            Assert.Equal(UploadingState.Error, blocked.State);
            Assert.Contains(".exe", blocked.ErrorMessage);
            // Only a.bin and c.bin reach the server.
            Assert.Equal(2, server.Records("attachments").Count());
        }
    }
}
