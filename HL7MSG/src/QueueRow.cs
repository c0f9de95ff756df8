using System;

namespace HL7MSG
{
	/// <summary>
	/// Summary description for QueueRow.
	/// </summary>
	public class QueueRow
	{
		/// <summary>
		/// A plain holder: setters store values unchecked. Until they are set, strings are null,
		/// dates are DateTime.MinValue and numbers are 0.
		/// </summary>
		private long que_id;
		/// <summary>
		/// Until it is set, Status holds the zero value of MessageStatus.
		/// </summary>
		private MessageStatus que_status;
		private DateTime que_creation_date;
		private string que_event_type;
		private string que_start_table;
		private string que_start_field;
		private long que_start_value;
		private DateTime que_update_date;
		private string que_data_type;
		/// <summary>
		/// Nothing here increments or limits this count. It changes only through the setter.
		/// </summary>
		private int que_retry_count;
		private long que_last_error_code;
		private string que_last_error_message;
		
		/// <summary>
		/// Method to perform SET and GET of the ID of the queue
		/// </summary>
		public long Id
		{
			get
			{
				return que_id;
			}
			set
			{
				que_id = value;
			}
		}

		/// <summary>
		/// Method to perform SET and GET of the status of the queue that is in process from System Config
		/// </summary>
		public MessageStatus Status
		{
			get
			{
				return que_status;
			}
			set
			{
				que_status = value;
			}
		}
		
		/// <summary>
		/// Method to perform SET and GET of the creation date of the queue that is in process from System Config
		/// </summary>
		public DateTime Creation_date
		{
			get
			{
				return que_creation_date;
			}
			set
			{
				que_creation_date = value;
			}
		}
		
		/// <summary>
		/// Method to perform SET and GET of the type of event of the queue that is in process from System Config
		/// </summary>
		public string Event_type
		{
			get
			{
				return que_event_type;
			}
			set
			{
				que_event_type = value;
			}
		}

		/// <summary>
		/// Method to perform SET and GET of the name of the table in the database that is in process from System Config
		/// </summary>
		public string Start_table
		{
			get
			{
				return que_start_table;
			}
			set
			{
				que_start_table = value;
			}
		}
		
		/// <summary>
		/// Method to perform SET and GET of the field name to look for in the table of the database that is in process from System Config
		/// </summary>
		public string Start_field
		{
			get
			{
				return que_start_field;
			}
			set
			{
				que_start_field = value;
			}
		}
		
		/// <summary>
		/// Method to perform SET and GET of the field value to look for in the "start-field" of the database that is in process from System Config
		/// </summary>
		public long Start_value
		{
			get
			{
				return que_start_value;
			}
			set
			{
				que_start_value = value;
			}
		}

		/// <summary>
		/// Method to perform SET and GET of the last date update for the messages of the queue that is in process from System Config
		/// </summary>
		public DateTime Update_date
		{
			get
			{
				return que_update_date;
			}
			set
			{
				que_update_date = value;
			}
		}
		
		/// <summary>
		/// Method to perform SET and GET of the type of data of the queue that is in process from System Config
		/// </summary>
		public string Data_type
		{
			get
			{
				return que_data_type;
			}
			set
			{
				que_data_type = value;
			}
		}

		/// <summary>
		/// Method to perform SET and GET of the number of the retry counter of the queue that is in process from System Config
		/// </summary>
		public int Retry_count
		{
			get
			{
				return que_retry_count;
			}
			set
			{
				que_retry_count = value;
			}
		}
		
		/// <summary>
		/// Method to perform SET and GET of the last error code of the queue that is in process from System Config
		/// </summary>
		public long Last_error_code
		{
			get
			{
				return que_last_error_code;
			}
			set
			{
				que_last_error_code = value;
			}
		}

		/// <summary>
		/// Method to perform SET and GET of the last error message of the queue that is in process from System Config
		/// </summary>
		public string Last_error_message
		{
			get
			{
				return que_last_error_message;
			}
			set
			{
				que_last_error_message = value;
			}
		}
	}
}
