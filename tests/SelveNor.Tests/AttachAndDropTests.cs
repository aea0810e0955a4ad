/*
 * Drives the agent's queue window and drop form inside the test process against a StubServer with
 * one signed-in user, and checks what the UploaderService queues and what reaches the server. The
 * constructor signs in, reads the user's settings through an Uploader, turns off
 * RememberLastBrowsedFolder, then places the service where the agent's Program looks for it and
 * starts it. Dispose undoes these steps in reverse. Each test makes files in its own temporary
 * folder and steps a screen through RunQueue or RunDrop, whose callback runs on every tick and
 * moves a local step counter on until it returns true. Assertions then check the queued items, the
 * server's attachment records and the trace log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SelveNor.WCF;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// The queue window's attach buttons with their file and folder dialogs answered, and the form
    /// of a drop of several files, as the drop handler opens it; the agent's service uploads to the
    /// server stand-in, whose settings document gives the blocked extensions.
    /// </summary>
    public class AttachAndDropTests : IDisposable
    {
        /// <summary>
        /// The refusal warning is expected to quote exactly this list, formatted together with the
        /// refused extension; see the trace assertion in the first test.
        /// </summary>
        private const string ServerBlockedList = "exe;vbs;pif;scr;bat;cmd;com;cpl";
        /// <summary>
        /// Start returns the server itself, which lets the field be set in one chained expression.
        /// </summary>
        private readonly StubServer server = new StubServer().AddUser("u@x.test", "pw", "KEY1", null).Start();
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so every test instance gets its own
        /// folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selvenor-attach-" + Guid.NewGuid().ToString("N"));
        private readonly UploaderService service = new UploaderService();
        private readonly SharedSettings settings;

        public AttachAndDropTests()
        {
            // Creating dir/sub also creates the folder and dir above it; MakeFile writes into
            // these and does not create directories itself.
            Directory.CreateDirectory(Path.Combine(folder, "dir", "sub"));
            // The tests change this settings object later (DefaultBrowseFilesFolder,
            // AgentMaxFilesToDrop).
            settings = AgentScreenTests.SignedInTo(server);
            // As the agent does at its start: the user's settings document from the server.
            using (var uploader = new SelveNor.FTA.Uploader(ClassFactory.Instance))
            {
                // Loads the user's settings from the server into settings, including the blocked
                // extensions that the refusal checks rely on.
                uploader.ReadSettings(settings);
            }
            // The dialogs are answered with bare file names, which only resolve if the dialog
            // opens in the folder that each test sets as DefaultBrowseFilesFolder.
            settings.RememberLastBrowsedFolder = false;
            // Set before Start, so that any screen the tests open finds this service.
            SetAgentService(service);
            service.Start();
        }

        public void Dispose()
        {
            // Cleared first, so the static property no longer points at the service that is
            // disposed next.
            SetAgentService(null);
            service.Dispose();
            server.Dispose();
            // The recursive delete removes the dir/sub tree together with every file MakeFile
            // wrote.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The service the agent's Program holds, which its screens hand the files to.
        /// </summary>
        private static void SetAgentService(UploaderService value)
        {
            // Program and its property are non-public, so reflection reaches them; the null target
            // is right because the property is static. If the type or the property is missing,
            // GetType or GetProperty returns null and the chain throws.
            typeof(UploaderService).Assembly.GetType("SelveNor.Program")
                .GetProperty("UploaderService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        private string MakeFile(string name, int length)
        {
            var path = Path.Combine(folder, name);
            // The bytes are all zero: only the name and the length matter. The lengths feed the
            // size totals in the drop test.
            File.WriteAllBytes(path, new byte[length]);
            return path;
        }

        /// <summary>
        /// Shows the queue window's control; steps gets it on each tick until it returns true.
        /// </summary>
        private static void RunQueue(Func<ViewQueue, bool> steps)
        {
            AgentScreenTests.RunScreen(() =>
            {
                using (var form = new Form { Width = 600, Height = 300 })
                {
                    var queue = new ViewQueue { Dock = DockStyle.Fill };
                    form.Controls.Add(queue);
                    queue.ApplyResources();
                    // ShowDialog blocks until the form closes, so a steps callback must close the
                    // form for RunQueue to end.
                    form.ShowDialog();
                }
            }, () =>
            {
                // ToList takes a snapshot first, because forms can open or close during a tick and
                // OpenForms must not change while it is being enumerated.
                var form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Controls.OfType<ViewQueue>().Any());
                return form != null && steps(form.Controls.OfType<ViewQueue>().Single());
            });
        }

        /// <summary>
        /// Answers the open file or folder dialog: the names typed into its file name box, then the
        /// button pressed. False while no dialog is open.
        /// </summary>
        private static bool AnswerDialog(string button, string fileNames)
        {
            // The dialog is found as an open form whose class is nested in CommonDialog. The first
            // such form is taken.
            var dialog = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.GetType().DeclaringType == typeof(CommonDialog));
            if (dialog == null) return false;
            if (fileNames != null)
            {
                // Takes the topmost control whose exact type is ComboBox (subclasses are skipped)
                // as the file name box. A value such as "\"a.txt\" \"b.bin\"" names several files
                // at once.
                dialog.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).First().Text = fileNames;
            }
            // BeginInvoke queues the click on the dialog's thread, so the tick returns at once
            // instead of waiting on the dialog. Single throws if no button, or more than one, has
            // this text.
            dialog.BeginInvoke(new Action(dialog.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick));
            return true;
        }

        /// <summary>
        /// Opens the drop's form as the drop handler does; steps gets it on each tick.
        /// </summary>
        private static void RunDrop(string[] paths, SessionInfo session, Func<frmConfigureDrop, bool> steps)
        {
            // Create gets the dropped paths and the session; ShowDialog blocks until a steps
            // callback clicks OK or Cancel.
            AgentScreenTests.RunScreen(() => frmConfigureDrop.Create(paths, session).ShowDialog(), () =>
            {
                var form = Application.OpenForms.OfType<frmConfigureDrop>().FirstOrDefault();
                return form != null && steps(form);
            });
        }

        private static void Click(Control parent, string name)
        {
            // Clicked through BeginInvoke, so a handler that opens a modal dialog does not block
            // the tick that clicked it.
            parent.BeginInvoke(new Action(((Button)AgentScreenTests.Find(parent, name)).PerformClick));
        }

        private void WaitForServerFiles(params string[] names)
        {
            Func<string[]> held = () => server.Records("attachments").Select(a => (string)a["filename"]).OrderBy(n => n).ToArray();
            // Polls up to 300 times at 100 ms, about 30 s, and stops once enough files are held.
            // Assert.Equal then requires exactly these names, so an extra or missing file still
            // fails.
            for (var i = 0; i < 300 && held().Length < names.Length; i++) Thread.Sleep(100);
            Assert.Equal(names.OrderBy(n => n), held());
        }

        /// <summary>
        /// The queued files by name, all of them in one session.
        /// </summary>
        private string[] QueuedInOneSession()
        {
            var items = service.Logic.GetPendingItems().ToList();
            // Assert.Single fails both on an empty queue and when the items are spread over more
            // than one session id.
            Assert.Single(items.Select(i => i.SessionId).Distinct());
            return items.Select(i => Path.GetFileName(i.FileItem.FullFileName)).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void AttachRefusesABlockedFileThenUploadsTheChosenFilesInOneSession()
        {
            MakeFile("a.txt", 10);
            MakeFile("b.bin", 20000);
            MakeFile("evil.exe", 10);
            settings.DefaultBrowseFilesFolder = folder;
            // The listener collects the trace output, where a shown message box logs a "Show:"
            // line. It is removed in finally, so a failing test does not leave it on the global
            // Trace listeners.
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            var step = 0;
            var refusedInTheDialog = false;
            var rows = 0;

            try
            {
                RunQueue(queue =>
                {
                    var box = AgentScreenTests.MessageBoxShown();
                    switch (step)
                    {
                        case 0:
                            // Step 0 opens the file dialog. Each later step waits in its case
                            // until the screen has moved on.
                            Click(queue, "cmdSecureAttach");
                            step++;
                            break;
                        case 1:
                            if (AnswerDialog("Open", "evil.exe")) step++;
                            break;
                        case 2:
                            if (box == null) break;
                            // Read while the warning is still open: an empty queue shows that
                            // evil.exe was refused before anything was queued.
                            refusedInTheDialog = !service.Logic.GetPendingItems().Any();
                            // Setting DialogResult on a modal form closes it.
                            box.DialogResult = DialogResult.OK;
                            step++;
                            break;
                        case 3:
                            // Waits until the warning has closed and the file dialog is open
                            // again, then picks the two allowed files in one answer.
                            if (box == null && AnswerDialog("Open", "\"a.txt\" \"b.bin\"")) step++;
                            break;
                        case 4:
                            // Counts the cmdDel buttons, one per queued row, and keeps the highest
                            // count seen across ticks.
                            rows = Math.Max(rows, queue.Controls.Find("cmdDel", true).Length);
                            // Once the session is uploaded, the agent opens its send dialog.
                            var send = Application.OpenForms.OfType<frmEditMessage>().FirstOrDefault();
                            // Both have to happen: the send dialog has opened and two rows have
                            // been seen. Closing both forms ends RunQueue.
                            if (send == null || rows < 2) break;
                            send.Close();
                            queue.FindForm().Close();
                            return true;
                    }
                    return false;
                });
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.True(refusedInTheDialog);
            // The expected line is "Show:" followed by the warning formatted with "exe" (no dot)
            // and ServerBlockedList.
            Assert.Contains("Show:" + Utils.Format(Messages.ProhibitedExtensionWarning, "exe", ServerBlockedList), log.ToString());
            Assert.Equal(2, rows);
            Assert.Equal(new[] { "a.txt", "b.bin" }, QueuedInOneSession());
            WaitForServerFiles("a.txt", "b.bin");
        }

        [Fact]
        public void AttachFolderUploadsTheFolderFilesInOneSessionAndRefusesTheBlockedOne()
        {
            MakeFile(@"dir/one.txt", 10);
            MakeFile(@"dir/two.txt", 20);
            MakeFile(@"dir/run.bat", 30);
            MakeFile(@"dir/sub/three.txt", 40);
            // The folder dialog opens at dir; answering it with null names only presses OK, which
            // accepts that folder.
            settings.DefaultBrowseFilesFolder = Path.Combine(folder, "dir");
            var step = 0;

            RunQueue(queue =>
            {
                if (step == 0)
                {
                    Click(queue, "cmdSecureAttachFolder");
                    step++;
                }
                else if (step == 1 && AnswerDialog("OK", null))
                {
                    step++;
                }
                else if (step == 2 && queue.Controls.Find("cmdDel", true).Length == 3)
                {
                    queue.FindForm().Close();
                    return true;
                }
                return false;
            });

            // The folder's own files; its subfolders are not taken.
            Assert.Equal(new[] { "one.txt", "run.bat", "two.txt" }, QueuedInOneSession());
            var refused = service.Logic.GetPendingItems().Single(i => i.FileItem.FullFileName.EndsWith("run.bat")).FileItem;
            // run.bat stays in the queue in the Error state. Its message carries ".bat" with a
            // dot, unlike the "exe" in the dialog warning.
            Assert.Equal(UploadingState.Error, refused.State);
            Assert.Equal(Utils.Format(Messages.Error_BlockedByExtension, ".bat"), refused.ErrorMessage);
            // Only the two allowed files reach the server.
            WaitForServerFiles("one.txt", "two.txt");
        }

        [Fact]
        public void DropFormListsTheFilesWithTotalsBlockedOnesUncheckedAndOkUploadsTheCheckedInOneSession()
        {
            // The sizes give the totals below: 1000 + 2048 + 3000 + 20000 = 26048 bytes found, and
            // 26048 − 2048 = 24000 bytes checked, since run.bat is unchecked.
            MakeFile(@"dir/one.txt", 1000);
            MakeFile(@"dir/run.bat", 2048);
            MakeFile(@"dir/sub/three.txt", 3000);
            var loose = MakeFile("b.bin", 20000);
            // A folder among the dropped paths turns zipping on (the drop handler's rule).
            var session = new SessionInfo { SessionId = Guid.NewGuid(), ZipFiles = true, ShowDialog = DialogAfterUpload.NoDialog };
            string[] listed = null;
            string discovered = null, toUpload = null;
            var zipShown = false;

            RunDrop(new[] { Path.Combine(folder, "dir"), loose }, session, form =>
            {
                var list = (ListView)AgentScreenTests.Find(form, "listView");
                // Waits until all four files are listed and OK is enabled, then reads the form
                // once.
                if (list.Items.Count < 4 || !AgentScreenTests.Find(form, "btnOK").Enabled) return false;
                // Each row becomes "name group checked". The name comes from the tooltip, which
                // holds the path. The rows are sorted so the order of the scan does not matter.
                listed = list.Items.Cast<ListViewItem>()
                    .Select(i => Path.GetFileName(i.ToolTipText) + " " + i.Group.Name + " " + i.Checked).OrderBy(s => s).ToArray();
                discovered = AgentScreenTests.Find(form, "lblDiscoveredItems").Text;
                toUpload = AgentScreenTests.Find(form, "lblCheckedItems").Text;
                var zip = (CheckBox)AgentScreenTests.Find(form, "chkZIP");
                zipShown = zip.Checked;
                // Zipping is turned off before OK, so the three files are queued by their own
                // names; the assertion on the queue below depends on this.
                zip.Checked = false;
                Click(form, "btnOK");
                return true;
            });

            // sub/three.txt is listed, so a dropped folder is scanned through its subfolders,
            // unlike Attach Folder in the test above.
            Assert.Equal(new[] { "b.bin lgUpload True", "one.txt lgUpload True", "run.bat lgDisabled False", "three.txt lgUpload True" }, listed);
            Assert.Equal("4 files (" + Utils.BytesToString(26048, 1, 1) + ")", discovered);
            Assert.Equal("3 files (" + Utils.BytesToString(24000, 1, 1) + ")", toUpload);
            Assert.True(zipShown);
            Assert.Equal(new[] { "b.bin", "one.txt", "three.txt" }, QueuedInOneSession());
            WaitForServerFiles("b.bin", "one.txt", "three.txt");
        }

        [Fact]
        public void DropScanStopsAtTheFileLimitAndCancelUploadsNothing()
        {
            for (var i = 0; i < 5; i++) MakeFile(@"dir/f" + i + ".txt", 10);
            // With a limit of 2, only two of the five files are listed. The value is put back to 0
            // in finally even if the steps fail.
            settings.AgentMaxFilesToDrop = 2;
            var listed = -1;

            try
            {
                RunDrop(new[] { Path.Combine(folder, "dir") }, new SessionInfo { SessionId = Guid.NewGuid(), ShowDialog = DialogAfterUpload.NoDialog }, form =>
                {
                    var list = (ListView)AgentScreenTests.Find(form, "listView");
                    // An empty list means the scan has not filled it yet.
                    if (list.Items.Count == 0 || !AgentScreenTests.Find(form, "btnOK").Enabled) return false;
                    listed = list.Items.Count;
                    Click(form, "btnCancel");
                    return true;
                });
            }
            finally
            {
                settings.AgentMaxFilesToDrop = 0;
            }

            Assert.Equal(2, listed);
            // After Cancel, nothing is queued and the server holds no attachment.
            Assert.Empty(service.Logic.GetPendingItems());
            Assert.Empty(server.Records("attachments"));
        }
    }
}
