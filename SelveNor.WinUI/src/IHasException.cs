/*
 * Lets an object carry an Exception that its callers can read or replace.
 */
using System;

namespace SelveNor
{
    public interface IHasException
    {
        Exception Exception { get; set; }
    }
}
