using System;
using System.Net.Sockets;
using HL7LIB;

namespace HL7MSG
{
	/// <summary>
	/// This file has the methofd to send and recieve messages from a socket listener
	/// </summary>
	public class MLPClientConnecion : IClientConnection, INetStream, IDisposable
	{
		/// <summary>
		/// This connection owns the client, and Dispose closes it.
		/// </summary>
		private TcpClient _tcpClient;
		
		/// <summary>
		/// Constructs a TCP connection with a socket listener. This is a constructor of the connection entity.
		/// </summary>
		/// <param name="inTcpClient">Network stream data</param>
		public MLPClientConnecion(TcpClient inTcpClient)
		{
			_tcpClient = inTcpClient;
		}

		///<summary>
		///Provides access to the socket's buffer
		///</summary>
		int INetStream.Read(byte[] buffer, int pos, int len)
		{
			// This may return fewer bytes than len, and 0 once the remote side has closed.
			// ReadMessage depends on both behaviours.
			return _tcpClient.GetStream().Read(buffer, pos, len);
		}

		/// <summary>
		/// Send the actual request as a message to the socket
		/// </summary>
		/// <param name="msg">Message, to be sent</param>
		/// <param name="_envelopStart">Start envelop (the string '<B>VT</B>\x0B')</param>
		/// <param name="_envelopEnd">End envelop (the string '<B>FS CR</B>\x1C\x0D')</param>
		void IClientConnection.SendRequest(Message msg , byte[] _envelopStart, byte[] _envelopEnd)
		{
			// No length is passed, so the parser's 16384-byte default limit applies, envelopes
			// included.
			Write(MLPParser.Message2Wire(msg, _envelopStart, _envelopEnd));
		}

		/// <summary>
		/// Writes framed bytes to the socket
		/// </summary>
		/// <param name="buffer">The bytes to write</param>
		private void Write(byte[] buffer)
		{
			try
			{
				_tcpClient.GetStream().Write(buffer, 0, buffer.Length);
			}
			catch(ObjectDisposedException ex) 
			{
				throw new ObjectDisposedException(ex.ObjectName, ex.ObjectName + "  has been closed: " + ex.Message.ToString());
			}
			catch(InvalidOperationException ex) 
			{
				throw new InvalidOperationException("The TCPClient is not connected to a remote host: " + ex.Message.ToString());
			}
		}

		/// <summary>
		/// Sends a message framed in a buffer of at most maxMessageLength bytes
		/// </summary>
		void IClientConnection.SendRequest(IHL7.IMessage msg, byte[] envelopStart, byte[] envelopEnd, int maxMessageLength)
		{
			Write(MLPParser.Message2Wire((Message)msg, envelopStart, envelopEnd, maxMessageLength));
		}

		/// <summary>
		/// Sends a text as it is, framed, in at most maxMessageLength bytes
		/// </summary>
		void IClientConnection.SendRequest(string text, byte[] envelopStart, byte[] envelopEnd, int maxMessageLength)
		{
			// The bytes follow the platform default encoding, so the byte count can differ from
			// text.Length.
			byte[] data = System.Text.Encoding.Default.GetBytes(text);
			byte[] buffer = new byte[envelopStart.Length + data.Length + envelopEnd.Length];
			// The check runs before any copy. A 1-byte start, 100 bytes of text and a 2-byte end
			// need 103 bytes.
			if(buffer.Length > maxMessageLength)
			{
				throw new ApplicationException("The message needs " + buffer.Length + " bytes, more than the maximum message length " + maxMessageLength);
			}
			envelopStart.CopyTo(buffer, 0);
			data.CopyTo(buffer, envelopStart.Length);
			envelopEnd.CopyTo(buffer, envelopStart.Length + data.Length);
			Write(buffer);
		}

		/// <summary>
		/// Reads the response, parsed with the configured version; its text goes to response
		/// </summary>
		/// <returns>The response, or null when nothing came back</returns>
		IHL7.IMessage IClientConnection.ReadResponse(ConfigurationHandler config, byte[] envelopStart, byte[] envelopEnd, ref string response)
		{
			// ReadMessage also sets the parser's static MsgVersion, which every connection shares.
			Message msg = MLPParser.ReadMessage(this, config.MessagesVersion, envelopStart, envelopEnd);
			if(msg != null)
			{
				// When nothing arrived, response keeps the value the caller passed in.
				response = msg.ToString();
			}
			return msg;
		}

		/// <summary>
		/// Reads the response from the tcp to the sent message
		/// </summary>
		/// <param name="MsgConfigVersion">Message config version</param>
		/// <param name="envelopStart">Start envelop (the string '<B>VT</B>\x0B')</param>
		/// <param name="envelopEnd">End envelop (the string '<B>FS CR</B>\x1C\x0D')</param>
		/// <returns></returns>
		Message IClientConnection.ReadResponse(string MsgConfigVersion, byte[] envelopStart, byte[] envelopEnd)
		{
			return MLPParser.ReadMessage(this, MsgConfigVersion, envelopStart, envelopEnd);
		}

		/// <summary>
		/// Makes sure that the tcp object has been diposed
		/// </summary>
		void IDisposable.Dispose()
		{
			// Clearing the field makes a second Dispose do nothing.
			if(_tcpClient != null)
			{
				_tcpClient.Close();
				_tcpClient = null;
			}
		}
	}
}
