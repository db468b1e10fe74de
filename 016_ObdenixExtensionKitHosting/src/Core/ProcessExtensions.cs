/*
 * Finds the parent process ID of a process on Windows by opening a handle to it through KERNEL32
 * and reading its basic information block through NTDLL, with the extension method returning 0
 * whenever any step fails.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Obdenix.ExtensionKit.Hosting.Core;

internal static class ProcessExtensions
{
    [DllImport("KERNEL32.DLL", EntryPoint = "OpenProcess")]
    private static extern SafeProcessHandle OpenProcess(int dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, int dwProcessId);

    [DllImport("NTDLL.DLL", EntryPoint = "NtQueryInformationProcess")]
    private static extern int NtQueryInformationProcess(SafeProcessHandle hProcess, int pic, ref PROCESS_BASIC_INFORMATION pbi, int cb, ref int pSize);

    // https://learn.microsoft.com/en-us/windows/win32/api/winternl/nf-winternl-ntqueryinformationprocess#return-value
    // Structure WinNT.h general for all x32, x64, ARM, ARM64
    // typedef struct _PROCESS_BASIC_INFORMATION {
    //   NTSTATUS ExitStatus;
    //   PPEB PebBaseAddress;
    //   ULONG_PTR AffinityMask;
    //   KPRIORITY BasePriority;
    //   ULONG_PTR UniqueProcessId;
    //   ULONG_PTR InheritedFromUniqueProcessId;
    // } PROCESS_BASIC_INFORMATION;
    private struct PROCESS_BASIC_INFORMATION
    {
        public nint ExitStatus;
        public nint PebBaseAddress;
        public nint AffinityMask;
        public nint BasePriority;
        public nint UniqueProcessId;
        public nint InheritedFromUniqueProcessId;

        /// <summary>
        /// Byte count passed to NtQueryInformationProcess, six pointer-sized fields, for example 48
        /// in a 64-bit process and 24 in a 32-bit one.
        /// </summary>
        public int Size
        {
            get { return 6 * IntPtr.Size; }
        }
    }

    /// <summary>
    /// Returns 0 for a null process, an invalid handle or a nonzero status, so 0 covers both
    /// failure and a reported parent ID of 0.
    /// </summary>
    internal static int GetParentProcessId(this Process? value)
    {
        var result = 0;

        if (value != null)
        {
            // Opens a non-inheritable handle by process ID; if the handle is invalid, the query is
            // skipped and the result stays 0.
            var handle = OpenProcess(0x0400, false, value.Id);
            if (!handle.IsInvalid)
            {
                try
                {
                    var pbi = default(PROCESS_BASIC_INFORMATION);
                    var returnLength = 0;
                    
                    // Information class 0 fills the basic information struct; only status 0 is
                    // taken as success, and any other status leaves the result at 0.
                    var status = NtQueryInformationProcess(handle, 0, ref pbi, pbi.Size, ref returnLength);
                    if (status == 0)
                    {
                        result = (int)pbi.InheritedFromUniqueProcessId;
                    }
                }
                finally
                {
                    // Disposing in finally releases the handle even when the query throws.
                    handle.Dispose();
                }
            }
        }

        return result;
    }
}
