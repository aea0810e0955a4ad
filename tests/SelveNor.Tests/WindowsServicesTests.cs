/*
 * Exercises the services that the Windows bootstrapper registers: the settings file provider, the
 * HTTP request factory, tracing, resumable upload sessions and the JSON and XML error parsers.
 * Each instance points XDG_CONFIG_HOME and XDG_DATA_HOME at one static test-run folder shared by
 * every test in the process, then bootstraps the class factory. Each instance also gets its own
 * scratch folder, which Dispose deletes. Tests that overwrite a settings file in the shared config
 * folder keep its old bytes and put them back, or delete the file, in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using SelveNor.FTA;
using SelveNor.Settings;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// The Windows services of SelveNor.Windows. Settings and logs go to a folder of this test run
    /// named by XDG_CONFIG_HOME / XDG_DATA_HOME (Mono's ApplicationData / LocalApplicationData), never
    /// into the user's ~/.config. The folder stays for the run: the process-wide settings provider
    /// keeps the folder it first saw.
    /// </summary>
    public class WindowsServicesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this folder is unique per test, unlike the
        /// static folder below.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selvenor-windows-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The random suffix keeps separate runs apart, and being static it is fixed once for every
        /// test instance in the process.
        /// </summary>
        private static readonly string TestRunFolder = Path.Combine(Path.GetTempPath(), "selvenor-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The settings provider puts its data under a SelveNor subfolder of this path, as
        /// SettingsFileRoundTrip asserts.
        /// </summary>
        private static readonly string configHome = Path.Combine(TestRunFolder, "config");

        public WindowsServicesTests()
        {
            Directory.CreateDirectory(folder);
            // Runs for every test, but the variables get the same values each time, so later
            // bootstraps see the same folders as the first.
            BootstrapInTestRunFolder();
        }

        /// <summary>
        /// Internal and static so that other test classes in the assembly can bootstrap into the
        /// same folders.
        /// </summary>
        internal static void BootstrapInTestRunFolder()
        {
            Directory.CreateDirectory(configHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TestRunFolder, "data"));
            // Bootstrap comes after the variables are set so the services it registers resolve
            // their folders inside the test-run folder.
            ClassFactory.Bootstrap(new WindowsBootstrapper());
        }

        public void Dispose()
        {
            // The server document is held process-wide; leave an empty one behind.
            new SettingsProviderFile(new SettingsProviderWorker()).UpdateFromServerResponse(
                new ResponseContentParserJson("{}"), new Uri("http://127.0.0.1/"));
            // The recursive delete also removes files a test wrote there, such as f.bin.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void BootstrapServesSettingsRequestsAndTracing()
        {
            // The factory must hand out the file-based provider, not just any ISettingsProvider.
            var provider = ClassFactory.Instance.CreatePolicy<ISettingsProvider>();
            Assert.IsType<SettingsProviderFile>(provider);
            Assert.NotNull(provider.CurrentSettings.Settings);

            // The request is only built and checked for null; the test never sends it.
            var request = ClassFactory.Instance.CreatePolicy<IHttpRequestServiceFactory>()
                .Create(new Uri("http://127.0.0.1:1/api/user"), provider.CurrentSettings.Settings);
            Assert.NotNull(request);

            var tracing = ClassFactory.Instance.TracingModule;
            var marker = "marker " + Guid.NewGuid();
            // A host object names the log: under the test runner there is no entry assembly.
            using (tracing.StartTracing(this))
            {
                Trace.TraceInformation(marker);
            }
            // The log is read after the using block has ended the tracing, and it is named after
            // the host object's assembly.
            Assert.Contains(marker, File.ReadAllText(Path.Combine(tracing.CoreTraceFolder, "SelveNor.Tests.log")));
        }

        [Fact]
        public void SettingsFileRoundTrip()
        {
            var first = new SettingsProviderFile(new SettingsProviderWorker());
            var settings = first.CurrentSettings;
            settings.DefaultBaseUrl = "http://127.0.0.1:8080/";
            settings.UserName = "u@x.test";
            settings.PersistedApiKey = "KEY1";
            settings.AgentKeepSelectedFilesVisibleAfter = TimeSpan.FromSeconds(42);
            // Save must write to disk, because the check below uses a fresh provider and worker
            // rather than this instance.
            first.Save();

            Assert.Equal(Path.Combine(configHome, "SelveNor"), first.DataFolder);

            var reloaded = new SettingsProviderFile(new SettingsProviderWorker()).CurrentSettings;
            Assert.Equal("http://127.0.0.1:8080/", reloaded.DefaultBaseUrl);
            Assert.Equal("u@x.test", reloaded.UserName);
            Assert.Equal("KEY1", reloaded.PersistedApiKey);
            Assert.Equal(TimeSpan.FromSeconds(42), reloaded.AgentKeepSelectedFilesVisibleAfter);
        }

        [Fact]
        public void CorruptSettingsFileIsReadOnceUntilItChanges()
        {
            var path = Path.Combine(configHome, "SelveNor", "liquid.xml");
            // Earlier tests may have saved a real liquid.xml in the shared folder, so its bytes
            // are kept for the finally block.
            var saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "not xml");
                var provider = new SettingsProviderFile(new SettingsProviderWorker());
                // Both reads must return the same object, so the unparsable file yields one
                // settings object rather than a new one on each access.
                Assert.Same(provider.CurrentSettings, provider.CurrentSettings);
            }
            finally
            {
                if (saved == null) File.Delete(path); else File.WriteAllBytes(path, saved);
            }
        }

        [Fact]
        public void UiSettingsFileThatCannotBeReadNowIsNotSavedOver()
        {
            var path = Path.Combine(configHome, "SelveNor", "SelveNor.settings");
            var saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
            var text = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Settings><ProgressControlSkinType>Skin</ProgressControlSkinType></Settings>";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, text);
                // The empty default is what the provider should return when the file cannot be
                // read.
                var properties = new System.Configuration.SettingsPropertyCollection { new System.Configuration.SettingsProperty("ProgressControlSkinType") { PropertyType = typeof(string), DefaultValue = "" } };
                // Another program holds the file and lets no one read it for now.
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Write))
                {
                    // The default comes back instead of "Skin" from the file.
                    Assert.Equal("", new SafeSettingsProvider().GetPropertyValues(null, properties)["ProgressControlSkinType"].SerializedValue);
                }
                // After the handle closes, the file still holds the original text, so the provider
                // wrote no defaults over it.
                Assert.Equal(text, File.ReadAllText(path));
            }
            finally
            {
                if (saved == null) File.Delete(path); else File.WriteAllBytes(path, saved);
            }
        }

        [Fact]
        public void ServerSettingsDocumentAppliesThroughAttributes()
        {
            var provider = new SettingsProviderFile(new SettingsProviderWorker());
            provider.CurrentSettings.DefaultBaseUrl = "http://127.0.0.1:8080/";
            provider.Save();
            // Before any server document is applied, file links are allowed.
            Assert.True(provider.CurrentSettings.CanUseFileLinks);

            // custom_settings is a "Name = value" string that sets ApiKeyCutOffValidityMinutes to
            // 7.
            provider.UpdateFromServerResponse(new ResponseContentParserJson(
                "{\"user\":{\"email\":\"srv@x.test\",\"can_use_filelinks\":false,\"blocked_extensions\":[\"exe\",\"js\"]," +
                "\"custom_settings\":\"ApiKeyCutOffValidityMinutes = 7\"}}"), new Uri("http://127.0.0.1:8080/api/user"));

            // A fresh provider reads the server document kept beside liquid.xml.
            var settings = new SettingsProviderFile(new SettingsProviderWorker()).CurrentSettings;
            Assert.Equal("srv@x.test", settings.DefaultUserEmail);
            Assert.False(settings.CanUseFileLinks);
            Assert.Equal(new[] { "exe", "js" }, settings.BlockedExtensionsArray);
            Assert.Equal(7, settings.ApiKeyCutOffValidityMinutes);
        }

        [Fact]
        public void UploadSessionResumesFromStoredChunks()
        {
            var file = Path.Combine(folder, "f.bin");
            // 10000 bytes in 4000-byte chunks gives three chunks of 4000, 4000 and 2000 bytes,
            // matching the three states checked below.
            File.WriteAllBytes(file, new byte[10000]);
            var store = ClassFactory.Instance.CreatePolicy<IFactory<IUploadAttachmentState>>();
            var state = store.Create();
            var session = state.PickOrCreateSession(file, "f.bin", false);
            session.ChunkLengthInBytes = 4000;
            var chunks = session.CalculateChunks(ClassFactory.Instance.CreatePolicy<ILocalFileProvider>());
            session.SetChunkState(chunks[0].Element, ChunkUploadState.Uploaded);
            // The second chunk is only recorded as attempted, not marked uploaded, so on resume it
            // counts as not uploaded.
            state.RecordUploadAttempt(session, chunks[1].Element);

            // Another store (a later run) picks the same session; the interrupted chunk starts again.
            var resumed = store.Create().PickOrCreateSession(file, "f.bin", false);
            Assert.Equal(session.Id, resumed.Id);
            Assert.Equal(new[] { ChunkUploadState.Uploaded, ChunkUploadState.NotUploaded, ChunkUploadState.NotUploaded },
                resumed.Chunks.OrderBy(c => c.Element.Id).Select(c => c.State).ToArray());

            // A changed file drops its sessions.
            File.WriteAllBytes(file, new byte[10001]);
            // A length of 10001 instead of 10000 counts as a changed file, so no session is
            // returned for it.
            Assert.Empty(store.Create().GetAllSessions(file));
        }

        [Fact]
        public void ParsersReadErrors()
        {
            // " e1 " is trimmed and dropped as a duplicate of "e1", and the single "error" value
            // comes after the "errors" list.
            Assert.Equal(new[] { "e1", "e2", "e3" },
                new ResponseContentParserJson("{\"errors\":[\"e1\",\" e1 \",\"e2\"],\"error\":\"e3\"}").ReadErrors());
            // With no error keys the parser returns null, not an empty array.
            Assert.Null(new ResponseContentParserJson("{\"user\":{}}").ReadErrors());

            var doc = new XmlDocument();
            doc.LoadXml("<errors><error>a</error><error>b</error></errors>");
            Assert.Equal(new[] { "a", "b" }, new ResponseContentParserXml(doc).ReadErrors());
            doc.LoadXml("<error><code>InvalidApiKey</code><message>m</message></error>");
            // For the single-error form only the message text is returned; the code element is
            // left out.
            Assert.Equal(new[] { "m" }, new ResponseContentParserXml(doc).ReadErrors());
        }
    }
}
