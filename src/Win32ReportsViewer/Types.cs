/*
 * Declares fixed-size, field-less structs that give pointers and stack values the right byte size.
 * Module1 reads and writes their contents through raw offsets. It also declares the start-up state
 * enums and the exceptions for module loading. ModuleUninitializer collects handlers and runs them
 * when the domain unloads or the process exits.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace b
{
    /// <summary>
    /// A 24-byte record for a 16-bit string. Module1 reads it as a heap pointer or inline
    /// characters at offset 0, with the capacity at offset 20.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct bp { }

    /// <summary>
    /// The same size as bp; Module1.pu casts it to bp and LoadString takes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct bs { }

    /// <summary>
    /// A 24-byte byte string with its length at offset 16 and capacity at offset 20; it is inline
    /// while the capacity is below 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct cy { }

    /// <summary>
    /// Grow creates one on the stack and passes it to AllocateChars and DeallocateChars.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct bt { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct cc { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct cx { }

    /// <summary>
    /// sm creates one on the stack for DeallocateBytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct ey { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct fa { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct fe { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct iv { }
}

namespace S3K
{
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct CS3KDateTime { }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct CS3KDateTimeSpan { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct CS3KTrace { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct CBisClientCfgReader { }
}

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct exception { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct runtime_error { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct system_error { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct ios_base
    {
        [StructLayout(LayoutKind.Sequential, Size = 1)]
        internal struct failure { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct locale
    {
        [StructLayout(LayoutKind.Sequential, Size = 1)]
        internal struct facet { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Lockit { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Exception_ptr { }

    /// <summary>
    /// An 8-byte record; Module1.rk copies only its first four bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _Iterator_base12 { }
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct HINSTANCE__ { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct HRSRC__ { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct _s__ThrowInfo { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct tagVARIANT { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct _EXCEPTION_POINTERS { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _bstr_t
{
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct Data_t { }
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct _variant_t { }

/// <summary>
/// Built on the stack by Module1's static constructor, passed to Initialize, then destroyed.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct LanguageSupport { }

internal class Progress
{
    /// <summary>
    /// The order of a start-up step: it is Started while running and Finished once done.
    /// </summary>
    internal enum State
    {
        NotStarted,
        Started,
        Finished
    }
}

/// <summary>
/// tu sets this to __initializing and then __initialized. The tests expect __uninitialized after
/// NativeExitCallback.
/// </summary>
internal enum __enative_startup_state
{
    __uninitialized,
    __initializing,
    __initialized
}

internal class ThisModule { }

internal class ModuleLoadException : Exception
{
    public ModuleLoadException(string message) : base(message) { }

    public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>
/// Carries a second exception in NestedException, as well as the inner one.
/// </summary>
internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    internal readonly Exception NestedException;

    public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
        : base(message, innerException)
    {
        NestedException = nestedException;
    }
}

/// <summary>
/// One instance is created when the type is initialized. It subscribes to both DomainUnload and
/// ProcessExit, so handlers run on whichever event comes first.
/// </summary>
internal class ModuleUninitializer
{
    internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

    private readonly Stack<EventHandler> handlers = new Stack<EventHandler>();

    private ModuleUninitializer()
    {
        AppDomain.CurrentDomain.DomainUnload += SingletonDomainUnload;
        AppDomain.CurrentDomain.ProcessExit += SingletonDomainUnload;
    }

    internal void AddHandler(EventHandler handler)
    {
        // The lock makes pushes from several threads safe while unload handlers may be running.
        lock (handlers)
            handlers.Push(handler);
    }

    /// <summary>
    /// Handlers run last-added first, and each is popped before it runs. A second event finds the
    /// stack empty and runs nothing. The lock can be re-entered on the same thread, so a handler
    /// added during the loop also runs.
    /// </summary>
    private void SingletonDomainUnload(object source, EventArgs arguments)
    {
        lock (handlers)
            while (handlers.Count > 0)
                handlers.Pop()(source, arguments);
    }
}
