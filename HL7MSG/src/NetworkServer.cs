using System;
using System.Net.Sockets;

namespace HL7MSG
{
	/// <summary>
	/// This class encapsualtes a TcpListener object and creates a MLPServerConnection object upon receiving new data from a client.
	/// </summary>
	public class NetworkServer
	{
		private string _hostname;
		private int _port;
		private TcpListener _listener;

		/// <summary>
		/// Constructor takes the hostname and port of the HL7 service
		/// </summary>
		/// <param name="hostname">Name of the local host for the HL7 service</param>
		/// <param name="port">Port number to listen on for the HL7 service</param>
		public NetworkServer(string hostname, int port)
		{
			_hostname = hostname;
			_port = port;
		}

		/// <summary>
		/// Start Listening to incomming messages
		/// </summary>
		/// <param name="SendTimeout">Sending timeout of the socket</param>
		/// <param name="ReceiveTimeout">Receipt timeout of the socket</param>
		public void StartListening(int SendTimeout, int ReceiveTimeout)
		{
			// This overload listens on every local address, so _hostname plays no part in the
			// binding.
			_listener = new TcpListener(_port);   // accept on any IP address

			//New additions to fix a glitch so we can establish a proper
			//connection sending/receiving with the Lab Host
			_listener.Server.SendTimeout = SendTimeout;
			// Both timeouts are set on the listening socket before Start. A value of 0 means no
			// timeout.
			_listener.Server.ReceiveTimeout = ReceiveTimeout;

			_listener.Start();
		}

		/// <summary>
		/// Stop listening to incomming messages
		/// </summary>
		public void StopListening()
		{
			// Calling this before StartListening throws NullReferenceException, because _listener
			// is still null.
			_listener.Stop();
		}


		/// <summary>
		/// A blocking call for client requests that returns a MLPServerConnection
        /// when a client request is received.
		/// </summary>
        /// <returns>
		/// An established IServerConnection instance from the client. A client must contact 
		/// us first. When a request arrives, this method therefore returns a server connection 
		/// instance which can be used by a HL7 server for further reading and responding.
        /// </returns>
		public IServerConnection WaitForConnection()
		{
			Socket clientRequest = null;
			try
			{
                // The Pending check makes this call return at once. It gives null when no client
                // is waiting, so callers must poll.
                if (_listener.Pending()) 
                   clientRequest = _listener.AcceptSocket(); // wait until a client request arrives
			}
			catch (InvalidOperationException _invalidOperationException)
			{
				throw new InvalidOperationException("The listener has not been started with a call to Start: " + _invalidOperationException.Message.ToString());
			}

            if (clientRequest != null)
            {
                return new MLPServerConnection(clientRequest);
            }
            return null;
		}
	}
}
