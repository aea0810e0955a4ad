/*
 * Drives the agent's WinForms screens inside the test process against a stub server. Each test
 * hands RunScreen a show action and a step function. RunScreen queues both onto one shared STA
 * thread, where a 200 ms WinForms timer calls the step function until it returns true while the
 * thread pumps messages, and the test thread waits for that to finish. SignedInTo prepares the
 * shared settings the screens read, so it runs in the constructor before any screen is shown. Step
 * functions find forms through Application.OpenForms, MessageBoxShown and Find, and act by setting
 * text and clicking buttons.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
    /// The agent's screens in this process, on the test's X display: the UI services bootstrapped
    /// as the agent's Program does, the settings of the test run pointed at the server stand-in.
    /// Each screen runs on a thread of its own with its message loop; a timer on that thread does
    /// what the user does.
    /// </summary>
    public class AgentScreenTests : IDisposable
    {
        /// <summary>
        /// One user with password pw and API key KEY1, the same key SignedInTo stores, so the
        /// signed-in settings match the server.
        /// </summary>
        private readonly StubServer server = new StubServer().AddUser("u@x.test", "pw", "KEY1", null).Start();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selvenor-screens-" + Guid.NewGuid().ToString("N"));

        public AgentScreenTests()
        {
            Directory.CreateDirectory(folder);
            SignedInTo(server);
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Bootstraps the UI services and signs the run's settings in at the server with KEY1.
        /// </summary>
        internal static SharedSettings SignedInTo(StubServer server)
        {
            WindowsServicesTests.BootstrapInTestRunFolder();
            ClassFactory.Bootstrap(new WindowsUiBootstrapper());
            var settings = MigrationUtils.Instance.CurrentSettings;
            settings.DefaultBaseUrl = server.BaseUrl;
            settings.UserName = "u@x.test";
            settings.PersistedApiKey = "KEY1";
            return settings;
        }

        /// <summary>
        /// The screens waiting for the UI thread: RunScreen adds to it and the thread takes them in
        /// order, so two screens never run at once.
        /// </summary>
        private static readonly BlockingCollection<Action> screens = new BlockingCollection<Action>();

        /// <summary>
        /// Mono posts the WinForms work of a process to its first UI thread, so every screen runs on
        /// this one thread; it is a foreground thread while a screen runs, as the agent's UI thread is.
        /// </summary>
        private static readonly Thread uiThread = StartUiThread();

        private static Thread StartUiThread()
        {
            var thread = new Thread(() =>
            {
                foreach (var screen in screens.GetConsumingEnumerable())
                {
                    // While a screen runs the thread is foreground, so the process cannot exit
                    // under an open screen; between screens it is background, so the idle thread
                    // never keeps the test run alive.
                    Thread.CurrentThread.IsBackground = false;
                    screen();
                    Thread.CurrentThread.IsBackground = true;
                }
            }) { IsBackground = true };
            // WinForms dialogs and controls need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Runs the screen on the UI thread; steps runs on each timer tick until it returns true,
        /// and the thread's messages are pumped until then.
        /// </summary>
        internal static void RunScreen(Action show, Func<bool> steps)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                screens.Add(() =>
                {
                    try
                    {
                        // As the agent's Program does on its UI thread.
                        FormUtils.Install();
                        // A WinForms timer ticks on this thread through its message loop, so steps
                        // touches the controls from the thread that owns them.
                        using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                        {
                            var finished = false;
                            timer.Tick += (s, e) =>
                            {
                                // finished makes steps run only until its first true, even if
                                // another tick still arrives.
                                if (!finished && steps())
                                {
                                    finished = true;
                                    timer.Stop();
                                }
                            };
                            timer.Start();
                            // show may block in a modal ShowDialog, whose own loop keeps the timer
                            // ticking; the loop below pumps for a show that returns before steps
                            // is done.
                            show();
                            // A screen that the code posts to the UI thread opens from this loop.
                            while (!finished)
                            {
                                Application.DoEvents();
                                Thread.Sleep(20);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Captured rather than thrown, since an exception here would end the UI
                        // thread and block every later screen.
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                // A hung screen fails the test after two minutes instead of blocking the run.
                Assert.True(done.Wait(120000), "the screen did not close");
            }
            // The UI thread's exception is rethrown on the test thread, kept as the inner
            // exception with its own stack trace.
            if (error != null) throw new TargetInvocationException(error);
        }

        internal static Form MessageBoxShown()
        {
            // MessageBox forms are types nested in MessageBox, so their declaring type identifies
            // them; ToList snapshots OpenForms before the search.
            return Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.GetType().DeclaringType == typeof(MessageBox));
        }

        internal static Control Find(Control parent, string name)
        {
            // Searches all descendants; Single throws when the name matches no control or more
            // than one.
            return parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void SignInDialogRefusesAWrongPasswordThenSignsInAndSavesTheKey()
        {
            var settings = MigrationUtils.Instance.CurrentSettings;
            // Starts signed out and without a server URL, so the dialog must connect before it
            // offers the sign-in fields.
            settings.Logout(true);
            settings.DefaultBaseUrl = null;
            var provider = MigrationUtils.Instance.SettingsProvider;
            // step goes through connect, wrong password, error dismissed, right password; each
            // case breaks with false until its control is ready, so a tick that comes too early is
            // waited out.
            var step = 0;
            var errorShownWhileOpen = false;
            var result = ShowConfigResult.NotShown;

            RunScreen(() => result = MigrationUtils.Instance.UiHelper.ShowConfig(provider, true, true, false), () =>
            {
                var dialog = Application.OpenForms.OfType<frmConfig>().FirstOrDefault();
                if (dialog == null) return false;
                var box = MessageBoxShown();
                var userName = Find(dialog, "UserNameBox");
                switch (step)
                {
                    case 0:
                        Find(dialog, "UrlBox").Text = server.BaseUrl;
                        ((Button)Find(dialog, "btnConnect")).PerformClick();
                        step++;
                        break;
                    case 1:
                        if (!userName.Visible || !userName.Enabled) break;
                        userName.Text = "u@x.test";
                        Find(dialog, "PasswordBox").Text = "wrong";
                        ((Button)Find(dialog, "btnOK")).PerformClick();
                        step++;
                        break;
                    case 2:
                        if (box == null) break;
                        // While the error box is up the settings must still lack a key, showing
                        // the wrong password stored nothing.
                        errorShownWhileOpen = !provider.CurrentSettings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.UriAndKey);
                        box.DialogResult = DialogResult.OK;
                        step++;
                        break;
                    case 3:
                        if (!Find(dialog, "btnOK").Enabled) break;
                        Find(dialog, "PasswordBox").Text = "pw";
                        ((Button)Find(dialog, "btnOK")).PerformClick();
                        return true;
                }
                return false;
            });

            Assert.True(errorShownWhileOpen);
            Assert.Equal(ShowConfigResult.OK, result);
            Assert.Equal("KEY1", provider.CurrentSettings.ResolvedApiKey);
            // A new file provider reads the settings back from disk, so the key and URL are
            // checked as persisted, not only as held in memory.
            var saved = new Settings.SettingsProviderFile(new Settings.SettingsProviderWorker()).CurrentSettings;
            Assert.Equal("KEY1", saved.ResolvedApiKey);
            // Trailing slashes are trimmed on both sides, so URLs differing only in that slash
            // compare equal.
            Assert.Equal(server.BaseUrl.TrimEnd('/'), saved.DefaultBaseUrl.TrimEnd('/'));
        }

        [Fact]
        public void QueueRowDeleteAsksThenCancelsTheFileAndTheRowGoes()
        {
            var path = Path.Combine(folder, "f1.txt");
            File.WriteAllText(path, "hello world");
            var service = new UploaderService();
            // Points the agent Program's non-public static UploaderService at this instance, the
            // one the upload below goes to.
            typeof(UploaderService).Assembly.GetType("SelveNor.Program")
                .GetProperty("UploaderService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, service);
            var rowsSeen = new List<int>();
            var asked = false;

            using (service)
            {
                // Queues one file with no dialog after upload.
                service.UploadAttachments(new SessionInfo { SessionId = Guid.NewGuid(), ShowDialog = DialogAfterUpload.NoDialog }, new[] { new FileSourceInfo(path) }, null);
                RunScreen(() =>
                {
                    using (var form = new Form())
                    {
                        form.Controls.Add(new ViewQueue { Dock = DockStyle.Fill });
                        form.ShowDialog();
                    }
                }, () =>
                {
                    var form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Controls.OfType<ViewQueue>().Any());
                    if (form == null) return false;
                    // Each row has a delete button named cmdDel, so their count is the number of
                    // rows shown.
                    var rows = form.Controls[0].Controls.Find("cmdDel", true);
                    rowsSeen.Add(rows.Length);
                    var box = MessageBoxShown();
                    if (box != null)
                    {
                        // True only if the item was still pending while the question showed, which
                        // proves the delete asks before it cancels.
                        asked = service.Logic.GetPendingItems().Any();
                        box.DialogResult = DialogResult.OK;
                    }
                    else if (rows.Length == 1 && !asked)
                    {
                        // Clicked from the message loop: the timer does not tick while its own handler runs.
                        form.BeginInvoke(new Action(((Button)rows[0]).PerformClick));
                    }
                    else if (rows.Length == 0 && asked)
                    {
                        // Closing ends the ShowDialog inside show, and returning true stops the
                        // timer and the pump loop.
                        form.Close();
                        return true;
                    }
                    return false;
                });
            }

            Assert.True(asked);
            // The row must have been seen at least once, so the delete acted on a listed row
            // rather than on an empty queue.
            Assert.Contains(1, rowsSeen);
            Assert.Empty(service.Logic.GetPendingItems());
        }
    }
}
