using System;
using System.Configuration;

namespace HL7MSG
{
	/// <summary>
	/// Summary description for ConfigurationHandler.
	/// </summary>
	public class ConfigurationHandler
	{
		/// <summary>
		/// Every property reads the configuration on each call. A missing key throws on .Value, and
		/// that exception, like a parse failure, is caught and replaced by the property's default.
		/// </summary>
		private Configuration _config;

		//Local info
		/// <summary>
		/// Returns simple values like facility for the local machine
		/// </summary>
		public string Facility
		{
			get 
			{
				try
				{
					return _config.AppSettings.Settings["Facility"].Value;
				}
				catch(Exception)
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Returns the application name for the local machine
		/// </summary>
		public string ApplicationName
		{
			get
			{
				try
				{
					return _config.AppSettings.Settings["ApplicationName"].Value;
				}
				catch(Exception)
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Returns the port number for the local machine (Listener port)
		/// </summary>
		public int ListenerPort
		{
			get
			{
				try
				{
					// A missing or non-numeric ListenerPort falls back to 8080.
					return Convert.ToInt32(_config.AppSettings.Settings["ListenerPort"].Value);
				}
				catch(Exception)
				{
					return 8080;
				}
			}
		}

		/// <summary>
		/// Returns the host's name of the local machine
		/// </summary>
		public string Host
		{
			get
			{
				try
				{
					return _config.AppSettings.Settings["HostName"].Value;
				}
				catch(Exception)
				{
					return "";
				}
			}
		}



		//Remote machine info



		/// <summary>
		/// Returns the remote machine application name (string)
		/// </summary>
		public string RemoteAppName
		{
			get
			{
				try
				{
					return _config.AppSettings.Settings["RemoteApplicationName"].Value;
				}
				catch(Exception)
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Returns the remote machine facility (string)
		/// </summary>
		public string RemoteFacility
		{
			get
			{
				try
				{
					return _config.AppSettings.Settings["RemoteApplicationFacility"].Value;
				}
				catch(Exception)
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Returns the remote machine application port (int)
		/// </summary>
		public int RemotePort
		{
			get
			{
				try
				{
					// A missing or non-numeric RemoteApplicationPort falls back to 8085.
					return Convert.ToInt32(_config.AppSettings.Settings["RemoteApplicationPort"].Value);
				}
				catch(Exception)
				{
					return 8085;
				}
			}
		}

		/// <summary>
		/// Returns true or false on weather to send an acknowledge message
		/// </summary>
		public bool SendAcknowledge
		{
			get
			{
				try
				{
					// Only the exact lower-case "true" gives true, so "True" or "1" read as false.
					// A missing key gives true. The two flags below follow the same rule.
					return (_config.AppSettings.Settings["SendAcknowledge"].Value == "true" ? true : false);
				}
				catch(Exception)
				{
					return true;
				}
			}
		}
		
		/// <summary>
		/// Returns true or false on weather to recieve an acknowledge message
		/// </summary>
		public  bool ReceiveAcknowledge
		{
			get
			{
				try
				{
					return (_config.AppSettings.Settings["ReceiveAcknowledge"].Value == "true" ? true : false);
				}
				catch(Exception)
				{
					return true;
				}
			}
		}


		/// <summary>
		/// Returns true or false depending on weather to LogFullText or not
		/// </summary>
		public bool LogFullText
		{
			get
			{
				try
				{
					return (_config.AppSettings.Settings["LogFullText"].Value == "true" ? true : false);
				}
				catch(Exception)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Returns the basic security for the messages
		/// </summary>
		public int BasicSecurity
		{
			get
			{
				try
				{
					// A missing or invalid BasicSecurity value gives 0.
					return Convert.ToInt32(_config.AppSettings.Settings["BasicSecurity"].Value);
				}
				catch(Exception)
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Returns the number of seconds for sending outgoing messages
		/// </summary>
		public int OutPollSeconds
		{
			get
			{
				try
				{
					return Convert.ToInt32(_config.AppSettings.Settings["OutPollSeconds"].Value);
				}
				catch(Exception)
				{
					return 1;
				}
			}
		}
        
		/// <summary>
		/// Returns the maximum retries
		/// </summary>
		public int MaximumRetries
		{
			get
			{
				try
				{
					return Convert.ToInt32(_config.AppSettings.Settings["MaxRetries"].Value);
				}
				catch(Exception)
				{
					return 3; 
				}
			}
		}
 
		/// <summary>
		/// Returns the retry frequency
		/// </summary>
		public int RetryFrequency
		{
			get
			{
				try
				{
					return Convert.ToInt32(_config.AppSettings.Settings["RetryFreq"].Value);
				}
				catch(Exception)
				{
					return 5;
				}
			}
		}

		/// <summary>
		/// Returns the message version (editing .251)
		/// </summary>
		public  string MessagesVersion
		{
			get
			{
				try
				{	
					string ver;
					ver = _config.AppSettings.Settings["MsgConfigVersion"].Value;
					// "251" becomes ".251", and ".251" is kept as it is. An empty value makes
					// Substring throw, so the catch returns "".
					if(ver.Substring(0,1) != ".")
						ver = "." + ver;
					return ver;
				}
				catch(Exception)
				{
					return "";
				}
			}
		}
 
		/// <summary>
		/// Returns the pre-envelope of the message
		/// </summary>
		public string MLPEnvelopePrefix
		{
			get
			{
				try
				{
					return _config.AppSettings.Settings["MLPEnvelopePrefix"].Value;
				}
				catch(Exception)
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Returns the post envelope of the message
		/// </summary>
		public string MLPEnvelopeSuffix
		{
			get
			{
				try
				{
					return _config.AppSettings.Settings["MLPEnvelopeSuffix"].Value;
				}
				catch(Exception)
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Returns the name of the XML mapping document
		/// </summary>
		public string MappingXMLName
		{
			get
			{
				try
				{
					return _config.AppSettings.Settings["MappingXMLName"].Value;
				}
				catch(Exception)
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Returns the connection string of the database
		/// </summary>
		public string ConnectionString
		{
			get
			{
				try
				{
					// Read from the connectionStrings section, not appSettings. A missing entry
					// gives "".
					return _config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString;
				}
				catch(Exception)
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Returns the time out of the sending a message from the outbound service
		/// </summary>
		public int SendTimeout
		{
			get
			{
				try
				{
					// The default of 0 means no timeout once it is applied to a socket's
					// SendTimeout or ReceiveTimeout.
					return Convert.ToInt32(_config.AppSettings.Settings["SendConnectionTimeout"].Value);
				}
				catch(Exception)
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Returns the time out of the receipt of a message in the inbound service
		/// </summary>
		public int ReceiveTimeout
		{
			get
			{
				try
				{
					return Convert.ToInt32(_config.AppSettings.Settings["ReceiveConnectionTimeout"].Value);
				}
				catch(Exception)
				{
					return 0;
				}
			}
		}


		/// <summary>
		/// Turns a separator setting of hex byte tokens, as the envelope settings use them, into
		/// its text: "0xD" gives "\r".
		/// </summary>
		/// <param name="setting">Space separated hex byte tokens</param>
		/// <returns>The separator text</returns>
		public static string GetSegmentSeparator(string setting)
		{
			string separator = "";
			// Runs of spaces yield no tokens, so an empty or all-space setting returns "". A token
			// whose value does not fit in a byte throws OverflowException, and a non-hex token
			// throws FormatException.
			foreach(string token in setting.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries))
			{
				separator += (char)Convert.ToByte(token, 16);
			}
			return separator;
		}

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="config">The configuration name to load</param>
		public ConfigurationHandler(Configuration config)
		{
			_config = config;
		}
	}
}
