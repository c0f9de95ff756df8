using System;
using System.Diagnostics;

namespace HL7MSG

{
	/// <summary>
	/// Writes errors to the Event Log
	/// </summary>
	public static class Logger  
	{
        /// <summary>
        /// Name of the event log and of its source.
        /// </summary>
		private const string LOG_NAME = "PRIBEREX";

        /// <summary>
        /// Start the event log.
        /// </summary>
		private static bool _started = true;

        /// <summary>
        /// The event log written to.
        /// </summary>
		private static EventLog mLog;

        /// <summary>
        /// Handler of the LogEvent event.
        /// </summary>
        public delegate void LogEventHandler(LogEventArgs e);

        /// <summary>
        /// Raised for every entry written to the event log.
        /// </summary>
        public static event LogEventHandler LogEvent;

        /// <summary>
        /// The type and text of a written entry.
        /// </summary>
        public class LogEventArgs : EventArgs
        {
            public EventLogEntryType Type { get; private set; }
            public string Message { get; private set; }

            public LogEventArgs(EventLogEntryType type, string message)
            {
                Type = type;
                Message = message;
            }
        }

        /// <summary>
        /// Sets and gets the event log.
        /// </summary>
        public static bool Started 
        { 
            get { return _started; }
            set { _started = value;}
        }

		/// <summary>
		/// Static constructor
		/// </summary>
		static Logger()
		{
			// If the Event Source does not yet exists
			// then create it
			if( ! EventLog.SourceExists( LOG_NAME ) )
			{   
                // Use the constructor that takes
                // the source name and the log name
                EventSourceCreationData eventSource = new EventSourceCreationData( LOG_NAME, LOG_NAME);
				// Creating a source needs rights to write the event log registration. This runs in
				// the static constructor, so a failure here makes every later use of Logger throw
				// TypeInitializationException.
				EventLog.CreateEventSource( eventSource );
			}

            //Set included constants for the local event log and source.
			mLog = new System.Diagnostics.EventLog( LOG_NAME );
			// The source and the log share one name, so entries land in that custom log.
			mLog.Source = LOG_NAME;
		}

		/// <summary>
		/// Writes informational entry to Event Log
		/// </summary>
        /// <param name="message">The message.</param>
		public static void Information( string message )
		{
			Write( message , EventLogEntryType.Information );
		}

        /// <summary>
        /// Writes warning entry to Event Log
        /// </summary>
        /// <param name="message">The message.</param>
		public static void Warning( string message )
		{
			Write( message , EventLogEntryType.Warning );
		}

        /// <summary>
        /// Writes error entry to Event Log
        /// </summary>
        /// <param name="message">The message.</param>
		public static void Error( string message )
		{
			Write( message , EventLogEntryType.Error );
		}

        /// <summary>
        /// Writes the event to the Event Log
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="eventLogEntryType">The type of EventLog entry.</param>
		private static void Write( string message , EventLogEntryType eventLogEntryType)
		{
			// While Started is false, nothing is written and LogEvent is not raised.
			if( Started )
			{
				// The lock serialises writes from concurrent threads on the one shared EventLog.
				lock(mLog)
				{
					try{
					//Write information to the local event log
					mLog.WriteEntry( message , eventLogEntryType );
					}catch(Exception ex){ throw ex; }
				}
				// Copying to a local keeps an unsubscribe on another thread from nulling the event
				// between the check and the call. Subscribers run outside the lock, and only after
				// the write succeeded.
				LogEventHandler handler = LogEvent;
				if( handler != null )
				{
					handler( new LogEventArgs( eventLogEntryType, message ) );
				}
			}
		}
	}
}
