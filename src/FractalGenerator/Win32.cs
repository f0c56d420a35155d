using System;
using System.Runtime.InteropServices;

namespace FractalGenerator
{
	/// <summary>
	/// Binds C runtime functions exported by ntdll. The caller must make sure count bytes are valid
	/// at both pointers.
	/// </summary>
	internal class Win32
	{
		[DllImport( "ntdll.dll", CallingConvention = CallingConvention.Cdecl )]
		public unsafe static extern System.IntPtr memcpy( System.IntPtr dst, System.IntPtr src, Int32 count );

		/// <summary>
		/// Copies memory from one pointer to another
		/// </summary>
		/// <param name="dst">destination pointer</param>
		/// <param name="src">source pointer</param>
		/// <param name="count">number of bytes to copy</param>
		[DllImport( "ntdll.dll", CallingConvention = CallingConvention.Cdecl )]
		public unsafe static extern byte *memcpy( byte *dst, byte *src, Int32 count );

		[DllImport( "ntdll.dll", CallingConvention = CallingConvention.Cdecl )]
		public unsafe static extern System.IntPtr memset( System.IntPtr dst, int filler, Int32 count );
	}
}
