/*
 * Checks the settings helpers with no server involved: UrlAndProtocol parsing and validity,
 * SharedSettingsData.GetUri joining a relative path to DefaultBaseUrl or taking a registered URI,
 * and EmailParser reading addresses from a typed list, a file path or a file URI.
 */
using System;
using System.IO;
using SelveNor.Integration;
using Xunit;

namespace SelveNor.Tests
{
    public class SettingsCoreTests
    {
        // Building the URI from a parsed URL is covered by the GetUri tests below.
        [Fact]
        public void UrlKeepsWhatWasTypedAndValidates()
        {
            // A host typed with a trailing slash loses that slash in ToString, while a full URL
            // with scheme, port and path comes back unchanged.
            var url = UrlAndProtocol.Parse("files.example.com/");
            Assert.Equal("files.example.com", url.ToString());
            Assert.True(url.IsValid());

            Assert.Equal("http://127.0.0.1:8080/app/", UrlAndProtocol.Parse("http://127.0.0.1:8080/app/").ToString());
            // Whitespace alone is not a valid URL.
            Assert.False(UrlAndProtocol.Parse("  ").IsValid());
        }

        [Fact]
        public void GetUriJoinsRelativePathToBaseUrl()
        {
            var settings = new SharedSettingsData { DefaultBaseUrl = "files.example.com/" };
            Assert.Equal(new Uri("https://files.example.com/message/attachments/5"), settings.GetUri("/message/attachments/5"));

            settings.DefaultBaseUrl = "http://127.0.0.1:8080/app/";
            // A relative path is appended after the base's own path app/ rather than replacing it.
            Assert.Equal(new Uri("http://127.0.0.1:8080/app/api/user"), settings.GetUri("api/user"));
        }

        [Fact]
        public void GetUriRewritesFileDropPathsAndHonoursRegisteredUri()
        {
            var settings = new SharedSettingsData { DefaultBaseUrl = "http://127.0.0.1:8080/filedrop/box/" };
            // Under a filedrop base the message/ prefix is dropped: message/attachments/5 becomes
            // filedrop/box/attachments/5.
            Assert.Equal(new Uri("http://127.0.0.1:8080/filedrop/box/attachments/5"), settings.GetUri("message/attachments/5"));

            // For a registered path, the registered URI takes the place of the base URL, even on
            // another port.
            settings.RegisterUri("session/api/logout", new Uri("http://127.0.0.1:9090/logout"));
            Assert.Equal(new Uri("http://127.0.0.1:9090/logout"), settings.GetUri("session/api/logout"));

            // With no base URL set, GetUri throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new SharedSettingsData().GetUri("api/user"));
        }

        [Fact]
        public void EmailParserReadsListsAndFiles()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(path, new[] { "ann@example.com", "bob@example.org" });
                var parser = new EmailParser(new LocalFileSystemContentDownloader { AllowLocalFileSystem = true });

                // An entry without a valid address is kept as typed, for the recipient check to report.
                Assert.Equal(new[] { "ann@example.com", "bob@example.org", "not-an-address" },
                    parser.ParseEmails(" ann@example.com; Bob <bob@example.org>,,not-an-address "));
                // The same string parameter accepts a file path or a file URI; both read one
                // address per line.
                Assert.Equal(new[] { "ann@example.com", "bob@example.org" }, parser.ParseEmails(path));
                Assert.Equal(new[] { "ann@example.com", "bob@example.org" }, parser.ParseEmails(new Uri(path).AbsoluteUri));
            }
            finally
            {
                // Removes the temp file even when an assertion fails.
                File.Delete(path);
            }
        }
    }
}
