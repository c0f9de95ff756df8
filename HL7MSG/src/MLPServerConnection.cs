using System;
using System.Net.Sockets;
using HL7LIB;

namespace HL7MSG
{
	/// <summary>
	/// This file has the methods to send and recieve messages from a
	/// socket listener.
	/// </summary>
	public class MLPServerConnection : IServerConnection, INetStream, IDisposable
	{
		/// <summary>
		/// This connection owns the socket, and Dispose shuts it down and closes it.
		/// </summary>
		private Socket _socket;
		
		/// <summary>
		/// Constructs a socket-listener based connection. 
		/// This is a constructor of the connection entity.
		/// </summary>
		/// <param name="inSocket">A network socket instance</param>
		public MLPServerConnection(Socket inSocket)
		{
			_socket = inSocket;
		}

		///<summary>
		///Provides access to the socket's buffer
		///</summary>
		int INetStream.Read(byte[] buffer, int pos, int len)
		{
			int bytesRead = 0;
            try
			{
				// Receive blocks until data arrives or the receive timeout expires, and returns 0
				// on a graceful close. A timeout surfaces as the plain Exception below, not as a
				// SocketException.
				bytesRead = _socket.Receive(buffer, pos, len, SocketFlags.None);
			}
			catch(ArgumentNullException ex) 
			{
				throw new ArgumentNullException(ex.ParamName, ex.ParamName + " is a null reference: " + ex.Message.ToString());
			}
			catch(ArgumentOutOfRangeException ex) 
			{
				throw new ArgumentOutOfRangeException(ex.ParamName, ex.ParamName + " is out of range: " + ex.Message.ToString());
			}
			catch(ObjectDisposedException ex) 
			{
				throw new ObjectDisposedException(ex.ObjectName, ex.ObjectName + " is has been closed: " + ex.Message.ToString());
			}
			catch(SocketException ex) 
			{
				throw new Exception("An error occurred when attempting to access the socket: " + ex.Message.ToString());
			}
			return bytesRead;
		}

		/// <summary>
		/// Reads a message from the socket, start envelop and end envelop are listed
		/// as an arguments to help parse the message off its envelop
		/// </summary>
		/// <param name="MsgConfigVersion">Message config version.</param>
		/// <param name="envelopStart">Start envelop (the string '<B>VT</B>\x0B')</param>
        /// <param name="envelopEnd">End envelop (the string '<B>FS CR</B>\x1C\x0D')</param>
		/// <returns></returns>
		Message IServerConnection.ReadRequest(string MsgConfigVersion, byte[] envelopStart, byte[] envelopEnd)
		{
			return MLPParser.ReadMessage(this, MsgConfigVersion, envelopStart, envelopEnd);
		}

		/// <summary>
		/// Sends a message to the socket
		/// </summary>
		/// <param name="msg">Message to be sent</param>
		/// <param name="envelopStart">Start envelop (the string '<B>VT</B>\x0B')</param>
		/// <param name="envelopEnd">End envelop (the string '<B>FS CR</B>\x1C\x0D')</param>
		void IServerConnection.SendResponse(Message msg , byte[] envelopStart, byte[] envelopEnd)
		{
			// The buffer is limited to 16384 bytes, envelopes included.
			byte[] buffer = MLPParser.Message2Wire(msg, envelopStart, envelopEnd);
			try
			{
				_socket.Send(buffer);
			}
			catch(ArgumentNullException ex) 
			{
				throw new ArgumentNullException(ex.ParamName, ex.ParamName + " is a null reference: " + ex.Message.ToString());
			}
			catch(ObjectDisposedException ex) 
			{
				throw new ObjectDisposedException(ex.ObjectName, ex.ObjectName + " is has been closed: " + ex.Message.ToString());
			}
			catch(SocketException ex) 
			{
				throw new Exception("An error occurred when attempting to access the socket: " + ex.Message.ToString());
			}
		}

		/// <summary>
		/// Disposes of the socket contents, in the end close the connection NICELY.
		/// </summary>
		void IDisposable.Dispose()
		{
			if(_socket != null)
			{
				try
				{
					// Shutdown can throw on a socket that is already disconnected. The finally
					// block still closes the socket and clears the field.
					_socket.Shutdown(SocketShutdown.Both);
				}
				finally
				{
					_socket.Close();
					_socket = null;
				}
			}
		}
	}
}
