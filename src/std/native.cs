/*
 * NativeBuffer is an opaque 24-byte block handled through Module1. CopyFrom zeroes the ints at
 * offsets 16 and 20, tidies the target, then assigns from the source; Release tidies with true.
 */
using System.Runtime.InteropServices;

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct NativeBuffer
	{
		public static unsafe void CopyFrom(NativeBuffer* target, NativeBuffer* source)
		{
			*(int*)((byte*)target + 16) = 0;
			*(int*)((byte*)target + 20) = 0;
			Module1.TidyNativeBuffer(target, false, 0u);
			Module1.AssignNativeBuffer(target, source, 0u, uint.MaxValue);
		}

		public static unsafe void Release(NativeBuffer* target)
		{
			Module1.TidyNativeBuffer(target, true, 0u);
		}
	}

	internal struct NativeCell
	{
		public static unsafe void Assign(NativeCell* target, NativeCell* source)
		{
		}
	}
}
