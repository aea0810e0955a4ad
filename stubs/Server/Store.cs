// Part of the STAND-IN for the file-transfer server (see Program.cs): users, keys and the records
// kept in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace SelveNor.StubServer
{
    public sealed class User
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string ApiKey { get; set; }
        public DateTime KeyExpiresUtc { get; set; }
        public string DropId { get; set; }
        public bool IsAdmin { get; set; }
        public bool FileLinks { get; set; } = true;
    }

    public sealed class Store
    {
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        public const string DateFormat = "yyyy-MM-dd";

        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private readonly List<User> users = new List<User>();
        private readonly Dictionary<string, Dictionary<string, Dictionary<string, object>>> records =
            new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();

        public Store(string root)
        {
            Root = root;
            foreach (var kind in new[] { "attachments", "messages", "filelinks", "filerequests" })
            {
                var folder = Directory.CreateDirectory(Path.Combine(root, kind)).FullName;
                records[kind] = Directory.GetFiles(folder, "*.json")
                    .Select(f => json.Deserialize<Dictionary<string, object>>(File.ReadAllText(f)))
                    .ToDictionary(r => (string)r["id"]);
            }
        }

        public string Root { get; }

        public JavaScriptSerializer Json => json;

        /// <summary>
        /// spec = email:password[:apikey[:dropid[:nofilelinks]]]
        /// </summary>
        public void AddUser(string spec, bool isAdmin, TimeSpan keyLife)
        {
            var parts = spec.Split(':');
            var user = new User { Email = parts[0], Password = parts.Length > 1 ? parts[1] : "", IsAdmin = isAdmin };
            if (parts.Length > 2 && parts[2].Length > 0)
            {
                user.ApiKey = parts[2];
                user.KeyExpiresUtc = DateTime.UtcNow.Add(keyLife);
            }
            if (parts.Length > 3 && parts[3].Length > 0)
            {
                user.DropId = parts[3];
            }
            user.FileLinks = !(parts.Length > 4 && parts[4] == "nofilelinks");
            users.RemoveAll(u => string.Equals(u.Email, user.Email, StringComparison.OrdinalIgnoreCase));
            users.Add(user);
        }

        public void LoadUsersFile()
        {
            var path = Path.Combine(Root, "users.txt");
            if (!File.Exists(path)) return;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                bool admin = line.StartsWith("admin ", StringComparison.Ordinal);
                AddUser(admin ? line.Substring(6).Trim() : line, admin, TimeSpan.FromDays(365));
            }
        }

        public User FindUser(string email)
        {
            return users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public User FindUserByKey(string key)
        {
            return users.FirstOrDefault(u => u.ApiKey != null && u.ApiKey == key && u.KeyExpiresUtc > DateTime.UtcNow);
        }

        public User FindUserByDrop(string dropId)
        {
            return users.FirstOrDefault(u => u.DropId != null && u.DropId == dropId);
        }

        /// <summary>
        /// Keeps a key that is still valid for an hour, otherwise issues a new one for 24 hours.
        /// </summary>
        public void EnsureKey(User user)
        {
            if (user.ApiKey != null && user.KeyExpiresUtc > DateTime.UtcNow.AddHours(1)) return;
            user.ApiKey = NewId(16);
            user.KeyExpiresUtc = DateTime.UtcNow.AddHours(24);
        }

        public static string NewId(int bytes)
        {
            var data = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(data);
            }
            return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
        }

        public Dictionary<string, object> Get(string kind, string id)
        {
            Dictionary<string, object> record;
            return id != null && records[kind].TryGetValue(id, out record) ? record : null;
        }

        public IEnumerable<Dictionary<string, object>> All(string kind)
        {
            return records[kind].Values;
        }

        public void Save(string kind, Dictionary<string, object> record)
        {
            records[kind][(string)record["id"]] = record;
            File.WriteAllText(Path.Combine(Root, kind, (string)record["id"] + ".json"), json.Serialize(record));
        }

        public void Delete(string kind, string id)
        {
            records[kind].Remove(id);
            File.Delete(Path.Combine(Root, kind, id + ".json"));
        }

        public static string Now()
        {
            return DateTime.UtcNow.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static string Sha1(string path)
        {
            using (var sha = SHA1.Create())
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            }
        }
    }
}
