/*
 * Connects native code and managed .NET code for the reports viewer: it declares the Win32, C
 * runtime and C++ library entry points it calls, and holds the routines that start up and tear
 * down the module in each app domain. A large group of unsafe helpers reads and writes raw string
 * objects at fixed offsets: characters or a heap pointer at 0, length at 16, capacity at 20. Every
 * one of those helpers has to agree on that layout. LoadString and ShowEventsReportImpl turn
 * native resources and UTF-16 buffers into usable data, and ShowEventsReportImpl passes its
 * strings to ReportingServicesForm.ShowReport. Initialize, DomainUnload and Cleanup share the
 * counter oi through Interlocked calls. The lock helpers guard exit lists whose begin and end
 * pointers are stored encoded and must be decoded before use.
 */
using b;

using S3K;

using std;

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Set to 1 by the first DomainUnload call through Interlocked.Exchange, so later calls skip
    /// the teardown until ResetUninitialized writes 0 again.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitialized;
    [FixedAddressValueType]
    internal static Progress.State vtablesProgress;
    [FixedAddressValueType]
    internal static bool isDefaultDomain;
    [FixedAddressValueType]
    internal static Progress.State nativeProgress;
    /// <summary>
    /// DomainUnload does nothing while this is 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int initialized;
    [FixedAddressValueType]
    internal static Progress.State perProcessProgress;
    [FixedAddressValueType]
    internal static Progress.State perAppDomainProgress;
    /// <summary>
    /// Slot count of the app-domain exit list, measured in pointers. _initatexit_app_domain starts
    /// it at 32, and _atexit_helper grows it together with the block.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// The begin and end of the app-domain exit list hold EncodePointer results, not raw addresses.
    /// Decode both with DecodePointer before doing any arithmetic on them. Equal values mean the
    /// list is empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void** __onexitbegin_app_domain;
    [FixedAddressValueType]
    internal static unsafe void** __onexitend_app_domain;
    /// <summary>
    /// Raw GCHandle value read by GetLockHandle. Null means there is no handle, and SetLockObject
    /// clears it before handing the object to uy.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;
    /// <summary>
    /// Number of lock references still held. ReleaseLockRef calls va when it drops to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// DecodePointer and EncodePointer work as a pair: every exit-list pointer stored by
    /// _atexit_helper and the _initatexit routines goes through EncodePointer, and readers pass it
    /// back through DecodePointer to get a usable address.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* DecodePointer(void* Ptr);

    [DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* _encoded_null();

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* EncodePointer(void* Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "GetModuleHandleW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* GetModuleHandleW(ushort* p0);

    /// <summary>
    /// LoadString uses FindResourceW and SizeofResource to size its buffer before LoadStringW fills
    /// it.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "FindResourceW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HRSRC__* FindResourceW(HINSTANCE__* p0, ushort* p1, ushort* p2);

    [DllImport("KERNEL32.dll", EntryPoint = "SizeofResource", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint SizeofResource(HINSTANCE__* p0, HRSRC__* p1);

    [DllImport("USER32.dll", EntryPoint = "LoadStringW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int LoadStringW(HINSTANCE__* p0, uint p1, ushort* p2, int p3);

    [DllImport("MSVCP100.dll", EntryPoint = "?_Xlength_error@std@@YAXPBD@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowLengthError(sbyte* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [DllImport("MSVCP100.dll", EntryPoint = "?_Xout_of_range@std@@YAXPBD@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowOutOfRange(sbyte* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "??2@YAPAXI@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(uint p0);

    [DllImport("MSVCR100.dll", EntryPoint = "??0exception@std@@QAE@ABQBD@Z", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe exception* ConstructException(exception* p0, sbyte** p1);

    [DllImport("MSVCR100.dll", EntryPoint = "??1exception@std@@UAE@XZ", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyException(exception* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "??0exception@std@@QAE@ABV01@@Z", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe exception* ConstructException(exception* p0, exception* p1);

    [DllImport("MSVCR100.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("KERNEL32.dll", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetLastError();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void TraceDetailed(CS3KTrace* p0, ulong p1, ushort* p2, uint p3, bs* p4, sbyte* p5, [MarshalAs(UnmanagedType.U1)] bool p6);

    [DllImport("MSVCR100.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("MSVCR100.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("MSVCR100.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("MSVCR100.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool ReadConfigValue(CBisClientCfgReader* p0, bs* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CBisClientCfgReader* ConstructConfigReader(CBisClientCfgReader* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "??3@YAXPAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void TraceText(CS3KTrace* p0, ulong p1, ushort* p2);

    [DllImport("S3K.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int InitDebugger(ushort* p0, ushort* p1);

    [DllImport("MSVCP100.dll", EntryPoint = "?_Incref@facet@locale@std@@QAEXXZ", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void IncrementFacetRef(locale.facet* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "LocalFree", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LocalFree(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _com_issue_error(int p0);

    [DllImport("MSVCR100.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FreeMemory(void* p0);

    [DllImport("OLEAUT32.dll", EntryPoint = "VariantInit", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void VariantInit(tagVARIANT* p0);

    [DllImport("OLEAUT32.dll", EntryPoint = "VariantCopy", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);

    [DllImport("KERNEL32.dll", EntryPoint = "InterlockedIncrement", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int InterlockedIncrement(int* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "?__ExceptionPtrCopy@@YAXPAXPBX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

    [DllImport("MSVCP100.dll", EntryPoint = "??0_Lockit@std@@QAE@H@Z", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _Lockit* ConstructLockit(_Lockit* p0, int p1);

    [DllImport("MSVCP100.dll", EntryPoint = "??1_Lockit@std@@QAE@XZ", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyLockit(_Lockit* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("MSVCR100.dll", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("MSVCR100.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("MSVCR100.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "?terminate@@YAXXZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    /// <summary>
    /// Copies a managed string into unmanaged UTF-16 memory, counts units up to the first NUL, and
    /// passes the pointer and that count to pi. The copy is freed as soon as pi returns, so
    /// i_sOutput must not keep that pointer. Example: "abc" spans 6 bytes, and shifting right once
    /// gives 3. A string with an embedded NUL is cut at that NUL.
    /// </summary>
    internal static unsafe void MarshalString(string i_sInput, bp* i_sOutput)
    {
        ushort* bCurrent;
        ushort* _String;
        uint size;

        var hString = Marshal.StringToCoTaskMemUni(i_sInput);
        _String = (ushort*) hString.ToPointer();
        bCurrent = _String;
        // The do-while steps two bytes per UTF-16 unit. The guard skips it when the first unit is
        // already NUL, which leaves a count of 0.
        if ((int) *_String != 0)
        {
            do
            {
                bCurrent = (ushort*) ((nint) bCurrent + 2);
            } while ((int) *bCurrent != 0);
        }
        size = (uint) (((nint) bCurrent - (nint) _String) >> 1);

        pi(i_sOutput, _String, size);
        Marshal.FreeCoTaskMem(hString);
    }

    /// <summary>
    /// Same NUL scan as MarshalString, but on a buffer the caller keeps owning; returns what pi
    /// returns. _Ptr is read before any check, so it must not be null.
    /// </summary>
    internal static unsafe bp* AssignChars(bp* e, ushort* _Ptr)
    {
        ushort* bCurrent;
        var size = 0u;
        bCurrent = _Ptr;
        if ((int) *_Ptr != 0)
        {
            do
            {
                bCurrent = (ushort*) ((nint) bCurrent + 2);
            } while ((int) *bCurrent != 0);
        }
        size = (uint) (((nint) bCurrent - (nint) _Ptr) >> 1);
        return pi(e, _Ptr, size);
    }

    /// <summary>
    /// Both allocator comparisons ignore their arguments: AllocatorsEqual always reports equal and
    /// AllocatorsDiffer always reports not different.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AllocatorsEqual(bt* _Left, bt* _Right)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AllocatorsDiffer(bt* _Left, bt* _Right)
    {
        return false;
    }

    /// <summary>
    /// AssignString and SetString both hand pi offset 0 and count uint.MaxValue, the same pair the
    /// full-copy constructors below use.
    /// </summary>
    internal static unsafe bp* AssignString(bp* _Origptr, bp* _Right)
    {
        return pi(_Origptr, _Right, 0u, uint.MaxValue);
    }

    internal static unsafe bp* SetString(bp* _Origptr, bp* _Right)
    {
        return pi(_Origptr, _Right, 0u, uint.MaxValue);
    }

    /// <summary>
    /// Takes over _Right's contents. First it frees any heap block _Origptr owned and resets it to
    /// empty (capacity 7, length 0, NUL first unit). Then it either copies the inline characters or
    /// takes the heap pointer, copies length and capacity, and leaves _Right empty. Passing the
    /// same object twice does nothing.
    /// </summary>
    internal static unsafe bp* MoveAssign(bp* _Origptr, bp* _Right)
    {
        if ((nint) _Origptr != (nint) _Right)
        {
            // A capacity of 8 or more at offset 20 means offset 0 holds a heap pointer, which is
            // released with delete before reuse.
            if (8U <= *(uint*) ((void*) ((nint) _Origptr + 20)))
                delete(*(void**) _Origptr);
            *(int*) ((nint) _Origptr + 20) = 7;
            *(int*) ((nint) _Origptr + 16) = 0;
            *(short*) _Origptr = 0;
            // A capacity under 8 means the characters sit inside the object, so length*2+2 bytes
            // are copied to include the terminator; for example, length 3 moves 8 bytes. Otherwise
            // the pointer itself moves and _Right's first word is zeroed so it no longer refers to
            // the block.
            if ((uint) *(int*) ((nint) _Right + 20) < 8U)
                memmove(_Origptr, _Right, (uint) *(int*) ((nint) _Right + 16) * 2 + 2);
            else
            {
                *(void**) _Origptr = *(void**) _Right;
                *(int*) _Right = 0;
            }
            *(int*) ((nint) _Origptr + 16) = *(int*) ((nint) _Right + 16);
            *(int*) ((nint) _Origptr + 20) = *(int*) ((nint) _Right + 20);
            *(int*) ((nint) _Right + 20) = 7;
            *(int*) ((nint) _Right + 16) = 0;
            *(short*) _Right = 0;
        }
        return _Origptr;
    }

    /// <summary>
    /// Returns its argument unchanged. MoveFrom likewise just delegates to MoveAssign.
    /// </summary>
    internal static unsafe bp* Forward(bp* _Arg)
    {
        return _Arg;
    }

    internal static unsafe bp* MoveFrom(bp* _Other, bp* _Right)
    {
        return MoveAssign(_Other, _Right);
    }

    /// <summary>
    /// Writes the empty state first, so _Arg has a valid capacity, length and terminator before pi
    /// runs on it with _Right, _Roff and _Count. _Al is not used.
    /// </summary>
    internal static unsafe bp* CopyConstruct(bp* _Arg, bp* _Right, uint _Roff, uint _Count, bt* _Al)
    {
        *(int*) ((nint) _Arg + 20) = 7;
        *(int*) ((nint) _Arg + 16) = 0;
        *(short*) _Arg = 0;
        pi(_Arg, _Right, _Roff, _Count);
        return _Arg;
    }

    /// <summary>
    /// Returns _Right and ignores _Origptr.
    /// </summary>
    internal static unsafe bt* GetAllocator(bp* _Origptr, bt* _Right)
    {
        return _Right;
    }

    /// <summary>
    /// Reports whether _Ptr points into the current characters, within [data, data + length), where
    /// data is the inline storage or the heap pointer depending on capacity. Example: with length 5
    /// at address X, X+8 (the fourth unit) gives true and X+10 gives false. The terminator position
    /// counts as outside, and null gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsInside(bp* _Origptr, ushort* _Ptr)
    {
        if (_Ptr != null)
        {
            ushort* _Ptra2;
            ushort* bCurrent;
            var num = (uint) *(int*) ((nint) _Origptr + 20);
            if (8U <= num)
                bCurrent = *(ushort**) _Origptr;
            else
                bCurrent = (ushort*) _Origptr;
            if ((nuint) (nint) _Ptr >= (nuint) (nint) bCurrent)
            {
                if (8U <= num)
                    _Ptra2 = *(ushort**) _Origptr;
                else
                    _Ptra2 = (ushort*) _Origptr;
                if ((nuint) (*(int*) ((nint) _Origptr + 16) * 2 + (nint) _Ptra2) > (nuint) (nint) _Ptr)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same NUL scan and pi call as AssignChars, with the same non-null requirement on _Ptr.
    /// </summary>
    internal static unsafe bp* SetChars(bp* _Origptr, ushort* _Ptr)
    {
        ushort* bEnd;
        var size = 0u;
        bEnd = _Ptr;
        if ((int) *_Ptr != 0)
        {
            do
            {
                bEnd = (ushort*) ((nint) bEnd + 2);
            } while ((int) *bEnd != 0);
        }
        size = (uint) (((nint) bEnd - (nint) _Ptr) >> 1);
        return pi(_Origptr, _Ptr, size);
    }

    /// <summary>
    /// Treats the bs object as a bp, passes it with the wide text to ssasn, and returns _Right for
    /// chaining.
    /// </summary>
    internal static unsafe bs* SetText(bs* _Right, ushort* pW)
    {
        ssasn((bp*) _Right, pW);
        return _Right;
    }

    /// <summary>
    /// Caches GetModuleHandleW(null), the handle of the process's executable, in jk, using bit 0 of
    /// jj as the "already fetched" flag. The flag is set before the call. If the call throws, the
    /// finally clears bit 0 again (4294967294 is every bit except bit 0), so a later call retries.
    /// No lock is taken, so two threads can both make the call.
    /// </summary>
    internal static unsafe HINSTANCE__* GetCurrentModuleHandle()
    {
        if ((jj & 1u) == 0u)
        {
            jj = jj | 1U;
            var succeeded = false;
            try
            {
                jk = GetModuleHandleW((ushort*) null);
                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                    jj = jj & 4294967294U;
            }
        }
        return jk;
    }

    /// <summary>
    /// Passes its arguments straight to LoadStringW.
    /// </summary>
    internal static unsafe int ssload(HINSTANCE__* hInst, uint uId, ushort* pBuf, int nMax)
    {
        return LoadStringW(hInst, uId, pBuf, nMax);
    }

    /// <summary>
    /// Length at offset 16, counted in UTF-16 units rather than bytes.
    /// </summary>
    internal static unsafe uint GetLength(bp* _Arg)
    {
        return (uint) *(int*) ((nint) _Arg + 16);
    }

    /// <summary>
    /// True exactly when the length at offset 16 is 0; capacity and contents are not examined.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsEmpty(bp* _Arg)
    {
        return (byte) (*(int*) ((nint) _Arg + 16) == 0 ? 1 : 0) != 0;
    }

    /// <summary>
    /// Counts are in 16-bit units, so shifting left by one gives the byte count memmove needs; for
    /// example, 5 units move 10 bytes. memmove permits overlapping ranges. CopyChars below does the
    /// same.
    /// </summary>
    internal static unsafe ushort* wmemmove(ushort* _S1, ushort* _S2, uint _N)
    {
        return (ushort*) memmove(_S1, _S2, _N << 1);
    }

    internal static unsafe ushort* CopyChars(ushort* _First1, ushort* _First2, uint _Count)
    {
        return (ushort*) memmove(_First1, _First2, _Count << 1);
    }

    /// <summary>
    /// 127 shifted left 24 bits is 0x7F000000, and or-ing in 0xFFFFFF gives 0x7FFFFFFF
    /// (2147483647), whatever the argument.
    /// </summary>
    internal static unsafe uint MaxAllocatorSize(bt* _Right)
    {
        return (uint) sbyte.MaxValue << 24 | 16777215U;
    }

    /// <summary>
    /// Same construction with 0xFFFFFE, giving 2147483646, one below MaxAllocatorSize.
    /// </summary>
    internal static unsafe uint MaxSize(bp* _Arg)
    {
        return (uint) sbyte.MaxValue << 24 | 16777214U;
    }

    /// <summary>
    /// Asks qe for _Count units; _Al is unused.
    /// </summary>
    internal static unsafe ushort* AllocateChars(bt* _Al, uint _Count)
    {
        return qe(_Count, 0);
    }

    /// <summary>
    /// Writes _C into _N consecutive units and returns the start; an _N of 0 writes nothing.
    /// FillChars does the same with its arguments ordered start, count, character.
    /// </summary>
    internal static unsafe ushort* wmemset(ushort* _S, ushort _C, uint _N)
    {
        ushort* numPtr;
        numPtr = _S;
        if (0 < _N)
        {
            do
            {
                *numPtr = _C;
                numPtr = (ushort*) ((nint) numPtr + 2);
                --_N;
            } while (_N > 0);
        }
        return _S;
    }

    internal static unsafe ushort* FillChars(ushort* _First, uint _Count, ushort _Ch)
    {
        ushort* _Firsta2;
        var num = _Count;
        _Firsta2 = _First;
        if (0U < _Count)
        {
            do
            {
                *_Firsta2 = _Ch;
                _Firsta2 = (ushort*) ((nint) _Firsta2 + 2);
                --num;
            } while (num > 0U);
        }
        return _First;
    }

    /// <summary>
    /// Writes _Count copies of _Ch starting at unit _Off of the current buffer, which is picked by
    /// capacity as elsewhere. It checks no bounds and updates neither the length nor the
    /// terminator, so the caller must make sure _Off + _Count fits the capacity. A count of 1 takes
    /// a single direct store, and a count of 0 writes nothing.
    /// </summary>
    internal static unsafe void FillAt(bp* _Arg, uint _Off, uint _Count, ushort _Ch)
    {
        ushort* numPtr;
        uint num;
        ushort* _Firsta2;
        if (_Count == 1U)
        {
            ushort* _FirstvalArg2;
            if (8U <= *(uint*) ((void*) ((nint) _Arg + 20)))
                _FirstvalArg2 = *(ushort**) _Arg;
            else
                _FirstvalArg2 = (ushort*) _Arg;
            *(ushort*) ((int) (_Off * 2U) + (nint) _FirstvalArg2) = _Ch;
        }
        else
        {
            if (8U <= *(uint*) ((void*) ((nint) _Arg + 20)))
                _Firsta2 = *(ushort**) _Arg;
            else
                _Firsta2 = (ushort*) _Arg;
            num = _Count;
            numPtr = (ushort*) ((int) (_Off * 2U) + (nint) _Firsta2);
            if (0U < _Count)
            {
                do
                {
                    *numPtr = _Ch;
                    numPtr = (ushort*) ((nint) numPtr + 2);
                    --num;
                } while (num > 0U);
            }
        }
    }

    /// <summary>
    /// Chooses a path by comparing the new size with the length at offset 16. An equal or smaller
    /// size goes to px with uint.MaxValue; a larger size goes to qk with the difference and _Ch.
    /// Example: length 3 and new size 5 call qk with 2.
    /// </summary>
    internal static unsafe void Resize(bp* _Arg, uint _Newsize, ushort _Ch)
    {
        var num = (uint) *(int*) ((nint) _Arg + 16);
        if (_Newsize <= num)
            px(_Arg, _Newsize, uint.MaxValue);
        else
            qk(_Arg, _Newsize - num, _Ch);
    }

    /// <summary>
    /// Same choice as the overload above, but the fill character is always 0.
    /// </summary>
    internal static unsafe void Resize(bp* _Right, uint _Newsize)
    {
        var num = (uint) *(int*) ((nint) _Right + 16);
        if (_Newsize <= num)
            px(_Right, _Newsize, uint.MaxValue);
        else
            qk(_Right, _Newsize - num, (ushort) 0);
    }

    /// <summary>
    /// Counts units up to the first NUL, and _First must not be null. SafeCharLength below adds
    /// that check and returns 0 for null.
    /// </summary>
    internal static unsafe uint CharLength(ushort* _First)
    {
        ushort* numPtr;
        numPtr = _First;
        if ((int) *_First != 0)
        {
            do
            {
                numPtr = (ushort*) ((nint) numPtr + 2);
            } while ((int) *numPtr != 0);
        }
        return (uint) (((nint) numPtr - (nint) _First) >> 1);
    }

    internal static unsafe int SafeCharLength(ushort* pT)
    {
        ushort* bCurrent;
        uint size;
        if (!((nuint) (nint) pT != 0U))
        {
            size = 0U;
        }
        else
        {
            bCurrent = pT;
            if ((int) *pT != 0)
            {
                do
                {
                    bCurrent = (ushort*) ((nint) bCurrent + 2);
                } while ((int) *bCurrent != 0);
            }
            size = (uint) (((nint) bCurrent - (nint) pT) >> 1);
        }
        return (int) size;
    }

    /// <summary>
    /// Sets the recorded length after outside code has written into the buffer. A non-negative
    /// nNewLen is used as given, and a negative one means the buffer is scanned for its first NUL.
    /// Example: the buffer holds "hi" then NUL, recorded length is 10 and nNewLen is -1; the scan
    /// gives 2, and since 2 &lt;= 10, px is called with 2. A count above the recorded length goes
    /// to qk with the difference and fill character 0.
    /// </summary>
    internal static unsafe void ReleaseBuffer(bs* _Right, int nNewLen)
    {
        ushort* _Ptr, _Ptra2;
        int _Count;
        uint _Left;
        if (nNewLen > -1)
            _Count = nNewLen;
        else
        {
            // Capacity of 8 or more means the characters live behind the pointer at offset 0;
            // otherwise they start at the object itself.
            if (8U <= *(uint*) ((void*) ((nint) _Right + 20)))
                _Ptr = *(ushort**) _Right;
            else
                _Ptr = (ushort*) _Right;
            uint num;
            if (!((nuint) (nint) _Ptr != 0U))
            {
                num = 0U;
            }
            else
            {
                _Ptra2 = _Ptr;
                if ((int) *_Ptr != 0)
                {
                    do
                    {
                        _Ptra2 = (ushort*) ((nint) _Ptra2 + 2);
                    } while ((int) *_Ptra2 != 0);
                }
                num = (uint) (((nint) _Ptra2 - (nint) _Ptr) >> 1);
            }
            _Count = (int) num;
        }
        _Left = (uint) *(int*) ((nint) _Right + 16);
        if ((uint) _Count <= _Left)
            px((bp*) _Right, (uint) _Count, uint.MaxValue);
        else
            qk((bp*) _Right, (uint) _Count - _Left, (ushort) 0);
    }

    /// <summary>
    /// Delegates unchanged; nNewLen keeps the same meaning as in ReleaseBuffer.
    /// </summary>
    internal static unsafe void ReleaseBufferWithLength(bs* _Right, int nNewLen)
    {
        ReleaseBuffer(_Right, nNewLen);
    }

    /// <summary>
    /// Loads string resource nId into e. A null hModule is replaced by the cached executable
    /// handle, using the same bit-0 scheme as GetCurrentModuleHandle. Win32 string tables group 16
    /// strings per resource, so the block name is (nId &gt;&gt; 4) + 1 and type 6 is RT_STRING; for
    /// example, nId 35 lives in block 3. The block's byte size halved bounds any string in it,
    /// which sizes the buffer taken from pu. Returns true only when LoadStringW copies at least one
    /// character.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LoadString(bs* e, uint nId, HINSTANCE__* hModule)
    {
        uint num;
        var result = false;
        if (!((nuint) (nint) hModule != 0U))
        {
            if ((jj & 1u) == 0u)
            {
                jj = jj | 1U;
                var succeeded = false;
                try
                {
                    jk = GetModuleHandleW((ushort*) null);
                    succeeded = true;
                }
                finally
                {
                    if (!succeeded)
                        jj = jj & 4294967294U;
                }
            }
            hModule = jk;
        }
        var HRSRC__ = FindResourceW(hModule, (ushort*) (ushort) ((nId >> 4) + 1U), (ushort*) 6);
        if ((nuint) (nint) HRSRC__ == 0U)
            GetLastError();
        else
        {
            num = SizeofResource(hModule, HRSRC__) >> 1;
            if (0U == num)
                GetLastError();
            else
            {
                var ppsz = pu(e, (int) num);
                result = LoadStringW(hModule, nId, ppsz, (int) num) != 0;
                // LoadStringW knows nothing about e's recorded length, so ReleaseBuffer(-1) sets
                // it from the NUL that was written. This step runs even when LoadStringW returned
                // 0.
                ReleaseBuffer(e, -1);
                if (result)
                    return result;
            }
        }
        GetLastError();
        return result;
    }

    /// <summary>
    /// Returns the object to empty: frees the heap block when capacity is 8 or more, then sets
    /// capacity 7, length 0 and a NUL first unit. Offset 20 is reached through a bs* cast but only
    /// ever read and written as a 32-bit integer.
    /// </summary>
    internal static unsafe void Tidy(bs* _Arg)
    {
        var pStr = (bs*) ((nint) _Arg + 20);
        if (8U <= *(uint*) pStr)
            delete(*(void**) _Arg);
        *(int*) pStr = 7;
        *(int*) ((nint) _Arg + 16) = 0;
        *(short*) _Arg = 0;
    }

    /// <summary>
    /// The AssignTrivial overloads return _Left untouched and copy nothing. The ConstructAllocator
    /// and DestroyAllocator helpers below likewise only return or ignore their arguments.
    /// </summary>
    [SpecialName]
    internal static unsafe bt* AssignTrivial(bt* _Left, bt* _Right)
    {
        return _Left;
    }

    internal static unsafe cc* ConstructAllocator(cc* _Al, bt* _Al0)
    {
        return _Al;
    }

    internal static unsafe bt* ConstructAllocator(bt* _Al)
    {
        return _Al;
    }

    /// <summary>
    /// Writes the empty state: capacity 7 (inline storage), length 0 and a terminator at unit 0.
    /// Any earlier heap block is not freed, so this suits only uninitialized memory; Tidy is the
    /// variant that frees.
    /// </summary>
    internal static unsafe bp* ConstructEmpty(bp* _Arg)
    {
        *(int*) ((nint) _Arg + 20) = 7;
        *(int*) ((nint) _Arg + 16) = 0;
        *(short*) _Arg = 0;
        return _Arg;
    }

    internal static unsafe void DestroyAllocator(cc* _Al) { }

    /// <summary>
    /// Frees with delete; the size argument is ignored.
    /// </summary>
    internal static unsafe void DeallocateChars(bt* ppNext1, ushort* _Ptr, uint size)
    {
        delete(_Ptr);
    }

    internal static unsafe void AssignChar(ushort* _Left, ushort* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Stores the new length and writes a NUL at that index; for example, a new size of 4 writes
    /// the terminator at byte 8. Nothing here checks or reallocates, so _Newsize must fit the
    /// capacity.
    /// </summary>
    internal static unsafe void SetLength(bp* _Right, uint _Newsize)
    {
        *(int*) ((nint) _Right + 16) = (int) _Newsize;
        ushort* bCurrent;
        if (8U <= *(uint*) ((void*) ((nint) _Right + 20)))
            bCurrent = *(ushort**) _Right;
        else
            bCurrent = (ushort*) _Right;
        *(short*) ((int) (_Newsize * 2U) + (nint) bCurrent) = 0;
    }

    /// <summary>
    /// Same reset as Tidy(bs*): free the heap block at capacity 8 or more, then capacity 7, length
    /// 0, NUL first unit.
    /// </summary>
    internal static unsafe void Tidy(bp* _Arg)
    {
        if (8U <= *(uint*) ((void*) ((nint) _Arg + 20)))
            delete(*(void**) _Arg);
        *(int*) ((nint) _Arg + 20) = 7;
        *(int*) ((nint) _Arg + 16) = 0;
        *(short*) _Arg = 0;
    }

    internal static unsafe bs* ConstructEmpty(bs* _Arg)
    {
        *(int*) ((nint) _Arg + 20) = 7;
        *(int*) ((nint) _Arg + 16) = 0;
        *(short*) _Arg = 0;
        return _Arg;
    }

    /// <summary>
    /// Calls InitDebugger with two nulls, then copies each NUL-terminated UTF-16 argument into a
    /// string and passes them with iCulture to ReportingServicesForm.ShowReport. A null pointer
    /// becomes an empty string, because new string(char*) returns String.Empty for null. The native
    /// buffers are only read, and the caller keeps owning them.
    /// </summary>
    internal static unsafe void ShowEventsReportImpl(uint iCulture, ushort* sReportingServicesURL, ushort* permissionId, ushort* device_name, ushort* sReportPath, ushort* sWindowTitle)
    {
        InitDebugger((ushort*) null, (ushort*) null);
        Win32ReportsViewer.ReportingServicesForm.ShowReport(iCulture, new string((char*) sReportingServicesURL), new string((char*) permissionId), new string((char*) device_name), new string((char*) sReportPath), new string((char*) sWindowTitle));
    }

    /// <summary>
    /// Casts both objects to bp and lets ssasn do the assignment, returning _Arg.
    /// </summary>
    internal static unsafe bs* SetText(bs* _Arg, bs* pBStr)
    {
        ssasn((bp*) _Arg, (bp*) pBStr);
        return _Arg;
    }

    /// <summary>
    /// Writes the empty state, then hands pi the whole of _Right (offset 0, count uint.MaxValue).
    /// The bs overload below does the same after casting.
    /// </summary>
    [SpecialName]
    internal static unsafe bp* CopyConstruct(bp* _Arg, bp* _Right)
    {
        *(int*) ((nint) _Arg + 20) = 7;
        *(int*) ((nint) _Arg + 16) = 0;
        *(short*) _Arg = 0;
        pi(_Arg, _Right, 0U, uint.MaxValue);
        return _Arg;
    }

    [SpecialName]
    internal static unsafe bs* CopyConstruct(bs* _Arg, bs* _Right)
    {
        *(int*) ((nint) _Arg + 20) = 7;
        *(int*) ((nint) _Arg + 16) = 0;
        *(short*) _Arg = 0;
        pi((bp*) _Arg, (bp*) _Right, 0U, uint.MaxValue);
        return _Arg;
    }

    /// <summary>
    /// Delegates to the runtime's __ExceptionPtrCopy and returns _Left for chaining.
    /// </summary>
    [SpecialName]
    internal static unsafe _Exception_ptr* CopyExceptionPtr(_Exception_ptr* _Left, _Exception_ptr* _Right)
    {
        __ExceptionPtrCopy(_Left, _Right);
        return _Left;
    }

    /// <summary>
    /// Byte-sized characters, so the count goes to memmove without shifting.
    /// </summary>
    internal static unsafe sbyte* CopyBytes(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        return (sbyte*) memmove(_First1, _First2, _Count);
    }

    internal static unsafe void AssignChar(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Zeros both 32-bit words of _Left before rk runs, so rk starts from a cleared object.
    /// </summary>
    [SpecialName]
    internal static unsafe _Iterator_base12* CopyIterator(_Iterator_base12* _Left, _Iterator_base12* _Right)
    {
        *(int*) _Left = 0;
        *(int*) ((nint) _Left + 4) = 0;
        rk(_Left, _Right);
        return _Left;
    }

    internal static unsafe void DestroyIterator(_Iterator_base12* _Arg) { }

    [SpecialName]
    internal static unsafe cx* AssignTrivial(cx* _Left, cx* _Right)
    {
        return _Left;
    }

    /// <summary>
    /// These three destroy helpers cast to exception and run its destructor; they do not free the
    /// memory itself.
    /// </summary>
    internal static unsafe void DestroyRuntimeError(runtime_error* _Arg)
    {
        DestroyException((exception*) _Arg);
    }

    /// <summary>
    /// Copies the facet pointer held in the first word and increments that facet's reference count,
    /// so both locale objects hold a reference to it.
    /// </summary>
    [SpecialName]
    internal static unsafe locale* AssignLocale(locale* _Left, locale* _Right)
    {
        var num = *(int*) _Right;
        *(int*) _Left = num;
        IncrementFacetRef((locale.facet*) num);
        return _Left;
    }

    internal static unsafe void DestroySystemError(system_error* _Arg)
    {
        DestroyException((exception*) _Arg);
    }

    internal static unsafe void DestroyFailure(ios_base.failure* _Arg)
    {
        DestroyException((exception*) _Arg);
    }

    /// <summary>
    /// In COM a negative HRESULT signals failure, so only those codes reach _com_issue_error; S_OK,
    /// S_FALSE and other non-negative codes pass through.
    /// </summary>
    internal static void CheckHResult(int hr)
    {
        if (hr < 0)
            _com_issue_error(hr);
    }

    /// <summary>
    /// Shares _Right's data block: it copies the pointer and atomically increments the reference
    /// count at byte offset 8 of that block, skipping a null pointer. AddRefBstr performs the same
    /// increment on its own.
    /// </summary>
    [SpecialName]
    internal static unsafe _bstr_t* AssignBstr(_bstr_t* _Left, _bstr_t* _Right)
    {
        var data = *(int*) _Right;
        *(int*) _Left = data;
        if (data != 0)
            InterlockedIncrement((int*) ((nint) data + 8));
        return _Left;
    }

    internal static unsafe void AddRefBstr(_bstr_t* _Arg)
    {
        var data = (uint) *(int*) _Arg;
        if (data != 0U)
            InterlockedIncrement((int*) ((nint) data + 8));
    }

    /// <summary>
    /// Increments the count at offset 8 and returns the value read back afterwards, which may
    /// already include increments made by other threads.
    /// </summary>
    internal static unsafe uint AddRefData(_bstr_t.Data_t* _Arg)
    {
        var pcRef = (_bstr_t.Data_t*) ((nint) _Arg + 8);
        InterlockedIncrement((int*) pcRef);
        return (uint) *(int*) pcRef;
    }

    /// <summary>
    /// VariantInit runs first so VariantCopy sees a valid empty destination; a failure HRESULT from
    /// the copy goes to _com_issue_error.
    /// </summary>
    [SpecialName]
    internal static unsafe _variant_t* CopyVariant(_variant_t* _Arg, _variant_t* varSrc)
    {
        VariantInit((tagVARIANT*) _Arg);
        var hr = VariantCopy((tagVARIANT*) _Arg, (tagVARIANT*) varSrc);
        if (hr < 0)
            _com_issue_error(hr);
        return _Arg;
    }

    /// <summary>
    /// Copies three fields: the double at offset 0, a 16-bit value at 8 and a 32-bit value at 12.
    /// Bytes 10 and 11 are not copied.
    /// </summary>
    [SpecialName]
    internal static unsafe S3K.CS3KDateTime* CopyDateTime(S3K.CS3KDateTime* _Arg, S3K.CS3KDateTime* dateSrc)
    {
        *(double*) _Arg = *(double*) dateSrc;
        *(ushort*) ((nint) _Arg + 8) = *(ushort*) ((nint) dateSrc + 8);
        *(int*) ((nint) _Arg + 12) = *(int*) ((nint) dateSrc + 12);
        return _Arg;
    }

    /// <summary>
    /// Copies the double at offset 0 and the 32-bit value at offset 8.
    /// </summary>
    [SpecialName]
    internal static unsafe CS3KDateTimeSpan* CopyDateTimeSpan(CS3KDateTimeSpan* _Arg, CS3KDateTimeSpan* dateSpanSrc)
    {
        *(double*) _Arg = *(double*) dateSpanSrc;
        *(int*) ((nint) _Arg + 8) = *(int*) ((nint) dateSpanSrc + 8);
        return _Arg;
    }

    /// <summary>
    /// Byte-character counterpart of Tidy: heap storage starts at capacity 16, so capacity 15 marks
    /// empty inline storage, and the terminator is a single byte.
    /// </summary>
    internal static unsafe void Tidy(cy* _Arg)
    {
        if (16U <= *(uint*) ((void*) ((nint) _Arg + 20)))
            delete(*(void**) _Arg);
        *(int*) ((nint) _Arg + 20) = 15;
        *(int*) ((nint) _Arg + 16) = 0;
        *(sbyte*) _Arg = 0;
    }

    /// <summary>
    /// Length at offset 16, counted in single-byte characters.
    /// </summary>
    internal static unsafe uint GetLength(cy* _Arg)
    {
        return (uint) *(int*) ((nint) _Arg + 16);
    }

    /// <summary>
    /// Writes the byte-character empty state (capacity 15), then hands sm the whole of _Right.
    /// </summary>
    [SpecialName]
    internal static unsafe cy* CopyConstruct(cy* _Arg, cy* _Right)
    {
        *(int*) ((nint) _Arg + 20) = 15;
        *(int*) ((nint) _Arg + 16) = 0;
        *(sbyte*) _Arg = 0;
        sm(_Arg, _Right, 0U, uint.MaxValue);
        return _Arg;
    }

    internal static unsafe fe* ConstructAllocator(fe* _Arg, ey* _Al)
    {
        return _Arg;
    }

    internal static unsafe void DestroyAllocator(fe* _Arg) { }

    [SpecialName]
    internal static unsafe ey* AssignTrivial(ey* _Left, ey* _Right)
    {
        return _Left;
    }

    [SpecialName]
    internal static unsafe fa* AssignTrivial(fa* _Left, fa* _Right)
    {
        return _Left;
    }

    /// <summary>
    /// Returns 0xFFFFFFFE, one below MaxAllocatorSize(ey*), whatever the argument.
    /// </summary>
    internal static unsafe uint MaxSize(cy* _Right)
    {
        return 4294967294U;
    }

    internal static unsafe void DeallocateBytes(ey* _Left, sbyte* _Ptr, uint _Count)
    {
        delete(_Ptr);
    }

    internal static unsafe uint MaxAllocatorSize(ey* _Right)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// uint.MaxValue marks "no reason recorded", and any other value counts as known.
    /// IsVcclritReasonKnown applies the same test to __native_vcclrit_reason.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainReasonKnown()
    {
        int num;
        if (__native_dllmain_reason == uint.MaxValue)
            num = 0;
        else
            num = 1;
        return (byte) num != 0;
    }

    /// <summary>
    /// 1 and 0 are the Win32 DLL_PROCESS_ATTACH and DLL_PROCESS_DETACH codes, which IsProcessAttach
    /// and IsProcessDetach test for.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessAttach()
    {
        return (byte) (__native_dllmain_reason == 1U ? 1 : 0) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessDetach()
    {
        return (byte) (__native_dllmain_reason == 0U ? 1 : 0) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsVcclritReasonKnown()
    {
        int num;
        if (__native_vcclrit_reason == uint.MaxValue)
            num = 0;
        else
            num = 1;
        return (byte) num != 0;
    }

    /// <summary>
    /// True when no DllMain reason is recorded, or when a vcclrit reason is recorded. Otherwise it
    /// is true only if the DllMain reason is neither attach (1) nor detach (0). Example: DllMain
    /// reason 1 with no vcclrit reason gives false, while reason 2 gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSafeToInitialize()
    {
        int num;
        if (__native_dllmain_reason == uint.MaxValue)
            num = 0;
        else
            num = 1;
        if ((byte) num == 0)
            return true;
        int num2;
        if (__native_vcclrit_reason == uint.MaxValue)
            num2 = 0;
        else
            num2 = 1;
        if ((byte) num2 != 0)
            return true;
        int num3;
        if ((byte) (__native_dllmain_reason == 1U ? 1 : 0) == 0 &&
            (byte) (__native_dllmain_reason == 0U ? 1 : 0) == 0)
            num3 = 1;
        else
            num3 = 0;
        return (byte) num3 != 0;
    }

    /// <summary>
    /// Keeps both the first failure and the one raised while cleaning up after it, so neither is
    /// lost.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException(
            "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n",
            innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds the handler to the module uninitializer; RegisterForDomainUnload passes DomainUnload
    /// here.
    /// </summary>
    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reads the native GUID layout: a 32-bit value at offset 0, 16-bit values at 4 and 6, then
    /// single bytes at 8 through 15, in the order the Guid constructor takes them.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Guid ToGuid(_GUID* guid)
    {
        var guid1 = new Guid((uint) *(int*) guid, *(ushort*) ((nint) guid + 4), *(ushort*) ((nint) guid + 6),
            *(byte*) ((nint) guid + 8), *(byte*) ((nint) guid + 9), *(byte*) ((nint) guid + 10),
            *(byte*) ((nint) guid + 11), *(byte*) ((nint) guid + 12), *(byte*) ((nint) guid + 13),
            *(byte*) ((nint) guid + 14), *(byte*) ((nint) guid + 15));
        return guid1;
    }

    /// <summary>
    /// Ignores cookie and returns 0.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when tq() holds and of is false, or when tr() holds, oh is false and
    /// __native_startup_state is 0. &amp;&amp; binds tighter than ||, so the two groups are tested
    /// separately.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldInitializeNative()
    {
        int num;
        if (tq() && !of || tr() && !oh && (int) __native_startup_state == 0)
            num = 1;
        else
            num = 0;
        return (byte) num != 0;
    }

    /// <summary>
    /// Returns og as it stands.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDomainInitialized()
    {
        return og;
    }

    /// <summary>
    /// Each Reset helper writes zero or default into a single static and touches nothing else.
    /// </summary>
    internal static void ResetInitialized()
    {
        initialized = 0;
    }

    internal static void ResetUninitialized()
    {
        uninitialized = 0;
    }

    internal static void ResetIsDefaultDomain()
    {
        isDefaultDomain = false;
    }

    internal static void ResetPerProcessProgress()
    {
        perProcessProgress = default(Progress.State);
    }

    internal static void ResetNativeProgress()
    {
        nativeProgress = default(Progress.State);
    }

    internal static void ResetPerAppDomainProgress()
    {
        perAppDomainProgress = default(Progress.State);
    }

    internal static void ResetVtablesProgress()
    {
        vtablesProgress = default(Progress.State);
    }

    /// <summary>
    /// Stores this failure message in the module's GC root before calling tu, so GetGcRootTarget
    /// can later return it.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void InitializeDefaultDomain(LanguageSupport* pModule)
    {
        SetGcRootTarget((iv*) pModule, ("The C++ module failed to load while attempting to initialize the default appdomain.\n"));
        tu();
    }

    /// <summary>
    /// Replaces the stored failure message, then registers DomainUnload with the module
    /// uninitializer.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void RegisterForDomainUnload(LanguageSupport* pModule)
    {
        SetGcRootTarget((iv*) pModule, ("The C++ module failed to load during registration for the unload events.\n"));
        RegisterModuleUninitializer(DomainUnload);
    }

    /// <summary>
    /// Runs _app_exit_callback for the current domain.
    /// </summary>
    [SecurityCritical]
    internal static void UninitializeAppDomain()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback first, then clears of. _cexit and the startup-state reset happen only
    /// when os is set, after which os is cleared. oh is cleared in either case, and the function
    /// returns 0 with cookie unused.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int NativeExitCallback(void* cookie)
    {
        _exit_callback();
        of = false;
        if (os)
        {
            _cexit();
            __native_startup_state = default(__enative_startup_state);
            os = false;
        }
        oh = false;
        return 0;
    }

    /// <summary>
    /// Runs the teardown once: initialized must be nonzero, and Interlocked.Exchange lets only the
    /// caller that finds uninitialized at 0 continue. It decrements oi and calls
    /// UninitializeAppDomain, and then calls ul only when the count reached 0.
    /// </summary>
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void DomainUnload(object source, EventArgs arguments)
    {
        if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
        {
            var lastDomain = Interlocked.Decrement(ref oi) == 0;
            UninitializeAppDomain();
            if (lastDomain)
                ul();
        }
    }

    /// <summary>
    /// Undoes Initialize's increment of oi, in the same order DomainUnload uses. Anything thrown
    /// here is wrapped together with innerException in ModuleLoadExceptionHandlerException, so the
    /// first failure is kept.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void Cleanup(LanguageSupport* _this, Exception innerException)
    {
        try
        {
            var num = Interlocked.Decrement(ref oi) == 0;
            UninitializeAppDomain();
            if (num)
                ul();
        }
        catch (Exception ex)
        {
            ThrowNestedModuleLoadException(innerException, ex);
        }
    }

    [SecurityCritical]
    internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* pModule)
    {
        ConstructGcRoot((iv*) pModule);
        return pModule;
    }

    [SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(LanguageSupport* pModule)
    {
        DestroyGcRoot((iv*) pModule);
    }

    /// <summary>
    /// Stores a general failure message in the GC root, increments oi, then calls ui. The increment
    /// and the flag are set in the finally of an empty try, which a thread abort does not
    /// interrupt, so the flag always matches whether oi changed. On failure, Cleanup runs only if
    /// the increment happened. The root's current text, possibly replaced by later SetGcRootTarget
    /// calls, then becomes the ModuleLoadException message.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void Initialize(LanguageSupport* pModule)
    {
        var refCountIncremented = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetGcRootTarget((iv*) pModule, ("The C++ module failed to load.\n"));
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref oi);
                refCountIncremented = true;
            }
            ui(pModule);
        }
        catch (Exception ex)
        {
            if (refCountIncremented)
                Cleanup(pModule, ex);
            ThrowModuleLoadException(GetGcRootTarget((iv*) pModule), ex);
        }
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores its value as a 32-bit int in the first
    /// field. The other GcRoot helpers rebuild the handle from that int.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe iv* ConstructGcRoot(iv* _this)
    {
        var ptr = (nint) GCHandle.Alloc(null);
        *(int*) _this = (int) ptr;
        return _this;
    }

    /// <summary>
    /// Frees the handle and zeros the field, so the GcRoot helpers that rebuild the handle must not
    /// run on this object afterwards.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void DestroyGcRoot(iv* _this)
    {
        var handle = new IntPtr(*(int*) _this);
        var gcHandle = (GCHandle) handle;
        gcHandle.Free();
        *(int*) _this = 0;
    }

    /// <summary>
    /// Replaces the handle's target; the string stays reachable until it is replaced or the handle
    /// is freed.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe iv* SetGcRootTarget(iv* _this, string s)
    {
        var handle = new IntPtr(*(int*) _this);
        var gcHandle = (GCHandle) handle;
        gcHandle.Target = s;
        return _this;
    }

    [SecuritySafeCritical]
    internal static unsafe string GetGcRootTarget(iv* _this)
    {
        var handle = new IntPtr(*(int*) _this);
        var gcHandle = (GCHandle) handle;
        return (string) gcHandle.Target;
    }

    /// <summary>
    /// Returns the GCHandle boxed as a ValueType, or null when lockHandle is null.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ValueType GetLockHandle()
    {
        if (lockHandle != null)
        {
            var ptr = new IntPtr(lockHandle);
            return (ValueType) GCHandle.FromIntPtr(ptr);
        }
        return null;
    }

    /// <summary>
    /// Clears lockHandle, then passes the object on to uy.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void SetLockObject(object value)
    {
        lockHandle = null;
        uy(value);
    }

    /// <summary>
    /// True when uz returns a non-null object.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockCreated()
    {
        int num;
        if (uz() == null)
            num = 0;
        else
            num = 1;
        return (byte) num != 0;
    }

    /// <summary>
    /// Creates the lock object on first use and restarts the count at 0 before incrementing, so the
    /// first caller leaves it at 1.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AddLockRef()
    {
        if (!IsLockCreated())
        {
            SetLockObject(new object());
            lockRefCount = 0;
        }
        lockRefCount = lockRefCount + 1;
    }

    /// <summary>
    /// Each call must match an earlier AddLockRef; when the count reaches 0, va runs.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLockRef()
    {
        lockRefCount -= 1;
        if (lockRefCount == 0)
            va();
    }

    /// <summary>
    /// Monitor.Enter on whatever uz returns; Monitor throws ArgumentNullException if that is null.
    /// Each EnterLock needs an ExitLock on the same thread, or Monitor.Exit throws
    /// SynchronizationLockException.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        Monitor.Enter(uz());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(uz());
    }

    /// <summary>
    /// Enters only when the lock object exists and reports whether it did, so a false result means
    /// no TryExitLock is owed.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        var result = false;
        if (IsLockCreated())
        {
            EnterLock();
            result = true;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        var result = false;
        if (IsLockCreated())
        {
            ExitLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Takes a lock reference, creating the object if needed, and reports whether the object now
    /// exists. UninitializeLock below gives one reference back.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockRef();
        return IsLockCreated();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void UninitializeLock()
    {
        ReleaseLockRef();
    }

    /// <summary>
    /// Appends func to an exit list whose slot count and encoded begin and end pointers are passed
    /// by address. Returns 0 once func is stored. Returns -1 for a null func, when no lock object
    /// exists, or when the list cannot grow. The list lives in HGlobal memory, so growth goes
    /// through Marshal.ReAllocHGlobal and the new block's address replaces the old one.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func,
        uint* __pexit_list_size, void*** __ponexitend_e,
        void*** __ponexitbegin_e)
    {
        var acquireLock = true;
        delegate*<void> registered = null;
        if (func == null)
            return -1;
        // The whole update runs while holding the lock, and only when TryEnterLock actually
        // entered it.
        if (TryEnterLock() == acquireLock)
        {
            try
            {
                try
                {
                    var ponexitbegin_e = (void**) DecodePointer(*__ponexitbegin_e);
                    var ponexitend_e = (void**) DecodePointer(*__ponexitend_e);
                    // usedBytes divided by the pointer size is the number of stored entries; the
                    // list is full when that count exceeds size - 1, that is, when it reaches
                    // size.
                    var usedBytes = (int) ((nint) ponexitend_e - (nint) ponexitbegin_e);
                    if (*__pexit_list_size - 1 < (uint) usedBytes / (uint) sizeof(void*))
                    {
                        try
                        {
                            var currentBytes = *__pexit_list_size * (uint) sizeof(void*);
                            // Grows by the current size, capped at 512 entries: 32 slots become
                            // 64, and 600 slots become 1112, since the growth is capped at 512.
                            var growBytes = currentBytes < 512U * (uint) sizeof(void*) ? currentBytes : 512U * (uint) sizeof(void*);
                            var newBlock = Marshal.ReAllocHGlobal(new IntPtr(ponexitbegin_e), new IntPtr((int) (currentBytes + growBytes)));
                            ponexitend_e = (void**) ((nint) newBlock.ToPointer() + usedBytes);
                            ponexitbegin_e = (void**) newBlock.ToPointer();
                            var count = *__pexit_list_size;
                            *__pexit_list_size = count + (512U < count ? 512U : count);
                        }
                        catch (OutOfMemoryException)
                        {
                            // If that reallocation runs out of memory, a second attempt asks for
                            // only two more slots, and the end pointer is moved by the same offset
                            // as the block. If this also throws, the outer catch swallows it, and
                            // the function returns -1 with the stored pointers unchanged.
                            var newBlock = Marshal.ReAllocHGlobal(new IntPtr(ponexitbegin_e), new IntPtr((int) (*__pexit_list_size * (uint) sizeof(void*) + 2 * (uint) sizeof(void*))));
                            ponexitend_e = (void**) ((nint) newBlock.ToPointer() - (nint) ponexitbegin_e + (nint) ponexitend_e);
                            ponexitbegin_e = (void**) newBlock.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 2;
                        }
                    }
                    *ponexitend_e = (void*) func;
                    // After func goes into the next free slot, the end pointer advances by one
                    // pointer. Both pointers are re-encoded and written back only after the store
                    // succeeds.
                    ponexitend_e = (void**) ((nint) ponexitend_e + sizeof(void*));
                    registered = func;
                    *__ponexitbegin_e = (void**) EncodePointer(ponexitbegin_e);
                    *__ponexitend_e = (void**) EncodePointer(ponexitend_e);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                // Releases the lock whether or not the append succeeded.
                TryExitLock();
            }
        }
        return registered != null ? 0 : -1;
    }

    /// <summary>
    /// Takes a lock reference, allocates 32 pointer slots, stores the encoded address in both ox
    /// and oy so begin equals end, and sets ow to 32. Returns 1 on success, or 0 if the lock object
    /// is missing, in which case nothing is allocated.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        bool flag = true;
        var result = 0;
        if (InitializeLock() == flag)
        {
            var intPtr = Marshal.AllocHGlobal(32 * sizeof(void*));
            ox = (void**) EncodePointer(intPtr.ToPointer());
            oy = ox;
            ow = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Fills the app-domain exit-list fields the same way. Unlike _initatexit_m, it returns 1 even
    /// when the lock object is missing, and then leaves those fields untouched.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        var flag = true;
        if (InitializeLock() == flag)
        {
            var intPtr = Marshal.AllocHGlobal(32 * sizeof(void*));
            __onexitbegin_app_domain = (void**) EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    /// <summary>
    /// Handle of the module that contains the ThisModule type.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the argument's pointer value as a metadata method token: it is cast to int, resolved
    /// in this module, and the method's native entry point is returned as a function pointer.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        var functionPointer = GetThisModuleHandle().ResolveMethodHandle((int) methodToken).GetFunctionPointer();
        return (delegate*<void*>) functionPointer.ToPointer();
    }
}
