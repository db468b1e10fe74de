using System;
using System.Runtime.InteropServices;

namespace ERPConnect
{
	/// <summary>
	/// Native memory functions behind <see cref="ByteBuffer"/>: the C runtime's heap on Unix and the process
	/// heap on Windows.
	/// </summary>
	internal static unsafe class ByteBufferNativeMethods
	{
		[DllImport("libc")]
		internal static extern void* calloc(UIntPtr count, UIntPtr size);

		[DllImport("libc")]
		internal static extern void free(void* pointer);

		[DllImport("kernel32", SetLastError = true)]
		internal static extern IntPtr GetProcessHeap();

		[DllImport("kernel32", SetLastError = true)]
		internal static extern void* HeapAlloc(IntPtr heap, uint flags, UIntPtr bytes);

		[DllImport("kernel32", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool HeapFree(IntPtr heap, uint flags, void* memory);
	}
}
