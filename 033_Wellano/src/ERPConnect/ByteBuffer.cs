/*
 * Owns one block of unmanaged memory. Allocate picks a calloc-based implementation when the
 * directory separator is not a backslash, and the Win32 process-heap implementation otherwise.
 * Dispose, or the finalizer as a fallback, frees the block at most once through the subclass.
 */
namespace ERPConnect;

using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

internal abstract class ByteBuffer : IDisposable
{
	~ByteBuffer()
	{
		this.DisposeUnmanaged();
	}
	
	unsafe internal byte* Start { get; private set; }
	
	internal static unsafe ByteBuffer Allocate(ulong size)
	{
		ByteBuffer byteBufferTemp = (Path.DirectorySeparatorChar is not '\\') ? new ByteBufferLibc() : new ByteBufferWin32();
		if (size != 0)
		{
			// A size of 0 skips native allocation and leaves Start null, so nothing is freed
			// later.
			byteBufferTemp.Start = byteBufferTemp.AllocateNative(size);
		}

		return byteBufferTemp;
	}
	
	private unsafe void DisposeUnmanaged()
	{
		// The disposed flag keeps Dispose and the finalizer from freeing the same block twice.
		if (this.disposed)
		{
			return;
		}

		byte* start = this.Start;
		if (IntPtr.Zero != (IntPtr)start)
		{
			this.FreeNative(start);
			this.Start = null;
		}

		this.disposed = true;
	}
	
	public void Dispose()
	{
		this.DisposeUnmanaged();
		GC.SuppressFinalize(this);
	}
	
	protected unsafe abstract byte* AllocateNative(ulong size);
	
	protected unsafe abstract void FreeNative(void* start);

	private bool disposed;
}

internal sealed class ByteBufferLibc : ByteBuffer
{
	
	protected override unsafe byte* AllocateNative(ulong size)
	{
		// Requests size elements of one byte each; a null result throws ERPException.
		byte* ptr = (byte*)ByteBufferNativeMethods.calloc((UIntPtr)size, new UIntPtr(1u));
		if (UIntPtr.Zero == (UIntPtr)ptr)
		{
			throw new ERPException("calloc failed");
		}
		else
		{
			return ptr;
		}
	}
	
	protected override unsafe void FreeNative(void* start)
	{
		ByteBufferNativeMethods.free(start);
	}
}

internal sealed class ByteBufferWin32 : ByteBuffer
{
	
	protected override unsafe byte* AllocateNative(ulong size)
	{
		byte* ptr = (byte*)ByteBufferNativeMethods.HeapAlloc(ByteBufferWin32.Heap, 8u, (UIntPtr)size);
		if (UIntPtr.Zero == (UIntPtr)ptr)
		{
			throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		else
		{
			return ptr;
		}
	}
	
	protected override unsafe void FreeNative(void* start)
	{
		if (!ByteBufferNativeMethods.HeapFree(ByteBufferWin32.Heap, 0, start))
		{
			throw new ERPException("HeapFree failed");
		}
	}
	
	/// <summary>
	/// The process heap handle is fetched once and shared by every instance.
	/// </summary>
	private static readonly IntPtr Heap = ByteBufferNativeMethods.GetProcessHeap();
}
