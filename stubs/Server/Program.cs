// STAND-IN for the file-transfer server, which is not in the code. It answers the requests that
// SelveNor.FTA.Uploader makes, for running the programs and the tests here. It is not the real server.
//
// Start:  mono SelveNor.StubServer.exe PORT DATADIR [--user SPEC]... [--admin SPEC]...
//         SPEC = email:password[:apikey[:dropid[:nofilelinks]]] (nofilelinks: the settings turn file
//         links off for that user); DATADIR/users.txt may hold more, one SPEC a line
//         (a line may start with "admin "; '#' starts a comment). It listens on http://127.0.0.1:PORT/
//         and prints "Listening on http://127.0.0.1:PORT/" once ready.
//
// Wire format: JSON in, JSON out ({"..."} objects, Content-Type application/json), as the client's
// default encoding (ContentEncodingServiceJson) reads it. Errors: HTTP 400 (body not JSON), 401 (no
// or wrong credentials), 403 (unknown or expired API key), 404, 410 (expired link), 422 (refused
// data), 500 (a fault in the stand-in), body {"errors":["text"],"error":{"code":"<UploadErrorCode
// name>"}}.
//
// Names the client code fixes: the upload URL and query
// (message/attachments/upload?filename=&name=[&chunks=&chunk=&content_type=]; under a drop
// filedrop/DROPID/attachments/upload; the settings send no version_numeric, so no other upload URL
// is used; the body is the file's bytes, and one labelled JSON is refused with 400), the attachment
// fields (attachment/id, filename, size, content_type, checksum, assembled, available, processed,
// content_blocked, as api_version 30446 names them), the settings document {"user":{...}} with user/*
// names, the message list and message documents ({"messages":[...]}, {"message":{...}} with id,
// sender, recipients, subject, message, size, created_at "yyyy-MM-dd HH:mm:ss", expires_at
// "yyyy-MM-dd", authorization, attachments[].url).
//
// Names chosen here (the client code leaves them free):
//   Authorization: Bearer APIKEY                 every call made with a key
//   Authorization: Basic base64(email:password)  logging in (GET user)
//   GET    user                      the settings document; with a password it issues a key if the
//                                    user has none valid: user/api_key, user/api_key_expires_at (UTC)
//   GET    saml/api                  {} on this host: no SAML sign-in, so the sign-in dialog offers the password
//   GET    api_key?email=E           {"user":{"api_key":K,...}}: own key (also with no email), or any
//                                    user's key for an admin (a key is issued if the user has none)
//   POST   recipients/validate       {"recipients":[..]} -> {"errors":[..]} (empty when all are valid)
//   POST   messages                  {"message":{"recipients","cc","bcc","sender","subject","message",
//                                    "attachments":[ids],"expires_at","expires_after","authorization",
//                                    "notify","private_message"}} -> {"message":{"id",
//                                    "footnote":{"plaintext"}}} (the message, its expiry, its files with their download links)
//   GET    message/attachments/ID    attachment info; DELETE deletes it (owner only)
//   GET    attachments.json          the user's own uploaded files: {"attachments":[{id, filename, size, ...}]}
//   GET    messages.json?sent_in_the_last=H | ?sent_after=yyyy-MM-dd   messages sent to the user
//   GET    messages/ID.json          one message, for its sender or recipients
//   DELETE messages/ID/attachments   deletes that message's files (recipient or sender)
//   GET    download/ATTACHMENTID     the file's bytes (owner, or a sender/recipient of its message)
//   POST   filelinks                 {"filelink":{"attachment_id","expires_at","password",
//                                    "require_authentication","download_receipt"}} -> {"filelink":{"id","url"}}
//   GET    filelinks/TOKEN           the file's bytes; a password link answers 401 (Basic) until the
//                                    password comes as the Basic password or ?password=; a link
//                                    requiring authentication wants a user's key or password
//   POST   filerequests              {"filerequest":{"recipient","subject","message","send_email",
//                                    "expires_at","bcc_myself","multiuse"}} -> {"filerequest":{"id","url"}}
//   GET    filerequests/ID           the recorded file request
//   GET    filedrop/DROPID/ (and filedrop/DROPID/user)   the drop's settings document (no key
//                                    needed; email = the drop's owner)
//   GET    filedrop/DROPID/attachments/ID   info on a file uploaded to that drop
//   POST   filedrop/DROPID/messages  {"message":{"sender","subject","message","cc","attachments":[ids]}}:
//                                    a message from sender to the drop's owner -> {"message":{"id"}}
// Limits given in the settings document: message_max_size 2048 (MB), message_max_expiration 365 (days),
// message_default_expiration 14 (days; also the server's default for a message or link).
// Keys issued at login live 24 hours; keys given at start live 365 days.
//
// Data folder (everything a test may check lies on disk):
//   attachments/ID.json           attachment record (id, owner = email or "filedrop:DROPID", filename,
//                                 size, content_type, checksum = SHA1 hex upper case, assembled,
//                                 created_at, path; upload_key and chunks for a chunked upload)
//   attachments/ID/FILENAME       the file's bytes, reassembled from its chunks
//   chunks/ID/N                   chunk N of an upload not yet assembled
//   messages/ID.json              message record (id, sender, recipients, cc, bcc, subject, message,
//                                 created_at, expires_at, authorization, attachments: [attachment ids],
//                                 and from_user, expires_after, notify, private_message, or filedrop)
//   filelinks/TOKEN.json          link record (id, owner, attachment_id, expires_at, password,
//                                 require_authentication, download_receipt, downloads, created_at)
//   filerequests/ID.json          the request's fields as sent, with id, owner, created_at
using System;
using System.IO;
using System.Net;

namespace SelveNor.StubServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SelveNor.StubServer PORT DATADIR [--user email:password[:apikey[:dropid]]]... [--admin ...]...");
                return 2;
            }
            int port = int.Parse(args[0]);
            var store = new Store(Path.GetFullPath(args[1]));
            for (int i = 2; i + 1 < args.Length; i += 2)
            {
                store.AddUser(args[i + 1], args[i] == "--admin", TimeSpan.FromDays(365));
            }
            store.LoadUsersFile();

            var listener = new HttpListener();
            string prefix = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);
            var handler = new RequestHandler(store);
            while (true)
            {
                var context = listener.GetContext();
                handler.Handle(context);
            }
        }
    }
}
