using System;
using System.Configuration;
using System.Threading;
using HL7LIB;

namespace HL7MSG
{
	/// <summary>
	/// Provides lifecycle control methods and is extended by
	/// classes that encapsulate thread duties.
	/// </summary>
	public class ThreadBase : IThreadInterface
	{
		/// <summary>
		/// Property used to indicate whether thread is running.
		/// </summary>
		public static bool IsRunning { get { return !isStopped; } }

		/// <summary>
		/// Thread access member.
		/// </summary>
		protected Thread				_WorkerThread;

		/// <summary>
		/// Property used to indicate whether thread is running.
		/// </summary>
		protected static bool			isStopped;

		/// <summary>
		/// Configuration of the AppConfig file
		/// </summary>
		protected Configuration _config;

		///<summary>
		/// Name of the thread to use when logging
		///</summary>
		protected string				_ThreadName = "";
		/// <summary>
		/// Construct a ThreadBase.
		/// </summary>
		/// <param name="threadName">Name of thread to use when logging</param>
		/// <param name="config">Name of the configuration mapping</param>
		public ThreadBase(string threadName, Configuration config)
		{
			_ThreadName = threadName;
			_config = config;
		}

		///<summary>
		///Reset the configuration
		///</summary>
		public void ResetConfig(Configuration config)
		{
			_config = config;
		}

		///<summary>
		///Provides the workerMethod that is expected to loop infinitely until
		///its thread is destroyed.
		///</summary>
		protected virtual void ServiceWorkerMethod() {}

		/// <summary>
		/// Start the service.
		/// </summary>
		public void Start()
		{
			// The flag is static, so this and Stop affect IsRunning for every ThreadBase instance.
			isStopped = false;
			// A new thread is created only when there is none yet or the last one is unstarted or
			// finished. Calling Start while one runs starts nothing new.
			if (_WorkerThread == null || (_WorkerThread.ThreadState & (ThreadState.Unstarted | ThreadState.Stopped)) != 0)
			{
				// create a thread object
				_WorkerThread = new Thread(new ThreadStart(ServiceWorkerMethod));

				// start the thread executing
				_WorkerThread.Start();

				// Log that the thread has started
				if (_WorkerThread != null) {Logger.Information(_ThreadName + " thread started.");}
			}
		}


		/// <summary>
		/// Stop the service.
		/// </summary>
		public void Stop()
		{
			isStopped = true;
			if (_WorkerThread != null && _WorkerThread.IsAlive)
			{
				// Any exception from Abort is ignored, and the stop is still logged.
				try{_WorkerThread.Abort();} catch(Exception){}
				Logger.Information(_ThreadName + " thread stopped.");
			}
		}

		/// <summary>
		/// Pause the service.
		/// </summary>
		public void Pause()
		{
			Logger.Information(_ThreadName + " thread paused.");
		}

		/// <summary>
		/// Resume the service.
		/// </summary>
		public void Resume()
		{
			Logger.Information(_ThreadName + " thread resumed.");
		}

		/// <summary>
		/// Logs the full text string that is passed on.
		/// An Event log is then written with the logged text.
		/// </summary>
		/// <param name="msg">messgae to log in HL7</param>
		/// <param name="eventType">The trigger event type string</param>
		/// <param name="ack">The ack message received</param>
		protected unsafe void LogFullText(Message msg, string eventType, Message ack)
		{
			try
			{
				// One 16384-byte buffer serves both the message and the ack. messageString is
				// built before the ack overwrites the buffer.
				byte[] msgBytes = new byte[MLPParser.MessageMaxLength];
				int nByte;
				string messageString;
				string ackString = "";
				//Serialize the message to bytes
				fixed (byte *hl7_bytes = msgBytes)
				{
					//Write the bytes to the buffer
					nByte = msg.WriteHL7Message(hl7_bytes , msgBytes.Length);
					//Encode the byets to string
					messageString = new string((sbyte *)hl7_bytes, 0 , nByte);
				}
				if(ack != null)
				{
					fixed (byte *hl7_bytes = msgBytes)
						{
							//Write the bytes to the buffer
							nByte = ack.WriteHL7Message(hl7_bytes , msgBytes.Length);
							ackString = new string((sbyte *)hl7_bytes, 0 , nByte);
						}
				}

				ConfigurationHandler configuration = new ConfigurationHandler(_config);
				// Only the exact thread name "inbound" logs RemotePort. Every other name logs
				// ListenerPort.
				string logType = string.Empty;
				
				//Determning the type of message type (i.e. Inbound or Outbound)
				if(this._ThreadName.CompareTo("inbound") == 0)
				{
					//Retreiving Inbound information
					logType = DateTime.Now.ToString() + " " + configuration.Host + ":" + configuration.RemotePort + " " + eventType + " " + messageString + " " + ackString;
				}
				else
				{
					//Retreiving Outbound information
					logType = DateTime.Now.ToString() + " " + configuration.Host + ":" + configuration.ListenerPort + " " + eventType + " " + messageString + " " + ackString;
				}

				Logger.Information(logType);
			}
			catch(Exception ex)
			{
				// Every failure is rethrown as a plain Exception, with the original text inside
				// the message.
				throw new Exception("Error logging full text: " + ex.ToString());
			}
		}

		/// <summary>
		/// Used to unmask the envelope sent as a string and save it as
		/// a pre/suffix array of bytes for later comparision with teh message
		/// being sent in order to remove the envelop from the message.
		/// </summary>
		/// <param name="PrefSuff">Byte array to save the result in, if no
		/// pref/suffix then an empteu array is created.</param>
		/// <param name="StrToParse">Pre/suffix in string format to convert
		/// to an array of bytes</param>
		protected void CheckAndGetPrefixSuffix(ref byte[] PrefSuff, string StrToParse)
		{
			// Two passes are made: the first counts the non-empty tokens to size the array, the
			// second parses them. "10  20", with a double space, gives two bytes, 0x10 and 0x20.
			try
			{
				//Parsing pre/suffix envelopes
				string[] tempEnvelope = StrToParse.Split(' ');

				//Getting the real number of caracters in the array
				int byteCount = 0;
				for(int i = 0; i < tempEnvelope.Length; i++)
				{
					if(tempEnvelope[i] != "")
					{
						byteCount++;
					}
				}

				//Initializing array with the real number of arguments
				PrefSuff = new byte[byteCount];

				//Parsing pre/suffixes
				byteCount = 0;
				for(int i = 0; i < tempEnvelope.Length; i++)
				{
					if(tempEnvelope[i] != "")
					{
						PrefSuff[byteCount] = Convert.ToByte(tempEnvelope[i], 16);
						byteCount++;
					}
				}
			}
			catch (Exception ex)
			{
				// Only the message text is kept. The original exception type, such as
				// FormatException or OverflowException, is lost.
				throw new Exception(ex.Message);
			}
		}
	}
}
