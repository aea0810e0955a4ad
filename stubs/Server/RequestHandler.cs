// Part of the STAND-IN for the file-transfer server (see Program.cs for the paths and names):
// answers one request at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace SelveNor.StubServer
{
    /// <summary>
    /// Answers each HTTP request by matching its method and path against fixed routes, passing
    /// filedrop paths to RouteDrop, and keeps its records through the shared Store, whose Json
    /// serializer also writes every JSON reply. Most routes in Route first call Authenticate, which
    /// accepts a Bearer key or a Basic email and password. A failed check throws HttpError, which
    /// Handle turns into a JSON body with its status, code and any WWW-Authenticate challenge; any
    /// other exception becomes a 500 with code UnknownError. Chunked uploads share one record by
    /// owner, filename, name and count, and are joined into one file once every chunk exists.
    /// </summary>
    public sealed class HttpError : Exception
    {
        public HttpError(int status, string message, string code = null, string challenge = null)
            : base(message)
        {
            Status = status;
            Code = code;
            Challenge = challenge;
        }

        public int Status { get; }
        public string Code { get; }
        public string Challenge { get; }
    }

    public sealed class RequestHandler
    {
        private const int MaxSizeMb = 2048;
        private const int MaxExpirationDays = 365;
        private const int DefaultExpirationDays = 14;
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,]+$");

        private readonly Store store;

        public RequestHandler(Store store)
        {
            this.store = store;
        }

        public void Handle(HttpListenerContext context)
        {
            try
            {
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                Route(context);
            }
            catch (HttpError e)
            {
                WriteError(context, e);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try
                {
                    WriteError(context, new HttpError(500, e.Message, "UnknownError"));
                }
                catch (Exception)
                {
                }
            }
        }

        private void Route(HttpListenerContext context)
        {
            var request = context.Request;
            var method = request.HttpMethod;
            var path = request.Url.AbsolutePath.TrimStart('/');
            Match m;

            if ((m = Regex.Match(path, "^filedrop/([^/]+)/?(.*)$")).Success)
            {
                RouteDrop(context, m.Groups[1].Value, m.Groups[2].Value);
            }
            else if (method == "GET" && path == "user")
            {
                bool byPassword;
                var user = Authenticate(request, out byPassword);
                if (byPassword) store.EnsureKey(user);
                WriteJson(context, 200, UserDocument(user, true));
            }
            else if (method == "GET" && path == "saml/api")
            {
                // No SAML here: the page answers on this host instead of redirecting to an identity provider.
                WriteJson(context, 200, new Dictionary<string, object>());
            }
            else if (method == "GET" && path == "api_key")
            {
                var caller = Authenticate(request);
                var user = string.IsNullOrEmpty(request.QueryString["email"]) ? caller : store.FindUser(request.QueryString["email"]);
                if (user == null) throw new HttpError(404, "No user " + request.QueryString["email"], "ResourceNotFound");
                if (user != caller && !caller.IsAdmin) throw new HttpError(403, "Only an administrator may read another user's API key", "InvalidApiKey");
                store.EnsureKey(user);
                WriteJson(context, 200, UserDocument(user, true));
            }
            else if (method == "POST" && path == "recipients/validate")
            {
                Authenticate(request);
                var errors = ValidateEmails(Strings(ReadBody(request).Get("recipients")));
                WriteJson(context, 200, new Dictionary<string, object> { { "errors", errors } });
            }
            else if (method == "POST" && path == "message/attachments/upload")
            {
                Upload(context, Authenticate(request).Email);
            }
            else if ((m = Regex.Match(path, "^message/attachments/([^/]+)$")).Success && (method == "GET" || method == "DELETE"))
            {
                var user = Authenticate(request);
                var attachment = store.Get("attachments", m.Groups[1].Value);
                if (attachment == null || (string)attachment["owner"] != user.Email) throw NotFound("attachment");
                if (method == "DELETE") DeleteAttachment(attachment);
                WriteJson(context, 200, new Dictionary<string, object> { { "attachment", AttachmentInfo(attachment) } });
            }
            else if (method == "GET" && path == "attachments.json")
            {
                var user = Authenticate(request);
                var list = store.All("attachments")
                    .Where(a => (string)a["owner"] == user.Email && (bool)a["assembled"])
                    .OrderBy(a => (string)a["created_at"])
                    .Select(AttachmentInfo).ToArray();
                WriteJson(context, 200, new Dictionary<string, object> { { "attachments", list } });
            }
            else if (method == "POST" && path == "messages")
            {
                var user = Authenticate(request);
                var message = ReadBody(request).Get("message") as Dictionary<string, object> ?? new Dictionary<string, object>();
                var to = Strings(message.Get("recipients"));
                var cc = Strings(message.Get("cc"));
                var bcc = Strings(message.Get("bcc"));
                var all = to.Concat(cc).Concat(bcc).ToArray();
                if (all.Length == 0) throw new HttpError(422, "A message needs at least one recipient");
                var errors = ValidateEmails(all);
                if (errors.Length > 0) throw new HttpError(422, string.Join("\n", errors));
                var record = NewMessage(message.Get("sender") as string ?? user.Email, to, CheckAttachments(message, user.Email), message);
                record["cc"] = cc;
                record["bcc"] = bcc;
                record["from_user"] = user.Email;
                foreach (var key in new[] { "expires_after", "notify", "private_message" })
                {
                    if (message.ContainsKey(key)) record[key] = message[key];
                }
                store.Save("messages", record);
                WriteJson(context, 200, new Dictionary<string, object>
                {
                    { "message", new Dictionary<string, object> { { "id", record["id"] }, { "footnote", Footnote(record, BaseUrl(request)) } } }
                });
            }
            else if (method == "GET" && path == "messages.json")
            {
                var user = Authenticate(request);
                var since = DateTime.MinValue;
                int hours;
                DateTime date;
                if (int.TryParse(request.QueryString["sent_in_the_last"], NumberStyles.None, CultureInfo.InvariantCulture, out hours))
                    since = DateTime.UtcNow.AddHours(-hours);
                else if (DateTime.TryParseExact(request.QueryString["sent_after"] ?? "", Store.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    since = date;
                var list = store.All("messages")
                    .Where(r => IsRecipient(r, user.Email) && ParseDate((string)r["created_at"]) >= since)
                    .OrderBy(r => (string)r["created_at"])
                    .Select(r => MessageDocument(r, BaseUrl(request))).ToArray();
                WriteJson(context, 200, new Dictionary<string, object> { { "messages", list } });
            }
            else if (method == "GET" && (m = Regex.Match(path, @"^messages/([^/]+)\.json$")).Success)
            {
                var record = VisibleMessage(Authenticate(request), m.Groups[1].Value);
                WriteJson(context, 200, new Dictionary<string, object> { { "message", MessageDocument(record, BaseUrl(request)) } });
            }
            else if (method == "DELETE" && (m = Regex.Match(path, "^messages/([^/]+)/attachments$")).Success)
            {
                var record = VisibleMessage(Authenticate(request), m.Groups[1].Value);
                foreach (var id in Strings(record["attachments"]))
                {
                    var attachment = store.Get("attachments", id);
                    if (attachment != null) DeleteAttachment(attachment);
                }
                record["attachments"] = new string[0];
                store.Save("messages", record);
                WriteJson(context, 200, new Dictionary<string, object>());
            }
            else if (method == "GET" && (m = Regex.Match(path, "^download/([^/]+)$")).Success)
            {
                var user = Authenticate(request);
                var attachment = store.Get("attachments", m.Groups[1].Value);
                if (attachment == null || !((string)attachment["owner"] == user.Email
                    || store.All("messages").Any(r => Strings(r["attachments"]).Contains((string)attachment["id"]) && (IsRecipient(r, user.Email) || (string)r.Get("from_user") == user.Email))))
                    throw NotFound("attachment");
                WriteFile(context, attachment);
            }
            else if (method == "POST" && path == "filelinks")
            {
                var user = Authenticate(request);
                var link = ReadBody(request).Get("filelink") as Dictionary<string, object> ?? new Dictionary<string, object>();
                var attachment = store.Get("attachments", link.Get("attachment_id") as string);
                if (attachment == null || (string)attachment["owner"] != user.Email || !(bool)attachment["assembled"]) throw NotFound("attachment");
                var record = new Dictionary<string, object>
                {
                    { "id", Store.NewId(12) },
                    { "owner", user.Email },
                    { "attachment_id", attachment["id"] },
                    { "expires_at", link.Get("expires_at") ?? DateTime.Today.AddDays(DefaultExpirationDays).ToString(Store.DateFormat, CultureInfo.InvariantCulture) },
                    { "password", link.Get("password") },
                    { "require_authentication", link.Get("require_authentication") ?? false },
                    { "download_receipt", link.Get("download_receipt") ?? false },
                    { "downloads", 0 },
                    { "created_at", Store.Now() },
                };
                store.Save("filelinks", record);
                WriteJson(context, 200, new Dictionary<string, object>
                {
                    { "filelink", new Dictionary<string, object> { { "id", record["id"] }, { "url", BaseUrl(request) + "filelinks/" + record["id"] } } }
                });
            }
            else if (method == "GET" && (m = Regex.Match(path, "^filelinks/([^/]+)$")).Success)
            {
                var record = store.Get("filelinks", m.Groups[1].Value);
                if (record == null) throw NotFound("file link");
                if (ParseDate((string)record["expires_at"]) < DateTime.Today) throw new HttpError(410, "The file link has expired");
                if ((bool)record["require_authentication"]) Authenticate(request);
                var password = record["password"] as string;
                if (!string.IsNullOrEmpty(password) && request.QueryString["password"] != password && BasicCredentials(request)?.Value != password)
                    throw new HttpError(401, "This file link asks for a password", "InvalidPassword", "Basic realm=\"file link\"");
                var attachment = store.Get("attachments", (string)record["attachment_id"]);
                if (attachment == null) throw NotFound("attachment");
                record["downloads"] = (int)record["downloads"] + 1;
                store.Save("filelinks", record);
                WriteFile(context, attachment);
            }
            else if (method == "POST" && path == "filerequests")
            {
                var user = Authenticate(request);
                var body = ReadBody(request).Get("filerequest") as Dictionary<string, object> ?? new Dictionary<string, object>();
                var errors = ValidateEmails(Strings(body.Get("recipient")));
                if (body.Get("recipient") == null) errors = new[] { "A file request needs a recipient" };
                if (errors.Length > 0) throw new HttpError(422, string.Join("\n", errors));
                if (string.IsNullOrEmpty(body.Get("subject") as string)) throw new HttpError(422, "A file request needs a subject");
                var record = new Dictionary<string, object>(body);
                record["id"] = Store.NewId(8);
                record["owner"] = user.Email;
                record["created_at"] = Store.Now();
                store.Save("filerequests", record);
                WriteJson(context, 200, new Dictionary<string, object>
                {
                    { "filerequest", new Dictionary<string, object> { { "id", record["id"] }, { "url", BaseUrl(request) + "filerequests/" + record["id"] } } }
                });
            }
            else if (method == "GET" && (m = Regex.Match(path, "^filerequests/([^/]+)$")).Success)
            {
                var record = store.Get("filerequests", m.Groups[1].Value);
                if (record == null) throw NotFound("file request");
                WriteJson(context, 200, new Dictionary<string, object> { { "filerequest", record } });
            }
            else
            {
                throw new HttpError(404, "No such resource: " + method + " /" + path, "ResourceNotFound");
            }
        }

        private void RouteDrop(HttpListenerContext context, string dropId, string path)
        {
            var request = context.Request;
            var owner = store.FindUserByDrop(dropId);
            if (owner == null) throw NotFound("file drop");
            var dropOwner = "filedrop:" + dropId;
            Match m;
            if (request.HttpMethod == "GET" && (path == "" || path == "user"))
            {
                WriteJson(context, 200, UserDocument(owner, false));
            }
            else if (request.HttpMethod == "POST" && path == "attachments/upload")
            {
                Upload(context, dropOwner);
            }
            else if (request.HttpMethod == "GET" && (m = Regex.Match(path, "^attachments/([^/]+)$")).Success)
            {
                var attachment = store.Get("attachments", m.Groups[1].Value);
                if (attachment == null || (string)attachment["owner"] != dropOwner) throw NotFound("attachment");
                WriteJson(context, 200, new Dictionary<string, object> { { "attachment", AttachmentInfo(attachment) } });
            }
            else if (request.HttpMethod == "POST" && path == "messages")
            {
                var message = ReadBody(request).Get("message") as Dictionary<string, object> ?? new Dictionary<string, object>();
                var sender = message.Get("sender") as string;
                if (sender == null || ValidateEmails(new[] { sender }).Length > 0) throw new HttpError(422, "The sender's email address is not valid");
                var record = NewMessage(sender, new[] { owner.Email }, CheckAttachments(message, dropOwner), message);
                record["cc"] = Strings(message.Get("cc"));
                record["filedrop"] = dropId;
                store.Save("messages", record);
                WriteJson(context, 200, new Dictionary<string, object> { { "message", new Dictionary<string, object> { { "id", record["id"] } } } });
            }
            else
            {
                throw new HttpError(404, "No such resource: " + request.HttpMethod + " /filedrop/" + dropId + "/" + path, "ResourceNotFound");
            }
        }

        /// <summary>
        /// Stores the body as the whole file, or as chunk N of M; the chunks of one file (same owner,
        /// filename, name and count) are put together once all have arrived.
        /// </summary>
        private void Upload(HttpListenerContext context, string owner)
        {
            var query = context.Request.QueryString;
            // The body is the file's bytes: one labelled JSON would be parsed as JSON, and refused.
            if ((context.Request.ContentType ?? "").Contains("json")) throw new HttpError(400, "The upload body is labelled JSON");
            var fileName = query["filename"];
            if (string.IsNullOrEmpty(fileName)) throw new HttpError(422, "filename is missing");
            int chunks, chunk;
            bool chunked = int.TryParse(query["chunks"], NumberStyles.None, CultureInfo.InvariantCulture, out chunks)
                & int.TryParse(query["chunk"], NumberStyles.None, CultureInfo.InvariantCulture, out chunk);
            if (chunked && chunk >= chunks) throw new HttpError(422, "chunk must be below chunks");
            var uploadKey = string.Join("|", owner, fileName, query["name"], chunks);
            var record = chunked ? store.All("attachments").FirstOrDefault(a => (string)a.Get("upload_key") == uploadKey && !(bool)a["assembled"]) : null;
            if (record == null)
            {
                var id = Store.NewId(8);
                record = new Dictionary<string, object>
                {
                    { "id", id },
                    { "owner", owner },
                    { "filename", fileName },
                    { "content_type", query["content_type"] ?? MimeMapping.GetMimeMapping(fileName) },
                    { "size", 0L },
                    { "checksum", null },
                    { "assembled", false },
                    { "created_at", Store.Now() },
                    { "path", Path.Combine("attachments", id, SafeFileName(fileName)) },
                };
                if (chunked)
                {
                    record["upload_key"] = uploadKey;
                    record["chunks"] = chunks;
                }
            }
            var fullPath = Path.Combine(store.Root, (string)record["path"]);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            if (!chunked)
            {
                SaveBody(context.Request, fullPath);
                Assembled(record, fullPath);
            }
            else
            {
                var chunkFolder = Path.Combine(store.Root, "chunks", (string)record["id"]);
                Directory.CreateDirectory(chunkFolder);
                SaveBody(context.Request, Path.Combine(chunkFolder, chunk.ToString(CultureInfo.InvariantCulture)));
                var parts = Enumerable.Range(0, chunks).Select(i => Path.Combine(chunkFolder, i.ToString(CultureInfo.InvariantCulture))).ToArray();
                if (parts.All(File.Exists))
                {
                    using (var target = File.Create(fullPath))
                    {
                        foreach (var part in parts)
                        {
                            using (var source = File.OpenRead(part))
                            {
                                source.CopyTo(target);
                            }
                        }
                    }
                    Directory.Delete(chunkFolder, true);
                    Assembled(record, fullPath);
                }
            }
            store.Save("attachments", record);
            WriteJson(context, 200, new Dictionary<string, object> { { "attachment", AttachmentInfo(record) } });
        }

        private static void Assembled(Dictionary<string, object> record, string fullPath)
        {
            record["assembled"] = true;
            record["size"] = new FileInfo(fullPath).Length;
            record["checksum"] = Store.Sha1(fullPath);
        }

        private static void SaveBody(HttpListenerRequest request, string path)
        {
            using (var target = File.Create(path))
            {
                request.InputStream.CopyTo(target);
            }
        }

        private static string SafeFileName(string fileName)
        {
            var name = Path.GetFileName(fileName.Replace('\\', '/'));
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name.Trim('.').Length == 0 ? "file" : name;
        }

        private void DeleteAttachment(Dictionary<string, object> attachment)
        {
            var folder = Path.Combine(store.Root, "attachments", (string)attachment["id"]);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            var chunks = Path.Combine(store.Root, "chunks", (string)attachment["id"]);
            if (Directory.Exists(chunks)) Directory.Delete(chunks, true);
            store.Delete("attachments", (string)attachment["id"]);
        }

        private static Dictionary<string, object> AttachmentInfo(Dictionary<string, object> record)
        {
            return new Dictionary<string, object>
            {
                { "id", record["id"] },
                { "filename", record["filename"] },
                { "size", record["size"] },
                { "content_type", record["content_type"] },
                { "checksum", record["checksum"] },
                { "assembled", record["assembled"] },
                { "available", record["assembled"] },
                { "processed", record["assembled"] },
                { "content_blocked", false },
            };
        }

        private string[] CheckAttachments(Dictionary<string, object> message, string owner)
        {
            var ids = Strings(message.Get("attachments"));
            foreach (var id in ids)
            {
                var attachment = store.Get("attachments", id);
                if (attachment == null || (string)attachment["owner"] != owner || !(bool)attachment["assembled"])
                    throw new HttpError(422, "Attachment " + id + " is not available");
            }
            return ids;
        }

        private static Dictionary<string, object> NewMessage(string sender, string[] to, string[] attachments, Dictionary<string, object> message)
        {
            return new Dictionary<string, object>
            {
                { "id", Store.NewId(8) },
                { "sender", sender },
                { "recipients", to },
                { "subject", message.Get("subject") as string ?? "" },
                { "message", message.Get("message") as string ?? "" },
                { "created_at", Store.Now() },
                { "expires_at", message.Get("expires_at") as string ?? DateTime.Today.AddDays(DefaultExpirationDays).ToString(Store.DateFormat, CultureInfo.InvariantCulture) },
                { "authorization", message.Get("authorization") ?? 3 },
                { "attachments", attachments },
            };
        }

        private Dictionary<string, object> Footnote(Dictionary<string, object> record, string baseUrl)
        {
            var text = new StringBuilder();
            text.AppendFormat(CultureInfo.InvariantCulture, "Message {0}: {1} file(s), available until {2}", record["id"], Strings(record["attachments"]).Length, record["expires_at"]);
            foreach (var id in Strings(record["attachments"]))
            {
                var attachment = store.Get("attachments", id);
                text.AppendFormat(CultureInfo.InvariantCulture, "\n{0} ({1} bytes) {2}download/{3}", attachment["filename"], attachment["size"], baseUrl, id);
            }
            return new Dictionary<string, object> { { "plaintext", text.ToString() } };
        }

        private Dictionary<string, object> MessageDocument(Dictionary<string, object> record, string baseUrl)
        {
            var attachments = Strings(record["attachments"]).Select(id => store.Get("attachments", id)).Where(a => a != null).ToArray();
            return new Dictionary<string, object>
            {
                { "id", record["id"] },
                { "sender", record["sender"] },
                { "recipients", record["recipients"] },
                { "subject", record["subject"] },
                { "message", record["message"] },
                { "created_at", record["created_at"] },
                { "expires_at", record["expires_at"] },
                { "authorization", record["authorization"] },
                { "size", attachments.Sum(a => Convert.ToInt64(a["size"], CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture) },
                { "attachments", attachments.Select(a => new Dictionary<string, object>
                    {
                        { "filename", a["filename"] },
                        { "size", a["size"] },
                        { "content_type", a["content_type"] },
                        { "checksum", a["checksum"] },
                        { "url", baseUrl + "download/" + a["id"] },
                    }).ToArray() },
            };
        }

        private Dictionary<string, object> VisibleMessage(User user, string id)
        {
            var record = store.Get("messages", id);
            if (record == null || !(IsRecipient(record, user.Email) || (string)record.Get("from_user") == user.Email)) throw NotFound("message");
            return record;
        }

        private static bool IsRecipient(Dictionary<string, object> message, string email)
        {
            return Strings(message.Get("recipients")).Concat(Strings(message.Get("cc"))).Concat(Strings(message.Get("bcc")))
                .Any(r => string.Equals(r, email, StringComparison.OrdinalIgnoreCase));
        }

        private Dictionary<string, object> UserDocument(User user, bool withKey)
        {
            var doc = new Dictionary<string, object>
            {
                { "email", user.Email },
                { "api_version", 30446 },
                { "message_max_size", MaxSizeMb },
                { "message_max_expiration", MaxExpirationDays },
                { "message_default_expiration", DefaultExpirationDays },
                { "can_use_messages", true },
                { "enable_send_messages", true },
                { "can_use_filelinks", user.FileLinks },
                { "can_use_file_requests", true },
                { "blocked_extensions", "exe,vbs,pif,scr,bat,cmd,com,cpl" },
            };
            if (withKey && user.ApiKey != null)
            {
                doc["api_key"] = user.ApiKey;
                doc["api_key_expires_at"] = user.KeyExpiresUtc.ToString(Store.DateTimeFormat, CultureInfo.InvariantCulture);
            }
            return new Dictionary<string, object> { { "user", doc } };
        }

        private static string[] ValidateEmails(IEnumerable<string> emails)
        {
            return emails.Where(e => e == null || !EmailPattern.IsMatch(e.Trim()))
                .Select(e => "Recipient '" + e + "' is not a valid email address").ToArray();
        }

        private User Authenticate(HttpListenerRequest request)
        {
            bool byPassword;
            return Authenticate(request, out byPassword);
        }

        /// <summary>
        /// Bearer KEY, or Basic email:password.
        /// </summary>
        private User Authenticate(HttpListenerRequest request, out bool byPassword)
        {
            byPassword = false;
            var header = request.Headers["Authorization"] ?? "";
            if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                var user = store.FindUserByKey(header.Substring(7).Trim());
                if (user == null) throw new HttpError(403, "The API key is not valid or has expired", "InvalidApiKey");
                return user;
            }
            var credentials = BasicCredentials(request);
            if (credentials != null)
            {
                var user = store.FindUser(credentials.Value.Key);
                if (user != null && user.Password.Length > 0 && user.Password == credentials.Value.Value)
                {
                    byPassword = true;
                    return user;
                }
                throw new HttpError(401, "Invalid email or password", "InvalidPassword");
            }
            throw new HttpError(401, "An API key is required", "NoApiKey");
        }

        private static KeyValuePair<string, string>? BasicCredentials(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
            var text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            int colon = text.IndexOf(':');
            return colon < 0 ? new KeyValuePair<string, string>(text, "") : new KeyValuePair<string, string>(text.Substring(0, colon), text.Substring(colon + 1));
        }

        private Dictionary<string, object> ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                try
                {
                    return string.IsNullOrWhiteSpace(text) ? new Dictionary<string, object>() : store.Json.Deserialize<Dictionary<string, object>>(text);
                }
                catch (Exception e)
                {
                    throw new HttpError(400, "The body is not a JSON object: " + e.Message);
                }
            }
        }

        private static string[] Strings(object value)
        {
            if (value == null) return new string[0];
            var text = value as string;
            if (text != null) return new[] { text };
            return ((IEnumerable)value).Cast<object>().Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)).ToArray();
        }

        private static DateTime ParseDate(string value)
        {
            return DateTime.ParseExact(value, new[] { Store.DateTimeFormat, Store.DateFormat }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        private static string BaseUrl(HttpListenerRequest request)
        {
            return request.Url.GetLeftPart(UriPartial.Authority) + "/";
        }

        private static HttpError NotFound(string what)
        {
            return new HttpError(404, "No such " + what, "ResourceNotFound");
        }

        private void WriteFile(HttpListenerContext context, Dictionary<string, object> attachment)
        {
            var path = Path.Combine(store.Root, (string)attachment["path"]);
            context.Response.StatusCode = 200;
            context.Response.ContentType = (string)attachment["content_type"];
            context.Response.ContentLength64 = new FileInfo(path).Length;
            using (var source = File.OpenRead(path))
            {
                source.CopyTo(context.Response.OutputStream);
            }
            context.Response.Close();
        }

        private void WriteError(HttpListenerContext context, HttpError error)
        {
            if (error.Challenge != null) context.Response.AddHeader("WWW-Authenticate", error.Challenge);
            var body = new Dictionary<string, object> { { "errors", new[] { error.Message } } };
            if (error.Code != null) body["error"] = new Dictionary<string, object> { { "code", error.Code } };
            WriteJson(context, error.Status, body);
        }

        private void WriteJson(HttpListenerContext context, int status, object value)
        {
            var bytes = Encoding.UTF8.GetBytes(store.Json.Serialize(value));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    internal static class DictionaryExtensions
    {
        public static object Get(this Dictionary<string, object> dictionary, string key)
        {
            object value;
            return dictionary.TryGetValue(key, out value) ? value : null;
        }
    }
}
