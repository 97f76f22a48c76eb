/*
 * Ties unmanaged memory to disposable objects. marshal_context disposes every IDisposable entry in
 * its cleanup list when it is disposed. MarshaledString copies a string to HGLOBAL memory as
 * UTF-16, writes that address through the caller's pointer, and frees it on dispose; NativeBlock
 * frees its block through Module1. Both derive from context_node_base.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	internal class context_node_base
	{
		public static bool _Needs_Context = true;
	}

	internal class marshal_context : IDisposable
	{
		/// <summary>
		/// Entries are disposed in list order; entries that are not IDisposable are skipped.
		/// </summary>
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		private void clean_up()
		{
			// Delete all 'IDisposable' objects
			foreach (object obj in _clean_up_list)
			{
				IDisposable disp = obj as IDisposable;
				if (disp != null)
					disp.Dispose();
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// When called with false, nothing is released.
			if (disposing)
			{
				clean_up();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class NativeBlock : context_node_base, IDisposable
	{
		private unsafe sbyte* _ptr;

		private unsafe void FreeOnDispose()
		{
			Module1.FreeNativeBlock(_ptr);
		}

		private unsafe void FreeOnFinalize()
		{
			Module1.FreeNativeBlock(_ptr);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				FreeOnDispose();
			}
			else
			{
				FreeOnFinalize();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class MarshaledString : context_node_base, IDisposable
	{
		private IntPtr _ip;

		/// <summary>
		/// The pointer written to the caller stays valid only until this object is disposed.
		/// </summary>
		public unsafe MarshaledString(char** _to_object, string _from_object)
		{
			_ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)_ip.ToPointer();
		}

		private void Destroy()
		{
			Free();
		}

		private void Free()
		{
			// The zero check skips freeing when no memory is held.
			if (_ip != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_ip);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Destroy();
			}
			else
			{
				Free();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
