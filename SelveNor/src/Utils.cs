/*
 * Static helpers for the rest of the program: tracing through a lazily created ITraceWriter,
 * string formatting that falls back to the raw mask on a bad format, and resource-based texts for
 * time left and file sizes. It also holds minimal HTML encoding and decoding and a per-session
 * registry of disposable services and callbacks. RegisterDisposableService and
 * RegisterDisposableCallback fill static sets that ShutdownSession disposes, runs and clears;
 * StartSession only resets the shutdown flag. Tracer, Messages and EnvironmentInfo are cached in
 * static fields, created on first read and replaceable through their setters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;

namespace SelveNor
{
    public static class Utils
    {

        /// <summary>
        /// HashSets, so registering one service or callback twice still disposes or runs it once
        /// per shutdown.
        /// </summary>
        private static readonly HashSet<IDisposable> disposableServices = new HashSet<IDisposable>();
        /// <summary>
        /// Services listed here are never disposed by DisposeService, even if also registered
        /// above; ShutdownSession clears this set too.
        /// </summary>
        private static readonly HashSet<IDisposable> disposableServicesException = new HashSet<IDisposable>();
        private static readonly HashSet<Action> disposableCallbacks = new HashSet<Action>();
        private static ITraceWriter traceWriter;
        private static IResourceMessages messages;
        /// <summary>
        /// The pattern has no anchors, so a match only shows that an address occurs somewhere in
        /// the text.
        /// </summary>
        public const string EmailRegexPattern = "([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,13})";
        private static IEnvironmentInformation _environment;


        /// <summary>
        /// Turns the two-character escapes backslash-n and backslash-r into real newline and
        /// carriage-return characters, so text holding a, backslash, n, b becomes a line break
        /// between a and b; null or empty is returned unchanged.
        /// </summary>
        public static string LocalizeString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return value.Replace("\\n", "\n").Replace("\\r", "\r");
        }

        public static bool FindArg(string[] args, string arg)
        {
            // A null array gives false; matching is exact and case-sensitive through string
            // equality.
            return args != null && Array.IndexOf(args, arg) >= 0;
        }

        public static ITraceWriter Tracer
        {
            // Created from the class factory on first read and cached; assigning null makes the
            // next read create one again.
            get { return traceWriter ?? (traceWriter = ClassFactory.Instance.CreatePolicy<ITraceWriter>()); }
            set { traceWriter = value; }
        }

        public static void Trace(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }
            // ToString includes the exception type, message and stack trace.
            TraceError(ex.ToString());
        }

        public static IResourceMessages Messages
        {
            // Defaults lazily to ResourceMessages; the setter can replace it.
            get { return messages ?? (messages = new ResourceMessages()); }
            set { messages = value; }
        }

        /// <summary>
        /// Executes callback action and traces error if occured.
        /// </summary>
        /// <param name="action">Callback action to execute and trace exception if unhandled error occured.</param>
        public static void ExecuteAndTraceError(Action action)
        {
            if (action == null)
                throw new NullReferenceException("action");

            // Any exception from the action is traced and swallowed, so the caller carries on as
            // if it succeeded.
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Trace(ex);
            }
        }

        public static void TraceError(string message)
        {
            // Messages are dropped until a class factory instance exists; the check comes first
            // because reading Tracer can call ClassFactory.Instance to create the writer.
            if (ClassFactory.HasInstance && Tracer != null)
            {
                Tracer.TraceError(message);
            }
        }

        /// <summary>
        /// Unlike TraceError, the verbose and information paths do not check
        /// ClassFactory.HasInstance before reading Tracer.
        /// </summary>
        private static ITraceWriter ResolveTracer { get { return Tracer; } }

        /// <summary>
        /// Writes a trace message if LogVerbose equals true.
        /// </summary>
        /// <param name="message">Message to write.</param>
        public static void TraceVerbose(string message)
        {
            if (VerboseLoggingEnabled)
            {
                ResolveTracer?.WriteLine(message);
            }
        }

        /// <summary>
        /// Writes a trace message if LogVerbose equals true.
        /// </summary>
        /// <param name="messageMask">Message format to write.</param>
        /// <param name="parameters">Parameters to format message.</param>
        public static void TraceVerbose(string messageMask, params object[] parameters)
        {
            if (VerboseLoggingEnabled)
            {
                // The message is formatted only when verbose logging is on, so disabled tracing
                // skips the formatting cost.
                ResolveTracer?.WriteLine(Format(messageMask, parameters));
            }
        }



        public static void TraceInformation(string message)
        {
            ResolveTracer?.TraceInformation(message);
        }

        public static void TraceInformation(string messageMask, params object[] parameters)
        {
            ResolveTracer?.TraceInformation(Format(messageMask, parameters));
        }

        public static string LocalizeString(FormatString value)
        {
            // No resource lookup happens: the default text is returned.
            return value.DefaultValue;
        }

        public static long? ToUlong(string value)
        {
            long id;
            // NumberStyles.None allows digits only: "42" gives 42, while "-1", " 42", "1,000" or a
            // value above long.MaxValue gives null.
            if (!Int64.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out id))
                return null;

            return id;
        }

        public static bool IsSame<T>(T[] value1, T[] value2) where T : IEquatable<T>
        {
            if (value1 == null)
                throw new ArgumentNullException("value1");
            if (value2 == null)
                throw new ArgumentNullException("value2");

            if (value1.Length != value2.Length)
                return false;

            for (int i = 0; i < value1.Length; i++)
            {
                // Order matters: {1, 2} and {2, 1} are not the same.
                if (!value1[i].Equals(value2[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static string Format(FormatString formatValue, object par)
        {
            string value = LocalizeString(formatValue);
            // On a bad mask the error is traced and the mask text is returned unformatted, so
            // callers still get a string.
            try { return string.Format(CultureInfo.CurrentCulture, value, par); }
            catch (FormatException)
            {
                TraceError(Format("Invalid format mask: {0} from formatValue {1}", (object)value, (object)formatValue));
                return value;
            }
        }

        public static string Format(FormatString formatValue, object par1, object par2)
        {
            string value = LocalizeString(formatValue);
            try
            {
                return string.Format(CultureInfo.CurrentCulture, value, par1, par2);
            }
            catch (FormatException)
            {
                TraceError(Format("Invalid format mask: {0} from formatValue {1}", (object)value, (object)formatValue));
                return value;
            }
        }

        public static string Format(FormatString formatValue, params object[] pars)
        {
            string value = LocalizeString(formatValue);
            try
            {
                return string.Format(CultureInfo.CurrentCulture, value, pars);
            }
            catch (FormatException)
            {
                TraceError(Format("Invalid format mask: {0} from formatValue {1}", (object)value, (object)formatValue));
                return value;
            }
        }

        /// <summary>
        /// The escape conversion runs before formatting, but on failure the original unconverted
        /// mask is returned; "{0" with any argument gives "{0" back.
        /// </summary>
        public static string Format(string formatValue, object par)
        {
            try
            {
                return string.Format(CultureInfo.CurrentCulture, LocalizeString(formatValue), par);
            }
            catch (FormatException)
            {
                // Just in case we have some unexpected fomat string being hardcoded in client code.
                TraceError(Format("Invalid format mask: {0}", (object)formatValue));
                return formatValue;
            }
        }

        public static string Format(string formatValue, object par1, object par2)
        {
            try
            {
                return string.Format(CultureInfo.CurrentCulture, LocalizeString(formatValue), par1, par2);
            }
            catch (FormatException)
            {
                // Just in case we have some unexpected fomat string being hardcoded in client code.
                TraceError(Format("Invalid format mask: {0}", (object)formatValue));
                return formatValue;
            }
        }

        public static string Format(string formatValue, params object[] pars)
        {
            try
            {
                return string.Format(CultureInfo.CurrentCulture, LocalizeString(formatValue), pars);
            }
            catch (FormatException)
            {
                // Just in case we have some unexpected fomat string being hardcoded in client code.
                TraceError(Format("Invalid format mask: {0}", (object)formatValue));
                return formatValue;
            }
        }

        public static string GetFileSize(long bytes)
        {
            // One decimal place for both megabytes and kilobytes.
            return BytesToString(bytes, 1, 1);
        }

        public static T[] ToArray<T>(IEnumerable<T> source)
        {
            return new List<T>(source).ToArray();
        }

        private static string GetDecimalMask(int decimals)
        {
            // GetDecimalMask(2) gives ".00"; zero or negative gives an empty mask.
            if (decimals > 0)
                return "." + new string('0', decimals);
            return "";
        }

        public static string ToString(TimeSpan? timeSpan)
        {
            if (timeSpan == null)
                return null;
            return ToString(timeSpan.Value);
        }

        public static string ToString(TimeSpan timeSpan)
        {
            // Whole hours plus leftover minutes: 90 minutes gives hours 1 and minutes 30; seconds
            // are dropped.
            if (timeSpan.TotalHours >= 1d)
            {
                return Format(Messages["TimeLeft_HoursMin"], (int)timeSpan.TotalHours, timeSpan.Minutes);
            }
            if (timeSpan.TotalMinutes >= 1d)
            {
                // Between one minute and one hour only whole minutes show: 2 minutes 5 seconds
                // gives 2.
                return Format(Messages["TimeLeft_Min"], timeSpan.Minutes);
            }

            // Under a minute TotalSeconds is passed as a double, such as 45.5.
            return Format(Messages["TimeLeft_Sec"], timeSpan.TotalSeconds);
        }

        public static string BytesToString(long bytes, int mbDecimals, int kbDecimals)
        {
            // Both thresholds are strict: exactly 1048576 bytes shows as 1024 KB and exactly 1024
            // bytes as bytes. Every X in the resource text is replaced by the decimal mask, so
            // with one decimal 1572864 bytes is formatted as 1.5 with mask ".0".
            if (bytes > 1048576)
            {
                return Format(Messages["FileSize_MB"].Replace("X", GetDecimalMask(mbDecimals)), ((double)bytes / 1024 / 1024));
            }

            if (bytes > 1024)
            {
                return Format(Messages["FileSize_KB"].Replace("X", GetDecimalMask(kbDecimals)), ((double)bytes / 1024));
            }

            return Format(Messages["FileSize_Bytes"], bytes);
        }

        public static void RegisterDisposableCallback(Action a)
        {
            disposableCallbacks.Add(a);
        }

        public static void RegisterDisposableService(IDisposable service)
        {
            disposableServices.Add(service);
        }

        public static void RegisterNoAutoDispose(IDisposable service)
        {
            disposableServicesException.Add(service);
        }

        public static void DisposeService(IDisposable service)
        {
            try
            {
                // Exempted services are skipped; a failing Dispose is traced, and a failure while
                // tracing is swallowed, so shutdown continues.
                if (!disposableServicesException.Contains(service))
                {
                    service.Dispose();
                }
            }
            catch (Exception ex)
            {
                try { Trace(ex); }
                catch { }
            }
        }

        /// <summary>
        /// Starts session e.g. enables session services
        /// </summary>
        public static void StartSession()
        {
            // Only resets the flag; nothing is re-registered.
            IsSessionShutDown = false;
        }

        public static bool IsSessionShutDown { get; private set; }

        public static void ShutdownSession()
        {
            List<IDisposable> contextDependedServices = new List<IDisposable>();
            // HashSet enumeration does not follow registration order, so the other services are
            // disposed in no set order.
            foreach (var service in disposableServices)
            {
                if (service is ClassFactory)
                {
                    // Do not destroy class factory as it can be used after session shutdown 
                    // e.g. in the method signout.
                    contextDependedServices.Add(service);
                    continue;
                }
                DisposeService(service);
            }
            // Dispose context dependent services 
            foreach (var service in contextDependedServices)
            {
                DisposeService(service);
            }
            // Execute callbacks
            foreach (var callback in disposableCallbacks)
            {
                // Callbacks run after every service is disposed, and their exceptions are
                // swallowed without tracing.
                try { callback(); }
                catch { }
            }
            // This also empties the exemptions, so a service must be passed to
            // RegisterNoAutoDispose again in the next session.
            disposableServices.Clear();
            disposableServicesException.Clear();
            disposableCallbacks.Clear();

            IsSessionShutDown = true;
        }

        public static bool VerboseLoggingEnabled
        {
            get
            {
                // Any exception while resolving the environment reads as verbose logging off.
                try { return EnvironmentInfo.VerboseLoggingEnabled; }
                catch { return false; }
            }
        }

        public static IEnvironmentInformation EnvironmentInfo
        {
            get
            {
                return _environment ?? (_environment = ClassFactory.Instance.CreatePolicy<IEnvironmentInformation>());
            }
            set
            {
                // Also passes the value to the class factory's Register when an instance exists;
                // without one it is only cached here.
                _environment = value;
                if (ClassFactory.HasInstance)
                {
                    ClassFactory.Instance.Register(value);
                }
            }
        }


        public static string HtmlDecode(string text)
        {
            if (text == null)
                return null;
            // Only these five named entities are decoded; other named entities stay as written and
            // numeric forms like "&#233;" are not matched.
            return Regex.Replace(text, @"&(?<v>\w+);", m =>
            {
                // Replacement is one pass over the original text, so "&amp;lt;" becomes "&lt;",
                // not "<".
                var v = m.Groups["v"];
                switch (v.Value)
                {
                    case "quot":
                        return ("\"");
                    case "lt":
                        return ("<");
                    case "gt":
                        return (">");
                    case "apos":
                        return ("'");
                    case "amp":
                        return ("&");
                    default:
                        return (m.Value);
                }
            });
        }

        public static HttpResponseData GetResponseContent(WebResponse response)
        {
            if (response == null)
                throw new ArgumentNullException("response");

            // The whole body is read into a string; a non-HTTP response gives status 0 and a null
            // status description.
            using (var stream = new FTA.StreamWrapper(response.GetResponseStream()))
            {
                var httpWebResponse = response as HttpWebResponse;
                var httpStatusCode = httpWebResponse?.StatusCode;
                int statusCode = (int)(httpStatusCode ?? 0);
                using (var reader = stream.OpenReader())
                {
                    return new HttpResponseData
                    {
                        Response = reader.ReadToEnd(),
                        ContentType = response.ContentType,
                        StatusCode = statusCode,
                        StatusDescription = httpWebResponse?.StatusDescription
                    };
                }
            }
        }

        public static IEnumerable<T> AsEnumerable<T>(T source)
        {
            // Iterator-based, so the single item is produced only when the sequence is enumerated.
            yield return source;
        }

        public static bool ContainsSafe<T>(this T[] array, T value, IEqualityComparer<T> comparer)
        {
            if (array == null)
                return false;

            // A null array gives false instead of throwing; a null comparer makes Contains use
            // default equality.
            return array.Contains(value, comparer);
        }



        /// <summary>
        /// HTML encodes a string and returns the encoded string.
        /// </summary>
        /// <param name="text">The text string to encode.</param>
        public static string HtmlEncode(string text)
        {
            if (text == null)
                return null;

            // Needs a class factory instance; the text is first sanitized as plain text by the
            // current settings, then encoded.
            string value = ClassFactory.Instance.SettingsProvider.CurrentSettings.Sanitize(text, TextMode.PlainText);

            StringBuilder sb = new StringBuilder(value.Length);

            foreach (var c in value)
            {
                // Only <, >, " and & become named entities, so "a<b" becomes "a&lt;b".
                switch (c)
                {
                    case '<':
                        sb.Append("&lt;");
                        break;
                    case '>':
                        sb.Append("&gt;");
                        break;
                    case '"':
                        sb.Append("&quot;");
                        break;
                    case '&':
                        sb.Append("&amp;");
                        break;
                    default:
                        // Characters above 159 become decimal numeric entities, e.g. 'é' (233)
                        // becomes "&#233;"; apostrophes stay unencoded.
                        if (c > 159)
                        {
                            // decimal numeric entity
                            sb.Append("&#");
                            sb.Append(((int)c).ToString(CultureInfo.InvariantCulture));
                            sb.Append(";");
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
