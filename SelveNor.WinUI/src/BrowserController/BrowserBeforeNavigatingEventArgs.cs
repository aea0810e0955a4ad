/*
 * Carries the target Uri of a pending navigation; since it derives from CancelEventArgs, a handler
 * can set Cancel to stop the navigation.
 */
using System;
using System.ComponentModel;

namespace SelveNor.BrowserController
{
    public class BrowserBeforeNavigatingEventArgs : CancelEventArgs
    {
        private readonly Uri uri;

        public Uri Uri => uri;

        public BrowserBeforeNavigatingEventArgs(Uri uri)
        {
            this.uri = uri;
        }
    }
}
