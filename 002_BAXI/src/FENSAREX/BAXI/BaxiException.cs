/*
 * An exception type that carries a message and whose only constructor is private.
 */
using System;
using System.Runtime.InteropServices;

namespace FENSAREX.BAXI
{
    [ComVisible(false)]
    public class BaxiException : Exception
    {
        private BaxiException(string msg) : base (msg)
        {
        }
    }
}
