using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// The program's global functions.
internal static class Module1
{
	// A face is 64 x 80 pixels at 3 bits a pixel: 80 rows of three 8-byte bit planes.
	internal const int iFaceWidth = 64;
	internal const int iFaceHeight = 80;
	private const int iRowBytes = iFaceWidth / 8 * 3;
	private const int iFaceBytes = iRowBytes * iFaceHeight;
	//! Whole face data file as last read
	private static byte[] kaoData = new byte[0];

	[STAThread]
	public static void Main(string[] args)
	{
		if (args.Length < 1)
		{
			Console.WriteLine("Usage: KaoswapFaceViewer.exe <face data file>");
			return;
		}
		Application.Run(new KaoswapFaceViewer(args[0]));
	}

	public static void ImportKaoDataFileToProgramStruct(string strFileName)
	{
		kaoData = File.ReadAllBytes(strFileName);
		// Bytes at the end that make no whole face are ignored.
		KaoswapFaceViewer.BUSHOU_NUM = kaoData.Length / iFaceBytes;
	}

	public static Bitmap GetBushouFaceImage(int iBushouID)
	{
		if (iBushouID < 0 || KaoswapFaceViewer.BUSHOU_NUM <= iBushouID)
		{
			return null;
		}
		Bitmap bmp = new Bitmap(iFaceWidth, iFaceHeight);
		for (int y = 0; y < iFaceHeight; y++)
		{
			int iRow = iBushouID * iFaceBytes + y * iRowBytes;
			for (int x = 0; x < iFaceWidth; x++)
			{
				// Plane k gives bit k of the colour number; the most significant bit is the leftmost pixel.
				int iColor = 0;
				for (int k = 0; k < 3; k++)
				{
					iColor |= (kaoData[iRow + k * 8 + x / 8] >> (7 - x % 8) & 1) << k;
				}
				// Bit 0 is blue, bit 1 red, bit 2 green.
				bmp.SetPixel(x, y, Color.FromArgb((iColor & 2) != 0 ? 255 : 0, (iColor & 4) != 0 ? 255 : 0, (iColor & 1) != 0 ? 255 : 0));
			}
		}
		return bmp;
	}

	// delete of a native block
	public static unsafe void FreeNativeBlock(sbyte* p)
	{
		Marshal.FreeHGlobal((IntPtr)p);
	}

	// std::string layout: 16-byte inline buffer (or heap pointer once capacity >= 16), size at 16, capacity at 20
	public static unsafe void TidyNativeBuffer(std.NativeBuffer* target, bool built, uint newSize)
	{
		byte* p = (byte*)target;
		if (built && 16 <= *(uint*)(p + 20))
		{
			byte* heap = *(byte**)p;
			Buffer.MemoryCopy(heap, p, 16, newSize);
			Marshal.FreeHGlobal((IntPtr)heap);
		}
		*(uint*)(p + 20) = 15;
		*(uint*)(p + 16) = newSize;
		p[newSize] = 0;
	}

	public static unsafe void AssignNativeBuffer(std.NativeBuffer* target, std.NativeBuffer* source, uint pos, uint count)
	{
		byte* src = (byte*)source;
		uint srcSize = *(uint*)(src + 16);
		if (srcSize < pos)
		{
			throw new ArgumentOutOfRangeException("pos");
		}
		uint n = Math.Min(count, srcSize - pos);
		byte* from = (16 <= *(uint*)(src + 20) ? *(byte**)src : src) + pos;
		byte* p = (byte*)target;
		byte* to = p;
		if (16 <= n)
		{
			to = (byte*)Marshal.AllocHGlobal((int)n + 1);
			*(byte**)p = to;
		}
		Buffer.MemoryCopy(from, to, n + 1, n);
		to[n] = 0;
		*(uint*)(p + 16) = n;
		*(uint*)(p + 20) = Math.Max(n, 15u);
	}
}
