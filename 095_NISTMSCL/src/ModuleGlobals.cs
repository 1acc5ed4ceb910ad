/*
 * Holds module-wide state, native imports and helpers for a mixed managed/native module. It turns
 * a managed auxiliary-data object into a native record written at fixed byte offsets, frees that
 * record, and copies some of its fields into a native spectrum record. It also runs module load
 * and unload. InitializeModule counts the app domain and runs the core start-up. On failure it
 * undoes the count through Cleanup and throws a ModuleLoadException carrying the message last
 * stored in the LanguageSupport handle. Unload events reach OnDomainUnload, which calls
 * UninitializeNative only for the last domain. A shared-state reference count decides whether the
 * exit-callback lists get a buffer.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementationDetails;

internal partial class ModuleGlobals
{
    /// <summary>
    /// Set to 1 with Interlocked.Exchange in OnDomainUnload, so that handler's body runs at most
    /// once until ResetUnloadStarted sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int unloadStarted;

    [FixedAddressValueType]
    internal static Progress.State vtablesProgress;

    [FixedAddressValueType]
    internal static bool entered;

    [FixedAddressValueType]
    internal static Progress.State nativeProgress;

    /// <summary>
    /// While this is 0, OnDomainUnload returns without doing anything.
    /// </summary>
    [FixedAddressValueType]
    internal static int cleanupRegistered;

    [FixedAddressValueType]
    internal static Progress.State perProcessProgress;

    [FixedAddressValueType]
    internal static Progress.State perAppDomainProgress;

    /// <summary>
    /// Capacity of the per-app-domain exit list, in entries; _initatexit_app_domain sets it to 32
    /// for a 128-byte buffer.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Start of the per-app-domain exit list, held in EncodePointer form; begin equal to end means
    /// the list is empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value for the shared state; null means no handle has been stored.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* sharedStateHandle;

    /// <summary>
    /// Number of current AcquireSharedState holders; the shared state is released when it drops
    /// back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int refCount;

    /// <summary>
    /// Windows API pair with EncodePointer; the exit-list pointers below are stored encoded and
    /// need this call before use.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer"), SuppressUnmanagedCodeSecurity, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical]
    public static extern unsafe void* DecodePointer(void* Ptr);

    [DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical]
    public static extern unsafe void* _encoded_null();

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer"), SuppressUnmanagedCodeSecurity, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical]
    public static extern unsafe void* EncodePointer(void* Ptr);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern ushort towlower(ushort p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int iswalpha(ushort p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void nistms_search_CLI(NISTMSCL.tagNISTMS_SEARCH_TYPE p0, NISTMSCL.tagNISTMS_IO* p1);

    /// <summary>
    /// Returns a zero-filled block; nistms_dim_CLI uses it for empty string buffers and for the
    /// 8148-byte stdata block.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* calloc(uint p0, uint p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* malloc(uint p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int NISTMS_F32_DEC_PLACES(uint p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern uint NISTMS_DBL_TO_F32(double p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern double NISTMS_F32_TO_DBL(uint p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int GETLIBRARYTYPE(sbyte* p0, int p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetNumberOfEntries(sbyte* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CreateUserLibrary(sbyte* p0, sbyte* p1);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int IsValidCodePage(uint p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void free(void* p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* memchr(void* p0, int p1, uint p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int fclose(_iobuf* p0);

    [MethodImpl(MethodImplOptions.Unmanaged), DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int strtol(sbyte* p0, sbyte** p1, int p2);

    [MethodImpl(MethodImplOptions.Unmanaged), DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity]
    internal static extern int isdigit(int p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int isspace(int p0);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged), DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal static extern unsafe sbyte* fgets(sbyte* p0, int p1, _iobuf* p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int fopen_s(_iobuf** p0, sbyte* p1, sbyte* p2);

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int newsearch_CLI(tagMS_QUERY* p0, tagSEARCH_TYPE p1);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _amsg_exit(int p0);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void __security_init_cookie();

    [DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Sleep(uint p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _cexit();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// Fills the native aux-data record at paux_data from saux_data and returns an OR of the status
    /// codes from the nested copy helpers. Pointers and lengths are written as 32-bit ints at fixed
    /// offsets. The seven buffers allocated here are the ones nistms_clear_dim_CLI later frees.
    /// </summary>
    internal static unsafe int nistms_dim_CLI(NISTMSCL.tagNISTMS_AUX_DATA* paux_data, NISTMSCL.AUX_DATA saux_data)
    {
        // Stays 0 unless rep_locs, riData or stdata are copied. The rep_locs copy assigns its
        // status, and the later copies OR theirs in.
        var result = 0;
        void* stdata;
        int textLength;
        NISTMSCL.RI_DATA riData;
        int referencesLength;
        int repLocCount;
        int storedRepLocCount;
        int[] repLocs;
        int synonymsLength;
        // Contributor pointer goes at offset 564 and its length at 568. CopyStringToNewBuffer
        // stores the buffer pointer through its first argument and returns the length.
        if (saux_data.contributor != null)
        {
            *(int*)((byte*)paux_data + 568) = CopyStringToNewBuffer((sbyte**)((byte*)paux_data + 564), saux_data.contributor_len, saux_data.contributor, 0, 1);
        }
        else
        {
            // With no string but a positive length, a zero-filled buffer of that length is
            // reserved. A length of zero or less leaves both fields as they were.
            var contributorLength = saux_data.contributor_len;
            if (contributorLength > 0)
            {
                *(int*)((byte*)paux_data + 564) = (int)calloc((uint)contributorLength, 1u);
                *(int*)((byte*)paux_data + 568) = saux_data.contributor_len;
            }
        }
        // Unlike contributor, this copy passes 1 as the fourth argument. The synonym count goes at
        // 580, next to the pointer (572) and length (576).
        if (saux_data.synonyms != null)
        {
            *(int*)((byte*)paux_data + 576) = CopyStringToNewBuffer((sbyte**)((byte*)paux_data + 572), saux_data.synonyms_len, saux_data.synonyms, 1, 1);
            *(int*)((byte*)paux_data + 580) = saux_data.num_synonyms;
        }
        else
        {
            synonymsLength = saux_data.synonyms_len;
            if (synonymsLength > 0)
            {
                *(int*)((byte*)paux_data + 572) = (int)calloc((uint)synonymsLength, 1u);
                *(int*)((byte*)paux_data + 576) = saux_data.synonyms_len;
            }
        }
        if (saux_data.name != null)
        {
            // The name is copied into a 512-byte inline array starting at 28, so it ends at 540,
            // where the formula starts.
            CopyStringToBuffer((sbyte*)((byte*)paux_data + 28), 512, saux_data.name, 1, 1);
        }
        if (saux_data.formula != null)
        {
            // The formula takes 24 bytes from 540 to 564, which is where the contributor pointer
            // begins.
            CopyStringToBuffer((sbyte*)((byte*)paux_data + 540), 24, saux_data.formula, 0, 1);
        }
        // The whole managed array is copied to a new buffer whose pointer goes at 588. The stored
        // count at 584 is clamped to the array length.
        repLocs = saux_data.rep_locs;
        if (repLocs != null)
        {
            result = CopyIntArrayToNewBuffer((int**)((byte*)paux_data + 588), repLocs);
            repLocCount = saux_data.num_rep_locs;
            // Example: num_rep_locs 10 with a 6-element array stores 6; num_rep_locs 4 with the
            // same array stores 4.
            if (repLocCount < saux_data.rep_locs.GetLength(0))
            {
                storedRepLocCount = repLocCount;
            }
            else
            {
                storedRepLocCount = saux_data.rep_locs.GetLength(0);
            }
            *(int*)((byte*)paux_data + 584) = storedRepLocCount;
        }
        *(int*)((byte*)paux_data + 12) = saux_data.casno;
        *(int*)((byte*)paux_data + 8) = (int)saux_data.ident;
        *(int*)((byte*)paux_data + 20) = (int)saux_data.mw;
        *(int*)((byte*)paux_data + 24) = saux_data.other_dbs;
        *(int*)paux_data = saux_data.spec_loc;
        *(int*)((byte*)paux_data + 16) = saux_data.specno;
        *(int*)((byte*)paux_data + 4) = saux_data.stru_loc;
        // The scalar fields above fill offsets 0 to 24, ahead of the name at 28. References follow
        // the same string rule, with the pointer at 592 and the length at 596.
        if (saux_data.references != null)
        {
            *(int*)((byte*)paux_data + 596) = CopyStringToNewBuffer((sbyte**)((byte*)paux_data + 592), saux_data.references_len, saux_data.references, 0, 1);
        }
        else
        {
            referencesLength = saux_data.references_len;
            if (referencesLength > 0)
            {
                *(int*)((byte*)paux_data + 592) = (int)calloc((uint)referencesLength, 1u);
                *(int*)((byte*)paux_data + 596) = saux_data.references_len;
            }
        }
        *(int*)((byte*)paux_data + 600) = saux_data.num_references;
        *(int*)((byte*)paux_data + 604) = (int)saux_data.exact_mw;
        *(int*)((byte*)paux_data + 608) = (int)saux_data.spec_flags;
        *(byte*)((byte*)paux_data + 612) = saux_data.instr_type;
        *(sbyte*)((byte*)paux_data + 613) = saux_data.charge;
        // instr_type and charge are single bytes at 612 and 613. So from here on the fields sit at
        // 614, 618, 622, 626 and 630, which are not multiples of four.
        riData = saux_data.riData;
        if (riData != null)
        {
            result = result | CopyRiDataToNative((NISTMSCL.tagNISTMS_RI_DATA**)((byte*)paux_data + 614), riData);
        }
        // The pointer at 618 is written even if calloc returned null, and Cli2Stdata runs only on
        // a non-null block.
        if (saux_data.stdata2 != null)
        {
            stdata = calloc(1u, 8148u);
            *(int*)((byte*)paux_data + 618) = (int)stdata;
            if (stdata != null)
            {
                result = result | NISTMSCL.SEARCH_IO.Cli2Stdata((NISTMSCL.tagNISTMS_STDATA*)stdata, saux_data.stdata2);
            }
        }
        // The text buffer pointer goes at 622 and its length at 626, using the same string rule as
        // contributor; text_flags follows at 630.
        if (saux_data.text != null)
        {
            *(int*)((byte*)paux_data + 626) = CopyStringToNewBuffer((sbyte**)((byte*)paux_data + 622), saux_data.text_len, saux_data.text, 0, 1);
        }
        else
        {
            textLength = saux_data.text_len;
            if (textLength > 0)
            {
                *(int*)((byte*)paux_data + 622) = (int)calloc((uint)textLength, 1u);
                *(int*)((byte*)paux_data + 626) = saux_data.text_len;
            }
        }
        *(int*)((byte*)paux_data + 630) = saux_data.text_flags;
        return result;
    }

    /// <summary>
    /// Frees every non-null buffer owned by the record, zeroing each field, then frees the record
    /// itself and nulls the caller's pointer. A second call on the same pointer therefore does
    /// nothing. The record itself must come from the C heap, since it is released with free.
    /// </summary>
    internal static unsafe void nistms_clear_dim_CLI(NISTMSCL.tagNISTMS_AUX_DATA** ppaux_data)
    {
        // A null record skips all work.
        var pitem = *ppaux_data;
        if (pitem != null)
        {
            var contributor = *((int*)((byte*)pitem + 564));
            if (contributor != 0)
            {
                free((void*)contributor);
                *(int*)((byte*)pitem + 564) = 0;
            }
            var synonyms = *((int*)((byte*)pitem + 572));
            if (synonyms != 0)
            {
                free((void*)synonyms);
                *(int*)((byte*)pitem + 572) = 0;
            }
            var repLocs = *((int*)((byte*)pitem + 588));
            if (repLocs != 0)
            {
                free((void*)repLocs);
                *(int*)((byte*)pitem + 588) = 0;
            }
            var references = *((int*)((byte*)pitem + 592));
            if (references != 0)
            {
                free((void*)references);
                *(int*)((byte*)pitem + 592) = 0;
            }
            var stdata = *((int*)((byte*)pitem + 618));
            if (stdata != 0)
            {
                free((void*)stdata);
                *(int*)((byte*)pitem + 618) = 0;
            }
            var riData = *((int*)((byte*)pitem + 614));
            if (riData != 0)
            {
                free((void*)riData);
                *(int*)((byte*)pitem + 614) = 0;
            }
            var text = *((int*)((byte*)pitem + 622));
            if (text != 0)
            {
                free((void*)text);
                *(int*)((byte*)pitem + 622) = 0;
            }
            // The owned buffers are released first because their pointers live inside this block.
            free(*ppaux_data);
            *ppaux_data = null;
        }
    }

    /// <summary>
    /// Copies selected aux-data and library-spectrum fields into the native spectrum record.
    /// Nothing is written unless both sp and libms are non-null; aux_data is optional.
    /// </summary>
    internal static unsafe void sp_set_CLI(tagSPECTRUM* sp, NISTMSCL.tagNISTMS_MASS_SPECTRUM* libms, NISTMSCL.tagNISTMS_AUX_DATA* aux_data)
    {
        if (sp != null && libms != null)
        {
            if (aux_data != null)
            {
                // Only the synonyms pointer and its length are copied, so sp and aux_data then
                // point at the same buffer.
                var synonyms = *((int*)((byte*)aux_data + 572));
                if (synonyms != 0)
                {
                    *(int*)((byte*)sp + 6980) = synonyms;
                    *(int*)((byte*)sp + 6984) = *((int*)((byte*)aux_data + 576));
                }
                // The rep-loc count is copied only when the rep-loc buffer exists and the count is
                // non-zero.
                if (*((int*)((byte*)aux_data + 588)) != 0)
                {
                    var repLocCount = *((int*)((byte*)aux_data + 584));
                    if (repLocCount != 0)
                    {
                        *(int*)((byte*)sp + 7052) = repLocCount;
                    }
                }
                // Sets a flag of 1 in sp when aux_data has both a contributor buffer and a
                // non-zero contributor length.
                if (*((int*)((byte*)aux_data + 564)) != 0 && *((int*)((byte*)aux_data + 568)) != 0)
                {
                    *(int*)((byte*)sp + 7056) = 1;
                }
            }
            *(int*)((byte*)sp + 17276) = *((int*)((byte*)libms + 6412));
            *(int*)((byte*)sp + 17280) = *((int*)((byte*)libms + 6416));
            *(int*)((byte*)sp + 17268) = *((int*)((byte*)libms + 6420));
            *(int*)((byte*)sp + 17272) = *((int*)((byte*)libms + 6424));
            // The libms ints above are swapped in pairs: 6412 and 6416 go to 17276 and 17280,
            // while 6420 and 6424 go to 17268 and 17272. The references buffer is shared by
            // pointer, and 17304 is cleared.
            if (aux_data != null)
            {
                *(int*)((byte*)sp + 17296) = *((int*)((byte*)aux_data + 592));
                *(int*)((byte*)sp + 17300) = *((int*)((byte*)aux_data + 596));
                *(int*)((byte*)sp + 17304) = 0;
            }
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSafeToRunManagedCode()
    {
        // Returns false only when the DllMain reason is 0 or 1 (process detach or attach) and
        // __native_vcclrit_reason still holds uint.MaxValue. An unset DllMain reason of
        // uint.MaxValue counts as safe.
        return __native_dllmain_reason == uint.MaxValue || __native_vcclrit_reason != uint.MaxValue || (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u);
    }

    /// <summary>
    /// Keeps both the exception that started the failed load and the one raised while cleaning up
    /// after it.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [SecuritySafeCritical]
    internal static unsafe System.Guid ConvertToManagedGuid(_GUID* guid)
    {
        // Reads the 16 native bytes in place: a uint at 0, two ushorts at 4 and 6, and eight
        // single bytes at 8 to 15.
        var managedGuid = new System.Guid(unchecked((uint)(*((int*)guid))), *((ushort*)((byte*)guid + 4)), *((ushort*)((byte*)guid + 6)), *((byte*)guid + 8), *((byte*)guid + 9), *((byte*)guid + 10), *((byte*)guid + 11), *((byte*)guid + 12), *((byte*)guid + 13), *((byte*)guid + 14), *((byte*)guid + 15));
        return managedGuid;
    }

    /// <summary>
    /// Returns 0 without changing any module state.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int InitAtExitCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        // True when per-app-domain work exists and has not run, or when per-process work exists,
        // has not run and native start-up is still uninitialized.
        return HasPerAppDomainWork() && !perAppDomainInitialized || HasPerProcessWork() && !perProcessInitialized && __native_startup_state == __enative_startup_state.__uninitialized;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsUninitialization()
    {
        return needsCleanup;
    }

    /// <summary>
    /// This and the following Reset methods each put one load/unload flag back to its starting
    /// value of 0, false or NotStarted.
    /// </summary>
    internal static void ResetCleanupRegistered()
    {
        cleanupRegistered = 0;
    }

    internal static void ResetUnloadStarted()
    {
        unloadStarted = 0;
    }

    internal static void ResetEntered()
    {
        entered = false;
    }

    internal static void ResetPerProcessProgress()
    {
        perProcessProgress = Progress.State.NotStarted;
    }

    internal static void ResetNativeProgress()
    {
        nativeProgress = Progress.State.NotStarted;
    }

    internal static void ResetPerAppDomainProgress()
    {
        perAppDomainProgress = Progress.State.NotStarted;
    }

    internal static void ResetVtablesProgress()
    {
        vtablesProgress = Progress.State.NotStarted;
    }

    [SecurityCritical]
    internal static unsafe void LoadDefaultAppDomain(LanguageSupport* pLS)
    {
        // The message is stored in the handle before the step runs. If the step throws, a catch
        // that reads GetHandleTarget, as InitializeModule's does, reports this step.
        SetHandleTarget((ManagedHandle*)pLS, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultAppDomain();
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe void RegisterCleanup(LanguageSupport* pLS)
    {
        // Uses the same message-before-step pattern and subscribes OnDomainUnload to the
        // uninitializer's events.
        SetHandleTarget((ManagedHandle*)pLS, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(OnDomainUnload));
    }

    [SecurityCritical]
    internal static void AppExitCallbackHelper()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callbacks and clears perAppDomainInitialized. If a C runtime exit is pending,
    /// it calls _cexit once and puts native start-up back to uninitialized. It then clears
    /// perProcessInitialized.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int ExitAtExitCallback(void* cookie)
    {
        _exit_callback();
        perAppDomainInitialized = false;
        if (needsCrtExit)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            needsCrtExit = false;
        }
        perProcessInitialized = false;
        return 0;
    }

    /// <summary>
    /// After the once-only guard, the app-domain count is decremented and exit callbacks run for
    /// every domain. Native teardown runs only when the count reaches 0. Example: with two domains
    /// loaded, the first unload takes the count to 1 and skips UninitializeNative; the second takes
    /// it to 0 and runs it.
    /// </summary>
    [PrePrepareMethod, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical]
    internal static void OnDomainUnload(object source, EventArgs arguments)
    {
        if (cleanupRegistered != 0 && Interlocked.Exchange(ref unloadStarted, 1) == 0)
        {
            var lastDomain = Interlocked.Decrement(ref appDomainCount) == 0;
            AppExitCallbackHelper();
            if (lastDomain)
            {
                UninitializeNative();
            }
        }
    }

    /// <summary>
    /// Does the same count-and-teardown as OnDomainUnload without the unloadStarted guard, for use
    /// after a failed load. An exception thrown here is rethrown together with the original load
    /// exception.
    /// </summary>
    [DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical]
    internal static unsafe void Cleanup(LanguageSupport* pLS, System.Exception innerException)
    {
        try
        {
            var lastDomain = Interlocked.Decrement(ref appDomainCount) == 0;
            AppExitCallbackHelper();
            if (lastDomain)
            {
                UninitializeNative();
            }
        }
        catch (System.Exception nestedException)
        {
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
    }

    /// <summary>
    /// The LanguageSupport block begins with a ManagedHandle slot. This gives it a new empty
    /// GCHandle, which SetHandleTarget and GetHandleTarget need before use and
    /// DestroyLanguageSupport frees.
    /// </summary>
    [SecurityCritical]
    internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* pLS)
    {
        AllocateHandle((ManagedHandle*)pLS);
        return pLS;
    }

    [SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(LanguageSupport* pLS)
    {
        FreeHandle((ManagedHandle*)pLS);
    }

    /// <summary>
    /// Counts the domain, then runs the core start-up. On any exception it undoes the count, if one
    /// was taken, and throws a ModuleLoadException built from the handle's last stored message.
    /// </summary>
    [DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical]
    internal static unsafe void InitializeModule(LanguageSupport* pLS)
    {
        var counted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleTarget((ManagedHandle*)pLS, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // The increment sits in a finally of a constrained region, so a thread abort
                // cannot land between it and setting counted. The catch relies on counted to
                // decide whether to decrement again.
                Interlocked.Increment(ref appDomainCount);
                counted = true;
            }
            InitializeModuleCore(pLS);
        }
        catch (System.Exception e)
        {
            if (counted)
            {
                Cleanup(pLS, e);
            }
            ThrowModuleLoadException(GetHandleTarget((ManagedHandle*)pLS), e);
        }
    }

    [DebuggerStepThrough, SecuritySafeCritical]
    internal static unsafe ManagedHandle* AllocateHandle(ManagedHandle* _this)
    {
        // Allocates a normal handle with no target. Its value is stored as a 32-bit int in the
        // first four bytes of the slot.
        var handle = (IntPtr)GCHandle.Alloc(null);
        *(int*)_this = (int)handle.ToPointer();
        return _this;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe void FreeHandle(ManagedHandle* _this)
    {
        // Rebuilds the GCHandle from the stored int, frees it and zeroes the slot.
        var handle = (GCHandle)new IntPtr(*((int*)_this));
        handle.Free();
        *(int*)_this = 0;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe ManagedHandle* SetHandleTarget(ManagedHandle* _this, string value)
    {
        var handle = (GCHandle)new IntPtr(*((int*)_this));
        // Replaces the handle's target, so only the most recent message is kept.
        handle.Target = value;
        return _this;
    }

    [SecuritySafeCritical]
    internal static unsafe string GetHandleTarget(ManagedHandle* _this)
    {
        var handle = (GCHandle)new IntPtr(*((int*)_this));
        // Returns null if no message has been set since AllocateHandle.
        return (string)handle.Target;
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe System.ValueType GetSharedStateHandle()
    {
        // Returns a boxed GCHandle when a raw handle value is stored; otherwise it returns null.
        if (sharedStateHandle != null)
        {
            return GCHandle.FromIntPtr(new IntPtr(sharedStateHandle));
        }
        return null;
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe void SetSharedState(object value)
    {
        // The stored handle pointer is cleared before StoreSharedState records the new value.
        sharedStateHandle = null;
        StoreSharedState(value);
    }

    [DebuggerStepThrough, SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasSharedState()
    {
        return LoadSharedState() != null;
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static void IncrementRefCount()
    {
        // The first holder creates a new object as the shared state and restarts the count at 0,
        // so after the first call refCount is 1.
        if (HasSharedState() == false)
        {
            SetSharedState(new object());
            refCount = 0;
        }
        refCount = refCount + 1;
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static void DecrementRefCount()
    {
        // Example: after two acquires refCount is 2, and the second release brings it to 0 and
        // releases the shared state.
        refCount = refCount - 1;
        if (refCount == 0)
        {
            ReleaseSharedState();
        }
    }

    [SecurityCritical, DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireSharedState()
    {
        // Returns whether shared state exists after taking a reference; the caller still owns that
        // reference.
        IncrementRefCount();
        return HasSharedState();
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static void ReleaseRefCount()
    {
        DecrementRefCount();
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        // Returns 1 only when shared state was acquired, in which case the exit list is set up.
        var expected = true;
        var result = 0;
        if (AcquireSharedState() == expected)
        {
            // 128 bytes hold 32 entries of four bytes each. Begin is set equal to end, so the list
            // starts empty, and both are kept in encoded form.
            var buffer = Marshal.AllocHGlobal(128);
            onexitBegin = (delegate*<void>*)EncodePointer(buffer.ToPointer());
            onexitEnd = onexitBegin;
            exitListSize = 32u;
            result = 1;
        }
        return result;
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        // Unlike _initatexit_m, this returns 1 even when no shared state was acquired and no list
        // was created.
        var expected = true;
        if (AcquireSharedState() == expected)
        {
            var buffer = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(buffer.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe delegate*<void*> DecodeMethodPointer(delegate*<void*> methodToken)
    {
        var moduleHandle = GetThisModuleHandle();
        // The incoming function-pointer value is used as a metadata method token. It is resolved
        // in this module, and the method's native entry point is returned.
        var methodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        var functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
