/*
 * Trace does nothing; Conditional("DEBUG") removes its calls from builds without DEBUG.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal static class DebugLog
{
    [MethodImpl(MethodImplOptions.Synchronized)]
    [Conditional("DEBUG")]
    internal static void Trace(string _msg)
    {
    }
}
