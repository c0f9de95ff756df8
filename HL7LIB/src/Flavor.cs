namespace HL7LIB
{
	using System;
	using System.Net.Sockets;


	public partial class Flavor : System.IDisposable
	{
		 unsafe public Flavor (string version)
		{
			_flavor = null;
			using (Flavor temp = new Flavor("", version))
			{
				// Takes over the loaded handle, so disposing the temporary flavor releases nothing.
				_flavor = temp._flavor;
				temp._flavor = null;
			}
		}
		/// <summary>	Releases the native flavor. </summary>
		unsafe private void _Deallocator() 
		{
			_HL7Drop();
		}
		/// <summary>	Hl 7 drop. </summary>
		unsafe private void _HL7Drop()
		{
			// Clearing the handle after the drop makes a second call skip the native release, so
			// repeated Dispose calls are harmless.
			if (this._flavor != null)
			{
				Module1.HL7Drop(this._flavor);
				this._flavor = null;
			}
		}
		/// <summary>	Implicit operator for Flavor class. </summary>
		unsafe public static implicit operator _HL7flvr* (Flavor flavor)
		{
			return flavor._flavor;
		}
		/// <summary>	Dispose pattern. </summary>
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing) 
		{
			// Both branches release the same native handle, because no managed members need
			// separate cleanup.
			if (disposing)
			{
				this._Deallocator();
			}
			else
			{
				this._HL7Drop();
			}

		}

		/// <summary>	Disposes this object. </summary>
		public void Dispose()
		{
			Dispose(true);
			// The native handle is already released here, so finalization is not needed.
			GC.SuppressFinalize(this);
		}

		/// <summary>	Native flavor handle. </summary>
		unsafe private _HL7flvr *_flavor;
	}
}
