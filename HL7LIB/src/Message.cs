namespace HL7LIB
{
	using System;
	using System.Net.Sockets;


	public class Message : System.IDisposable, IHL7.IMessage
	{
		 unsafe public Message(Flavor flavor)
		{
			this._msg = null;
			this._flavor = flavor;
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
				Module1.HL7Free(this._msg);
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
				throw new HL7Library.ReadException(new string((SByte*) this._msg + 178), this._msg->ErrCode, this._msg->ErrPos);
			}
		}

		/// <summary>	Reads a message from its text. </summary>
		unsafe public void Read(string text)
		{
			Byte[] data = System.Text.Encoding.Default.GetBytes(text);
			fixed (Byte *bytes = data)
			{
				Read(bytes, data.Length);
			}
		}

		/// <summary>	Makes the first segment current and returns its name. </summary>
		unsafe public string ReadFirstSegm()
		{
			return new string(Module1.HL7FirstSegm(this._msg));
		}

		/// <summary>	Makes the next segment current and returns its name, "" past the last. </summary>
		unsafe public string ReadNextSegment()
		{
			return new string(Module1.HL7NextSegm(this._msg));
		}

		/// <summary>	Field of the current segment; repetition 0 is the whole field. </summary>
		unsafe public string ReadFieldValue(Int32 i, Int32 repetition)
		{
			return new string(Module1.HL7GetFld(this._msg, i, repetition));
		}

		/// <summary>	Inserts a segment after the current one and makes it current. </summary>
		unsafe public void InsertSegment(string name)
		{
			Module1.HL7InsSegm(this._msg, name);
		}

		/// <summary>	Sets a field of the current segment; repetition 0 sets the whole field. </summary>
		unsafe public void PutField(string value, Int32 i, Int32 repetition)
		{
			Module1.HL7PutFld(this._msg, value, i, repetition);
		}

		/// <summary>	Sets the first component of a field repetition (0 counts as the first). </summary>
		unsafe public void PutComponent(string value, Int32 i, Int32 repetition)
		{
			Module1.HL7PutComp(this._msg, value, i, repetition, 1);
		}

		/// <summary>	Sets the component after the n-th one: n = 1 sets the second component. </summary>
		unsafe public void PutComponentN(string value, Int32 i, Int32 n)
		{
			Module1.HL7PutComp(this._msg, value, i, 1, n + 1);
		}

		/// <summary>	Writes the message text into the buffer and returns the byte count. </summary>
		unsafe public Int32 WriteHL7Message(Byte *buffer, Int32 length)
		{
			Int32 written = Module1.HL7WriteMesg(this._msg, (SByte*)buffer, (UInt32)length);
			if (written < 0)
			{
				throw new ApplicationException(new string((SByte*) this._msg + 178));
			}
			return written;
		}

		unsafe public string WriteXML()
		{
			return new string(Module1.HL7WriteXML(this._msg));
		}

		/// <summary>	The rule of a message code (e.g. ADTA01) with its segments' field definitions. </summary>
		unsafe public string WriteMessageStructureToXML(string code)
		{
			SByte *xml = Module1.HL7StructXML(this._msg, code);
			if (xml == null)
			{
				throw new ApplicationException(new string((SByte*) this._msg + 178));
			}
			return new string(xml);
		}

		public IHL7.IFlavor MessageStructure
		{
			get { return _flavor; }
		}

		/// <summary>	The message text. </summary>
		unsafe public override string ToString()
		{
			return new string(Module1.HL7MesgText(this._msg));
		}
	

		unsafe public Int32 GetNumberOFFields()
		{
			return Module1.HL7GetNmbrOfFlds(this._msg);
		}

		unsafe public string ReadFieldValue(Int32 i)
		{
			SByte *fieldvalue = Module1.HL7GetFld(this._msg, i, 0);
			// The managed string copies the native characters, so the value stays valid after the
			// message is freed.
			return new string(fieldvalue);
		}

		unsafe public string ReadComponentValue(Int32 FieldNum, Int32 RepNum, Int32 CompNum, Int32 StructOnly)
		{
			SByte *ComponentValue = Module1.HL7GetComp(this._msg, FieldNum, RepNum, CompNum, StructOnly);
			return new string(ComponentValue);
		}

		unsafe public string GetMessageType()
		{
			// The type is read from a fixed offset in the native message and is only meaningful
			// after a successful Read.
			return new string((SByte*) this._msg + 28);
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
		private Flavor _flavor;
	}
}
