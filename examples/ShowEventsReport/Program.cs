/*
 * Turns six command-line arguments into a call to Module1.ShowEventsReportImpl: the first is
 * parsed as a number, and the other five are passed as unmanaged UTF-16 copies that are freed when
 * the call ends.
 */
using System;
using System.Runtime.InteropServices;

internal static class Program
{
    [STAThread]
    private static unsafe int Main(string[] args)
    {
        if (args.Length != 6)
        {
            Console.Error.WriteLine("usage: ShowEventsReport <culture LCID> <report server URL> <permissionId> <device name> <report path> <window title>");
            return 2;
        }
        var native = new IntPtr[5];
        for (var i = 0; i < native.Length; i++)
            native[i] = Marshal.StringToHGlobalUni(args[i + 1]);
        try
        {
            // A non-numeric first argument makes uint.Parse throw here, after the copies exist, so
            // the finally block still frees them.
            Module1.ShowEventsReportImpl(uint.Parse(args[0]), (ushort*) native[0], (ushort*) native[1], (ushort*) native[2], (ushort*) native[3], (ushort*) native[4]);
        }
        finally
        {
            foreach (var text in native)
                Marshal.FreeHGlobal(text);
        }
        return 0;
    }
}
