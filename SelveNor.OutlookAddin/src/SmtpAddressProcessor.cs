using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SelveNor
{
    /// <summary>
    /// Reads the SMTP addresses of an item's recipients and sender, expanding distribution lists.
    /// Exchange entries are read through MAPI, which only Windows has.
    /// </summary>
    internal class SmtpAddressProcessor
    {
        private const string DistributionListWarning = "{0} is a distribution list.";
        private const string AddressNotFoundWarning = "The e-mail address of {0} could not be found.";

        private IWin32Window warningOwner;

        /// <summary>
        /// Set when the user declined to send to a distribution list.
        /// </summary>
        public bool NeedStop { get; private set; }

        /// <summary>
        /// Set when the user was warned that an address could not be found.
        /// </summary>
        public bool WarnedOnFailure { get; set; }

        /// <summary>
        /// Clears NeedStop. The user is asked before a distribution list is expanded only while
        /// an owner window is set; null turns that warning off.
        /// </summary>
        public void ResetWarnings(IWin32Window owner)
        {
            warningOwner = owner;
            NeedStop = false;
        }

        /// <summary>
        /// Each recipient with its role, in the item's order. Distribution lists are left out
        /// unless processDlists is set; GetAddresses expands them. A recipient is released once
        /// the caller moves on to the next.
        /// </summary>
        public IEnumerable<KeyValuePair<Outlook.Recipient, Outlook.OlMailRecipientType>> GetRecipients(object item, bool processDlists)
        {
            var recipients = OutlookProcessingLogic.GetComProperty(item, "Recipients");
            try
            {
                var count = Convert.ToInt32(OutlookProcessingLogic.GetComProperty(recipients, "Count"), CultureInfo.InvariantCulture);
                for (int i = 1; i <= count; i++)
                {
                    var recipient = (Outlook.Recipient)OutlookProcessingLogic.InvokeComMethod(recipients, "Item", i);
                    try
                    {
                        if (processDlists || !IsDistributionList(recipient))
                        {
                            yield return new KeyValuePair<Outlook.Recipient, Outlook.OlMailRecipientType>(recipient,
                                (Outlook.OlMailRecipientType)Convert.ToInt32(OutlookProcessingLogic.GetComProperty(recipient, "Type"), CultureInfo.InvariantCulture));
                        }
                    }
                    finally
                    {
                        OutlookProcessingLogic.ReleaseComObject(recipient);
                    }
                }
            }
            finally
            {
                OutlookProcessingLogic.ReleaseComObject(recipients);
            }
        }

        /// <summary>
        /// The recipient's addresses: one, or the members' of a distribution list; none when the
        /// user stopped or the address could not be found.
        /// </summary>
        public IEnumerable<string> GetAddresses(Outlook.Recipient recipient)
        {
            var addressEntry = (Outlook.AddressEntry)OutlookProcessingLogic.GetComProperty(recipient, "AddressEntry");
            try
            {
                return GetAddresses(addressEntry, recipient).ToArray();
            }
            finally
            {
                OutlookProcessingLogic.ReleaseComObject(addressEntry);
            }
        }

        /// <summary>
        /// The addresses of an address book entry; r is the recipient it belongs to, null for a
        /// member of a distribution list.
        /// </summary>
        protected virtual IEnumerable<string> GetAddresses(Outlook.AddressEntry addressEntry, Outlook.Recipient r)
        {
            if (IsDistributionList(addressEntry))
            {
                if (warningOwner != null && !FormUtils.ShowOkCancel(warningOwner,
                        string.Format(CultureInfo.CurrentCulture, DistributionListWarning, OutlookProcessingLogic.GetComProperty(addressEntry, "Name"))
                        + Environment.NewLine + Messages.DoYouWantToSendAnyway))
                {
                    NeedStop = true;
                    return new string[0];
                }

                var result = new List<string>();
                var members = OutlookProcessingLogic.GetComProperty(addressEntry, "Members");
                try
                {
                    var count = Convert.ToInt32(OutlookProcessingLogic.GetComProperty(members, "Count"), CultureInfo.InvariantCulture);
                    for (int i = 1; i <= count && !NeedStop; i++)
                    {
                        var member = (Outlook.AddressEntry)OutlookProcessingLogic.InvokeComMethod(members, "Item", i);
                        try
                        {
                            result.AddRange(GetAddresses(member, null));
                        }
                        finally
                        {
                            OutlookProcessingLogic.ReleaseComObject(member);
                        }
                    }
                }
                finally
                {
                    OutlookProcessingLogic.ReleaseComObject(members);
                }

                return result;
            }

            var address = addressEntry == null ? OutlookProcessingLogic.GetComProperty(r, "Address") as string : GetSmtpAddress(addressEntry);
            if (string.IsNullOrEmpty(address))
            {
                FormUtils.ShowWarning(warningOwner, string.Format(CultureInfo.CurrentCulture, AddressNotFoundWarning,
                    OutlookProcessingLogic.GetComProperty((object)r ?? addressEntry, "Name")));
                WarnedOnFailure = true;
                return new string[0];
            }

            return new[] { address };
        }

        /// <summary>
        /// The addresses the item is sent from: its sending account's, then the signed-in user's
        /// with, on Windows, the user's Exchange aliases.
        /// </summary>
        public IEnumerable<string> ResolveSenderEmailAddress(object item)
        {
            var account = OutlookProcessingLogic.GetComProperty(item, "SendUsingAccount");
            if (account != null)
            {
                try
                {
                    var accountAddress = OutlookProcessingLogic.GetComProperty(account, "SmtpAddress") as string;
                    if (!string.IsNullOrEmpty(accountAddress))
                    {
                        yield return accountAddress;
                    }
                }
                finally
                {
                    OutlookProcessingLogic.ReleaseComObject(account);
                }
            }

            var session = OutlookProcessingLogic.GetComProperty(item, "Session");
            var user = OutlookProcessingLogic.GetComProperty(session, "CurrentUser");
            var userEntry = (Outlook.AddressEntry)OutlookProcessingLogic.GetComProperty(user, "AddressEntry");
            try
            {
                var address = GetSmtpAddress(userEntry);
                if (!string.IsNullOrEmpty(address))
                {
                    yield return address;
                }

                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    var mapiObject = OutlookProcessingLogic.GetComProperty(userEntry, "MAPIOBJECT");
                    try
                    {
                        // Proxy addresses look like "SMTP:primary@x" and "smtp:alias@x".
                        foreach (var proxy in MAPIComHelper.GetMAPIPropertyArray(mapiObject, MAPIComHelper.PR_EMS_AB_PROXY_ADDRESSES) ?? new string[0])
                        {
                            if (proxy != null && proxy.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase))
                            {
                                yield return proxy.Substring(5);
                            }
                        }
                    }
                    finally
                    {
                        OutlookProcessingLogic.ReleaseComObject(mapiObject);
                    }
                }
            }
            finally
            {
                OutlookProcessingLogic.ReleaseComObject(userEntry);
                OutlookProcessingLogic.ReleaseComObject(user);
                OutlookProcessingLogic.ReleaseComObject(session);
            }
        }

        /// <summary>
        /// An SMTP entry's address, or an Exchange entry's SMTP address read through MAPI; null
        /// for other entries and where MAPI is not available.
        /// </summary>
        private static string GetSmtpAddress(Outlook.AddressEntry addressEntry)
        {
            var type = OutlookProcessingLogic.GetComProperty(addressEntry, "Type") as string;
            if (string.Equals(type, "SMTP", StringComparison.OrdinalIgnoreCase))
            {
                return OutlookProcessingLogic.GetComProperty(addressEntry, "Address") as string;
            }

            if (string.Equals(type, "EX", StringComparison.OrdinalIgnoreCase)
                && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var mapiObject = OutlookProcessingLogic.GetComProperty(addressEntry, "MAPIOBJECT");
                try
                {
                    return MAPIComHelper.GetMAPIProperty(mapiObject, MAPIComHelper.PR_SMTP_ADDRESS);
                }
                finally
                {
                    OutlookProcessingLogic.ReleaseComObject(mapiObject);
                }
            }

            return null;
        }

        private static bool IsDistributionList(Outlook.Recipient recipient)
        {
            var addressEntry = (Outlook.AddressEntry)OutlookProcessingLogic.GetComProperty(recipient, "AddressEntry");
            try
            {
                return IsDistributionList(addressEntry);
            }
            finally
            {
                OutlookProcessingLogic.ReleaseComObject(addressEntry);
            }
        }

        /// <summary>
        /// Asks MAPI for the entry's object type, so only Windows finds distribution lists.
        /// </summary>
        private static bool IsDistributionList(Outlook.AddressEntry addressEntry)
        {
            if (addressEntry == null || Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }

            var mapiObject = OutlookProcessingLogic.GetComProperty(addressEntry, "MAPIOBJECT");
            try
            {
                // PR_OBJECT_TYPE is a PT_LONG, held in the low 4 bytes of the value read.
                return (MAPIComHelper.GetMAPIPropertyLong(mapiObject, MAPIComHelper.PR_OBJECT_TYPE, 0) & 0xFFFFFFFF) == MAPIComHelper.MAPI_DISTLIST;
            }
            finally
            {
                OutlookProcessingLogic.ReleaseComObject(mapiObject);
            }
        }
    }
}
