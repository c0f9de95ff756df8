namespace HL7LIB
{
	using System;
	using System.Net.Sockets;


	public class Message : System.IDisposable
	{
		 unsafe public Message(Flavor flavor)
		{
			this._msg = null;
			// Flavor converts implicitly to its native handle, so the flavor must not be disposed
			// before the message is allocated.
			this._msg = Module1.HL7Alloca(flavor);
		}

		/// <summary>	Releases the native message. </summary>
		unsafe private void _Deallocator() 
		{
			_HL7Free();
		}
		/// <summary>	HL 7 free. </summary>
		unsafe private void _HL7Free()
		{
			// Nulling the handle after the free means later Dispose calls do nothing.
			if (this._msg != null)
			{
				Int32 x= Module1.HL7Free(this._msg);
				this._msg = null;
			}
		}
		unsafe public void Read(Byte *data, Int32 length)
		{
			Int32 success = Module1.HL7ReadMesg(this._msg, (SByte*)data, (UInt32)length);
			// A nonzero result means failure; the error text is read as a null-terminated string
			// at a fixed offset inside the native message.
			if (0 != success)
			{
				throw new ApplicationException(new string((SByte*) this._msg + 178));
			}
		}
	

		unsafe public Int32 GetNumberOFFields()
		{
			Int32 nuffink = Module1.HL7GetNmbrOfFlds(this._msg);
			return nuffink;
		}

		unsafe public string ReadFieldValue(Int32 i)
		{
			string value=null;
			string retval;
			SByte *fieldvalue = Module1.HL7GetFld(this._msg, i, 0);
			// The managed string copies the native characters, so the value stays valid after the
			// message is freed.
			value = new string(fieldvalue);
			retval = value;
			return retval;
		}

		unsafe public string ReadComponentValue(Int32 FieldNum, Int32 RepNum, Int32 CompNum, Int32 StructOnly)
		{
			string value=null;
			string retval;
			SByte *ComponentValue = Module1.HL7GetComp(this._msg, FieldNum, RepNum, CompNum, StructOnly);
			value = new string(ComponentValue);
			retval = value;
			return retval;
		}

		unsafe public string GetMessageType()
		{
			// The type is read from a fixed offset in the native message and is only meaningful
			// after a successful Read.
			string type = new string((SByte*) this._msg + 28);
			return type;
		}
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing) 
		{
			if (disposing)
			{
				this._Deallocator();
			}
			else
			{
				this._HL7Free();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		unsafe private _HL7MsgH *_msg;
	}
}
