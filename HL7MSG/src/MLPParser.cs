using System;
using HL7LIB;

namespace HL7MSG
{
	/// <summary>
	/// Summary description for MLPPaser.
	/// </summary>
	class MLPParser
	{
		/// <summary>
		/// This caps both the read buffer and the default write buffer, envelopes included.
		/// </summary>
		private const int MSG_MAX_LENGTH  = 16384;

		public static int MessageMaxLength { get { return MSG_MAX_LENGTH; } }
		private static string _msgVers = ".251";

		private static Flavor _flv = null;
		public static string MsgVersion 
		{
			get { return _msgVers; }
			set
			{
				// The comparison runs before the dot is added. Setting "251" while the version is
				// ".251" still counts as a change and clears the cached Flavor. An empty value
				// throws from Substring.
				if (value != _msgVers)
				{
					_msgVers = value;
					if(_msgVers.Substring(0,1) != ".")
						_msgVers = "." + _msgVers;
					_flv = null;
				}
			}
		}

		private static Flavor flv 
		{ 
			get 
			{
				// The Flavor is loaded on first use from the executable's directory and reused
				// until MsgVersion changes.
				if(_flv == null) 
				{
 
					string path = System.Environment.GetCommandLineArgs()[0];
					path = path.Remove(path.LastIndexOf("\\")+1);
					_flv = new Flavor(path, _msgVers); 
				}
				return _flv;
			}
		}

		/// <summary>
		/// Determins of a buffer is an envelop start
		/// </summary>
		/// <param name="buffer">The bytes to check</param>
		/// <param name="envelopStart">The envelop start string to compare to</param>
		/// <returns>true if the buffer matches the envelop start String</returns>
		public static bool IsEnvelopeStart(byte[] buffer, byte[] envelopStart)
		{
			// Only the first byte is compared, so a longer start envelope matches whenever its
			// first byte does.
			if(buffer[0] == envelopStart[0])
				return true;
			return false;
		}

		/// <summary>
		/// Find the envelope end in the byte array
		/// </summary>
		/// <param name="data">The data to search in</param>
		/// <param name="start">The gap between the end of the envelop start and the end of the message</param>
		/// <param name="end">The index in which to DataOutputStream</param>
		/// <param name="envelopEnd">The string value of envelop end</param>
		/// <returns>The index found, or -1 if the match wasn't found</returns>
		public static int FindEnvelopEnd(byte[] data, int start, int end, byte[] envelopEnd)
		{
			// This needs an end envelope of at least two bytes. With end bytes at 50 and 51, i is
			// 51 and the result is 49, the last message byte, which Wire2Message treats as
			// inclusive.
			for(int i = start; i < end; i++)
			{
				if(data[i] == envelopEnd[envelopEnd.Length -1])
				{
					if(i > 1)
					{
						if(data[i - 1] == envelopEnd[envelopEnd.Length - 2])
						{
							return i - envelopEnd.Length;
						}
					}
				}
			}
			return -1;
		}


		/// <summary>
		/// Converts a message obkect into a byte array
		/// </summary>
		/// <param name="msg">The message that will be serialized</param>
		/// <param name="_envelopStart">The string value of the envelop start</param>
		/// <param name="_envelopEnd">The string value of the envlop end</param>
		/// <param name="maxLength">The size of the buffer, envelopes included</param>
		/// <returns>The serialized byte array of the message</returns>
		public static byte[] Message2Wire(Message msg, byte[] _envelopStart, byte[] _envelopEnd, int maxLength = MSG_MAX_LENGTH)
		{
			// If the start envelope is longer than maxLength, CopyTo throws before anything is
			// written.
			byte[] res = new byte[maxLength];
			_envelopStart.CopyTo(res, 0);
			int len;
			unsafe
			{
				fixed(byte *hl7_bytes = res)
				{
					// Room is left for the envelope end after the message.
					len = msg.WriteHL7Message(hl7_bytes + _envelopStart.Length, maxLength - _envelopStart.Length - _envelopEnd.Length);
				}
			}
			// The result is trimmed to start + len + end bytes, so the unused tail of the buffer
			// is never sent.
			_envelopEnd.CopyTo(res, _envelopStart.Length + len);

			byte[] dataToReturn = new byte[_envelopStart.Length + len + _envelopEnd.Length];
			for(int i = 0; i < dataToReturn.Length; i++)
			{
				dataToReturn[i] = res[i];
			}
			return dataToReturn;
		}

		/// <summary>
		/// Converts a message from an array of bytes into a message object
		/// </summary>
		/// <param name="data">The message bytes</param>
		/// <param name="start">The gap between the end of the envelop start and the end of the message</param>
		/// <param name="end">The index in which to stop reading from the array</param>
		/// <returns>The message object</returns>
		public static Message Wire2Message(byte[] data, int start, int end)
		{
			// end is inclusive and must lie inside data. Start 1 and end 49 pass 49 bytes to Read.
			if(data == null || start < 0 || end >= data.Length || end - start + 1 < 0)
				throw new ApplicationException("Message boundaries are outside the received data");

			Message msg = new Message(flv);

			unsafe{
				fixed(byte *hl7_bytes = data)
				{
					try
					{
						msg.Read(hl7_bytes + start, end - start + 1);
					}
					catch(ApplicationException ex)
					{
						// The partly filled message travels with the exception so the caller can
						// still inspect it.
						throw new ReadMessageException(msg, ex.Message.ToString());
					}
				}
				return msg;
			}
		}

		/// <summary>
		/// Reads a message from the network stream object
		/// </summary>
		/// <param name="stream">A network stream object, from which to read the message</param>
		/// <param name="MsgConfigVersion">The HL7 message object version</param>
		/// <param name="envelopStart">The string value of the envelop start</param>
		/// <param name="envelopEnd">the string value of the envelop end</param>
		/// <returns>The message read</returns>
		public static Message ReadMessage(INetStream stream, string MsgConfigVersion, byte[] envelopStart, byte[] envelopEnd)
		{
			byte[] data = new byte[MSG_MAX_LENGTH];
			int bytesRead;

			//Reading the envelop start
			try
			{
				// The first read asks only for the start envelope and can return fewer bytes. 0
				// means the peer closed before sending anything, and the method returns null.
				bytesRead = stream.Read(data, 0, envelopStart.Length);
			}
			catch (Exception ex)
			{
				throw new ApplicationException(ex.Message);
			}

			if(bytesRead == 0) return null;

			// The shared version is set before Wire2Message builds the Flavor lazily.
			MsgVersion = MsgConfigVersion;
			int count = bytesRead;

			int msg_end = -1;

			if(IsEnvelopeStart(data, envelopStart))
			{
				while(count < data.Length)
				{
					bytesRead = stream.Read(data, count, data.Length - count);
					if(bytesRead == 0)
						throw new ApplicationException("The connection was closed before the message end was received");
					if(count + bytesRead > envelopEnd.Length)
					{
						// Only the newly read bytes are scanned, but the match also checks the
						// byte before. An end envelope split across two reads is still found once
						// its last byte arrives.
						msg_end = FindEnvelopEnd(data, count, count + bytesRead, envelopEnd);
					}
					count += bytesRead;
					if(msg_end > 0)
					{
						Message msg = Wire2Message(data, envelopStart.Length, msg_end);
						if(msg == null)
							throw new ApplicationException("Failed to parse message: " + data.ToString());
						return msg;
					}
				}
			}
			// A first byte that is not the start envelope also ends up here.
			throw new ApplicationException("Message is too long - no end found and the buffer is full");
		}
	}
}
