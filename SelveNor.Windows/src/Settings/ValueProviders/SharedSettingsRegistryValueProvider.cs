/*
 * Gives typed reads (raw object, string array, int, bool) over the registry path, and builds a
 * localization resource set from every value under a path. Each root and path pair is cached in a
 * static dictionary that all instances share. Each cache entry holds a lazily opened key handle
 * and the list of value names. GetValue runs under a static lock and closes all cached handles
 * afterwards, unless a BeginInit/EndInit batch is open on this instance. The value-name lists are
 * never cleared, so names read once are reused for the life of the process.
 */
namespace SelveNor.Settings.ValueProviders {
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using Microsoft.Win32;

    /// <summary>
    /// Reads values under Software\SelveNor\SFT, plus an optional subpath, from HKCU, then HKLM,
    /// then the other HKLM view. The first root whose key lists a name wins, so per-user values
    /// override per-machine ones.
    /// </summary>
    public class SharedSettingsRegistryValueProvider: ISharedSettingsValueProvider, ISupportInitialize {

        static readonly TraceSwitch traceSwitch = new TraceSwitch(typeof(SharedSettingsRegistryValueProvider).FullName, string.Empty, "info");
        /// <summary>
        /// Instance for the root path with no subpath.
        /// </summary>
        public static SharedSettingsRegistryValueProvider RootInstance { get; } = new SharedSettingsRegistryValueProvider(string.Empty);

        /// <summary>
        /// Static switch for the Trace.TraceInformation calls in GetValueInternal.
        /// </summary>
        public static bool GenerateInitLogs { get; set; } = true;
        readonly string regKeyPath;
        const string RegKeyPathRoot = @"Software\SelveNor\SFT";
        /// <summary>
        /// Opened lazily in GetRootKeys on a 64-bit OS and kept for later calls; only RegKeyData
        /// handles are closed here.
        /// </summary>
        static RegistryKey otherRootKey;
        static string otherRootKeyDesc;

        /// <summary>
        /// Entries are added but never removed. RootKeyData equality uses only the RegistryKey, so
        /// the description text plays no part in the key.
        /// </summary>
        static readonly ConcurrentDictionary<Tuple<RootKeyData, string>, RegKeyData> cachedData =
            new ConcurrentDictionary<Tuple<RootKeyData, string>, RegKeyData>();
        static readonly object cachedKeysLock = new object();
        /// <summary>
        /// Nesting depth of BeginInit calls; while it is above zero, CloseKeysInternal leaves
        /// handles open.
        /// </summary>
        volatile int loadTransactionsCount;

        /// <summary>
        /// A null or empty subpath reads the root itself; "Forms" gives
        /// Software\SelveNor\SFT\Forms.
        /// </summary>
        internal SharedSettingsRegistryValueProvider(string regPath){
            if (string.IsNullOrEmpty(regPath))
                this.regKeyPath = RegKeyPathRoot;
            else
                this.regKeyPath = RegKeyPathRoot + @"\" + regPath;
        }

        /// <summary>
        /// "10,20" gives Size(10,20). "10" or "a,b" give null. Leading and trailing spaces around
        /// each number are accepted by int.TryParse.
        /// </summary>
        static Size? ParseSize(string value){
            string[] parts = value.Split(',');
            int x, y;
            if (parts.Length == 2 && int.TryParse(parts[0], out x) && int.TryParse(parts[1], out y))
                return new Size(x, y);
            else
                return null;
        }
        public static WinUI.Localization.IDataResourceSet CreateResourceSet(string registryPath) {
            var result = new WinUI.Localization.CachedResourceSet();
            var reader = new SharedSettingsRegistryValueProvider(registryPath);
            // Keeps handles open across the many lookups below; the finally block closes them even
            // if a read throws.
            reader.BeginInit();
            try{
                HashSet<string> loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var address in reader.AllKeys()){
                    // The same name can come from several roots; the case-insensitive set loads it
                    // only once.
                    if (loaded.Add(address)){
                        var value = SettingsHelper.GetStringPolicySetting(reader, address);
                        if (value != null){
                            object resObj = value;
                            // Only names with exactly one dot are converted: "Main.Location" =
                            // "100,50" becomes Point(100,50). An unparsable size skips the entry
                            // entirely, and "A.B.Size" stays a string.
                            string[] parts = address.Split('.');
                            if (parts.Length == 2){
                                switch (parts[1]){
                                    case "Location":
                                        var size = ParseSize(value);
                                        if (size == null) continue;
                                        resObj = new Point(size.Value);
                                        break;
                                    case "Size":
                                        size = ParseSize(value);
                                        if (size == null) continue;
                                        resObj = size.Value;
                                        break;
                                }
                            }
                            result.SetValue(address, resObj);
                        }
                    }
                }
            }
            finally{
                reader.EndInit();
            }
            // Null rather than an empty set when nothing was stored.
            return result.AllCachedValues.Any() ? result : null;
        }

        public ValueSet<string[]> GetValueArray(ValueKey key) {
            var vs = this.GetValue(key);
            if (vs.HasValue){
                // Only multi-string values arrive as string[]; a plain string value yields no
                // result. The array is trimmed in place.
                var values = vs.Value as string[];
                if (values != null){
                    // drop null characters at the end of the value
                    for (var i = 0; i < values.Length; ++i)
                        values[i] = values[i].TrimEnd('\0');
                    return new ValueSet<string[]>(values, vs.SourceInfo);
                }
            }
            return default(ValueSet<string[]>);
        }

        public ValueSet<int?> GetValueInt32(ValueKey key) {
            var vs = this.GetValue(key);
            if (vs.HasValue){
                var value = vs.Value;
                if (value != null){
                    try{
                        // Handles DWORD values and numeric strings. Text such as "abc" or an
                        // out-of-range QWORD throws, and the empty catch turns that into no value.
                        var intValue = Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
                        return new ValueSet<int?>(intValue, vs.SourceInfo);
                    }
                    catch{}
                }
            }
            return default(ValueSet<int?>);
        }

        static string GetSourceInfo(RegistryKey key, string keyName) {
            if (key == null) return string.Empty;
            // For example "HKEY_CURRENT_USER\Software\SelveNor\SFT:Name".
            return string.Format(
                System.Globalization.CultureInfo.CurrentCulture, "{0}:{1}", key.Name, keyName);
        }

        /// <summary>
        /// Order is HKCU, then HKLM in the process's default view, then, on a 64-bit OS only, HKLM
        /// in the opposite view; a 32-bit OS yields two roots.
        /// </summary>
        static IEnumerable<RootKeyData> GetRootKeys(){
            yield return new RootKeyData(Registry.CurrentUser, "HKCU");
            yield return new RootKeyData(Registry.LocalMachine, "HKLM");
            if (Environment.Is64BitOperatingSystem){
                if (otherRootKey == null){
                    if (Environment.Is64BitProcess){
                        otherRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                        otherRootKeyDesc = "HKLM-32";
                    }else{
                        otherRootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                        otherRootKeyDesc = "HKLM-64";
                    }
                }
                yield return new RootKeyData(otherRootKey, otherRootKeyDesc);
            }
        }
        /// <summary>
        /// The static lock serializes lookups with handle closing across all instances.
        /// </summary>
        public ValueSet<object> GetValue(ValueKey key) {
            lock (cachedKeysLock){
                try{
                    return this.GetValueInternal(key);
                }finally{
                    CloseKeysInternal();
                }
            }
        }
        RegKeyData OpenKey(RootKeyData rootKey){
            var path = this.regKeyPath;
            var key = Tuple.Create(rootKey, path);
            // One RegKeyData per root and path, shared by every instance with the same path.
            return cachedData.GetOrAdd(key, (k) => new RegKeyData(rootKey, path));
        }
        struct RootKeyData{
            public RootKeyData(RegistryKey rootKey, string text){
                this.RootKey = rootKey;
                this.Text = text;
            }
            public RegistryKey RootKey { get; }
            public string Text { get; }
            /// <summary>
            /// Hash and equality both use RootKey alone, so two RootKeyData values with the same
            /// RegistryKey are the same cache key.
            /// </summary>
            public override int GetHashCode() {
                return this.RootKey.GetHashCode();
            }
            public override bool Equals(object obj) {
                if (obj is RootKeyData)
                    return ((RootKeyData)obj).RootKey == this.RootKey;
                return false;
            }
        }
        sealed class RegKeyData: IDisposable{
            readonly string _regKeyPath;
            string[] valueNames;
            RegistryKey regKey;

            public RootKeyData Root { get; }

            public RegistryKey RegKey {
                get {
                    if (this.regKey == null){
                        // OpenSubKey returns null when the key is missing, so the open is retried
                        // on each access.
                        this.regKey = this.Root.RootKey.OpenSubKey(_regKeyPath, false);
                    }
                    return this.regKey;
                }
            }
            public RegKeyData(RootKeyData root, string regKeyPath) {
                this.Root = root;
                this._regKeyPath = regKeyPath;
            }
            public string[] GetValueNames() {
                // A missing key caches an empty array, so values added later under it are not seen
                // by this entry.
                string[] names = this.valueNames ?? this.RegKey?.GetValueNames() ?? new string[0];
                this.valueNames = names;
                return names;
            }

            public void Dispose() {
                this.Close();
            }

            /// <summary>
            /// Drops only the handle; the cached names stay, and the next RegKey access reopens it.
            /// </summary>
            public void Close() {
                this.regKey?.Dispose();
                this.regKey = null;
            }
        }
        /// <summary>
        /// Names are not deduplicated across roots; CreateResourceSet does that.
        /// </summary>
        public IEnumerable<string> AllKeys(){
            foreach (var rootKey in GetRootKeys()){
                var keyData = this.OpenKey(rootKey);
                var names = keyData.GetValueNames();
                if (names == null) continue;
                foreach (var name in names)
                    yield return name;
            }
        }
        /// <summary>
        /// For each root, every alias in key.AllKeys is matched case-insensitively against the
        /// cached names, and the first hit ends the search even if its value reads as null. A name
        /// in both HKCU and HKLM comes from HKCU. IsNullOrEmpty means the unnamed default value
        /// never matches.
        /// </summary>
        ValueSet<object> GetValueInternal(ValueKey key) {
            foreach (var rootKey in GetRootKeys()){
                var keyData = this.OpenKey(rootKey);
                var names = keyData.GetValueNames();
                foreach (string keyName in key.AllKeys){
                    if (!string.IsNullOrEmpty(Array.Find(names, s => string.Equals(keyName, s, StringComparison.OrdinalIgnoreCase)))){
                        if (GenerateInitLogs)
                            Trace.TraceInformation(string.Format(
                                System.Globalization.CultureInfo.CurrentCulture, "{2} reg key found {0}, querying value {1}", this.regKeyPath, keyName, keyData.Root.Text));
                        var regKey = keyData.RegKey;
                        var value = regKey?.GetValue(keyName, null);
                        if (GenerateInitLogs)
                            Trace.TraceInformation(
                                (value != null) ? string.Format(
                                (System.Globalization.CultureInfo.CurrentCulture), "Value is {0}", value)
                                : "value not found");
                        return new ValueSet<object>(value, GetSourceInfo(regKey, keyName));
                    }
                }
            }
            return default(ValueSet<object>);
        }
        public void BeginInit() {
            this.loadTransactionsCount += 1;
        }
        public void EndInit() {
            this.loadTransactionsCount -= 1;
            // The clamp in CloseKeysInternal absorbs an EndInit with no matching BeginInit.
            this.CloseKeysInternal();
        }
        void CloseKeysInternal() {
            if (this.loadTransactionsCount < 0)
                this.loadTransactionsCount = 0;
            // Closes every cached handle, including those opened for other paths and instances.
            if (this.loadTransactionsCount == 0){
                lock (cachedKeysLock){
                    foreach (var pair in cachedData.ToArray()){
                        pair.Value.Close();
                    }
                }
            }
        }
        public ValueSet<bool?> GetValueBool(ValueKey key) {
            try{
                var vs = this.GetValue(key);
                if (vs.HasValue){
                    var value = vs.Value;
                    if (value != null){
                        string s = value as string;
                        if (s != null){
                            // Trimmed, case-insensitive "true"/"1" and "false"/"0" are handled
                            // here. Other strings fall through: "5" becomes true, and "yes" throws
                            // and gives no value.
                            switch (s.Trim().ToUpperInvariant()){
                                case "TRUE":
                                case "1":
                                    return new ValueSet<bool?>(true, vs.SourceInfo);
                                case "FALSE":
                                case "0":
                                    return new ValueSet<bool?>(false, vs.SourceInfo);
                            }
                        }
                        // DWORD 0 gives false and 1 gives true. Any value of 9 or more gives no
                        // value, and a negative number gives true.
                        var number = Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
                        if (number < 9)
                            return new ValueSet<bool?>(number != 0, vs.SourceInfo);
                    }
                }
            }
            catch{
            }
            return default(ValueSet<bool?>);
        }
    }
}
