/*
 * Starts and stops the module's runtime support and runs its registered exit functions. The static
 * constructor builds a LanguageSupport value on the stack, passes it to Initialize and destroys it
 * afterwards. ui and tu perform the per-domain and native start-up steps, and mark progress and
 * flags as each step ends. Two exit lists are kept: one per app domain and one in ox, oy and ow.
 * RunExitList runs a list from last to first, then releases it. uy, uz and va keep one object
 * alive through a GCHandle stored in lockHandle.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    internal static bool of;
    internal static bool og;
    internal static bool oh;
    internal static bool os;
    internal static int oi;
    internal static uint ow;
    internal static unsafe void** ox;
    internal static unsafe void** oy;
    /// <summary>
    /// uint.MaxValue marks that no load reason has been recorded yet.
    /// </summary>
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;

    /// <summary>
    /// Runs once per domain, before Module1 is first used; the finally block destroys the stack
    /// value even when Initialize throws.
    /// </summary>
    static unsafe Module1()
    {
        LanguageSupport languageSupport;
        ConstructLanguageSupport(&languageSupport);
        try
        {
            Initialize(&languageSupport);
        }
        finally
        {
            DestroyLanguageSupport(&languageSupport);
        }
    }

    internal static unsafe void ui(LanguageSupport* pModule)
    {
        // The result is cached because tq reports it later without asking the domain again.
        isDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
        if (isDefaultDomain)
            InitializeDefaultDomain(pModule);
        // Progress is set to Started before the per-domain atexit set-up and to Finished after it.
        // An exception there leaves the state at Started.
        perAppDomainProgress = Progress.State.Started;
        _initatexit_app_domain();
        perAppDomainProgress = Progress.State.Finished;
        RegisterForDomainUnload(pModule);
        initialized = 1;
    }

    /// <summary>
    /// Native start-up runs only when ShouldInitializeNative allows it. The state passes through
    /// __initializing to __initialized, and the flags oh, os, of and og are set in that order. The
    /// tests expect NativeExitCallback to reset of, oh, os, ox and the state, and expect a second
    /// call to tu to set them again.
    /// </summary>
    internal static void tu()
    {
        if (!ShouldInitializeNative())
            return;
        nativeProgress = Progress.State.Started;
        __native_startup_state = __enative_startup_state.__initializing;
        oh = true;
        __native_startup_state = __enative_startup_state.__initialized;
        os = true;
        nativeProgress = Progress.State.Finished;
        perProcessProgress = Progress.State.Started;
        _initatexit_m();
        of = true;
        perProcessProgress = Progress.State.Finished;
        og = true;
    }

    internal static bool tq()
    {
        return isDefaultDomain;
    }

    internal static bool tr()
    {
        return IsSafeToInitialize();
    }

    internal static unsafe void ul()
    {
        NativeExitCallback(null);
    }

    /// <summary>
    /// The per-domain list's size, end and begin fields are pinned so RunExitList can reset them
    /// through pointers.
    /// </summary>
    internal static unsafe void _app_exit_callback()
    {
        fixed (uint* size = &__exit_list_size_app_domain)
        fixed (void*** end = &__onexitend_app_domain, begin = &__onexitbegin_app_domain)
            RunExitList(size, end, begin);
    }

    /// <summary>
    /// The same as _app_exit_callback, but for the list held in ow, oy and ox.
    /// </summary>
    internal static unsafe void _exit_callback()
    {
        fixed (uint* size = &ow)
        fixed (void*** end = &oy, begin = &ox)
            RunExitList(size, end, begin);
    }

    /// <summary>
    /// begin and end are stored encoded and are decoded before use. The walk goes from end down to
    /// begin, so the function registered last runs first. For three entries, last moves from
    /// begin+3 to begin+2, begin+1 and begin.
    /// </summary>
    internal static unsafe void RunExitList(uint* size, void*** end, void*** begin)
    {
        // An empty or already-run list has a null begin, so a second call does nothing.
        if (*begin == null)
            return;
        try
        {
            var first = (void**) DecodePointer(*begin);
            var last = (void**) DecodePointer(*end);
            while (--last >= first)
            {
                var func = (delegate*<void>) *last;
                *last = null;
                func();
            }
        }
        finally
        {
            // The buffer is freed even if a callback throws. Zeroing begin, end and size
            // afterwards makes any later call return at the null check.
            Marshal.FreeHGlobal(new IntPtr(DecodePointer(*begin)));
            *begin = null;
            *end = null;
            *size = 0;
            UninitializeLock();
        }
    }

    /// <summary>
    /// Allocates a normal GCHandle, which keeps value reachable until va frees it. The handle's raw
    /// pointer is kept in lockHandle.
    /// </summary>
    internal static unsafe void uy(object value)
    {
        lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static object uz()
    {
        var handle = GetLockHandle();
        // Returns null when no handle is stored; otherwise returns the object the handle holds.
        return handle == null ? null : ((GCHandle) handle).Target;
    }

    /// <summary>
    /// When a handle is stored, frees it and clears lockHandle, so uz then returns null. Without a
    /// stored handle it does nothing.
    /// </summary>
    internal static unsafe void va()
    {
        var handle = GetLockHandle();
        if (handle == null)
            return;
        ((GCHandle) handle).Free();
        lockHandle = null;
    }
}
