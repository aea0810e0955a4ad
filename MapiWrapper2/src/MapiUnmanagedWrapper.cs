/*
 * Gets a MAPI object's SMTP addresses as one newline-separated string from a DlWrapper opened on
 * the session, then splits it into an array.
 */
using System;
using MAPIWrapper;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace MapiWrapper2
{
    public class MapiUnmanagedWrapper
    {
        public string[] GetMyAddresses(object session, object mapiObject)
        {
            string[] myAddresses;
            using (var wrapper = new DlWrapper(session))
            {
                string adr = wrapper.GetSmtpAddressesList(mapiObject);
                // Empty entries are kept, so "a\nb\n" yields three elements, the last empty.
                myAddresses = adr.Split('\n');
            }

            return myAddresses;
        }
    }

}
