using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using HL7LIB;

namespace HL7MSG
{
	/// <summary>
	/// This class is responsible for querying the database table for any outgoing message.
	/// </summary>
	public class OutboundThread : ThreadBase
	{
		/// <summary>
		/// Message creator object
		/// </summary>
		private IMessageCreator _messageCreator;

		/// <summary>
		/// Constructs the outbound thread - calls the base constructor
		/// the sets the configuration file
		/// </summary>
		/// <param name="messCreator">Message creator object</param>
		/// <param name="config">Configuration</param>
		public OutboundThread(IMessageCreator messCreator, global::System.Configuration.Configuration config) : base("Outbound", config)
		{
			this._messageCreator = messCreator;
			this._config = config;
		}

		/// <summary>
		/// Sends a message and listens for a response with the acknowledge
		/// either accept or reject
		/// </summary>
		/// <param name="msg">The outgoing message to send</param>
		/// <param name="config">The configuration file object</param>
		/// <returns>The acknowledge response it was AA, AE or AR</returns>
		private Message SendMessage(Message msg, ConfigurationHandler config)
		{
			byte[] envelopStart = null;
			CheckAndGetPrefixSuffix(ref envelopStart, config.MLPEnvelopePrefix);

			byte[] envelopEnd = null;
			CheckAndGetPrefixSuffix(ref envelopEnd, config.MLPEnvelopeSuffix);

			TcpClient tcpClient = new TcpClient();
			try
			{
				tcpClient.Connect(config.Host, config.RemotePort);
			}
			catch (ArgumentNullException argNullExp)
			{
				tcpClient.Close();
				throw new ArgumentNullException(argNullExp.ParamName, argNullExp.ParamName + " is not between MinPort and MaxPort.: " + argNullExp.Message.ToString());
			}
			catch (ArgumentOutOfRangeException argOutRangeExp)
			{
				tcpClient.Close();
				throw new ArgumentOutOfRangeException(argOutRangeExp.ParamName, argOutRangeExp.ParamName + " is out of range: " + argOutRangeExp.Message.ToString());
			}
			catch(ObjectDisposedException objDisposedExp)
			{
				tcpClient.Close();
				throw new ObjectDisposedException(objDisposedExp.ObjectName, objDisposedExp.ObjectName + "  has been closed: " + objDisposedExp.Message.ToString());
			}
			catch (Exception exp)
			{
				tcpClient.Close();
				throw new Exception("An error occurred while connecting: " + exp.Message.ToString());
			}
			
			try 
			{
                IClientConnection connection = new MLPClientConnecion(tcpClient);
				connection.SendRequest(msg, envelopStart, envelopEnd);

				Message ack = null;
				if(config.ReceiveAcknowledge) // if we need to receive ack
				{
					ack = connection.ReadResponse(config.MessagesVersion, envelopStart, envelopEnd);
					if(ack == null)
					{
						msg.ReadFirstSegm();
						string idString = msg.ReadFieldValue(10);
						throw new ApplicationException("No ACK was recieved in response to outbound message: " + idString);
					}
				}
				return ack;
			}
			finally
			{
				//Disconction the host; a connection the remote side already reset is just closed
				try
				{
					tcpClient.Client.Disconnect(false);
				}
				catch(SocketException)
				{
				}
				//Close the client object
				tcpClient.Close();
			}
		}

		/// <summary>
		/// Getting the status of the message whether it has been
		/// accepted by the remote host or not.
		/// </summary>
		/// <param name="ack">The acknowledge messge to be read</param>
		/// <param name="config">The configuration file object</param>
		/// <returns>DONE if the message has been accepted from the remote host, FAILED if the message has been rejected from the remote host</returns>
		private MessageStatus Ack2QueueStatus(Message ack, ConfigurationHandler config)
		{
			if(ack == null)
			{
				if(config.ReceiveAcknowledge == true)
				{
					Logger.Warning("No ACK recieved for last outbound message while the configuration is set to recieve ACK");
					return MessageStatus.Failed;
				}
				return MessageStatus.Done;
			}

			string segName = ack.ReadFirstSegm();
			while(segName != "")
			{
				if(segName == "MSA")
				{
					string ackResult = ack.ReadFieldValue(1);
					if(ackResult == "AA")
					{
						return MessageStatus.Done;
					}
					else
					{
						return MessageStatus.Failed;
					}
				}
				segName = ack.ReadNextSegment();
			}

			Logger.Error("MSA segment not found in response");
			return MessageStatus.Failed;
		}

		/// <summary>
		/// Updates the queue that is being processed, sets it as Done or Failed
		/// </summary>
		/// <param name="ack">The acknowledge messge to be read</param>
		/// <param name="row">The queue row object that will be updated</param>
		/// <param name="config">The configuration file object</param>
		private void UpdateQueue(Message ack, QueueRow row, ConfigurationHandler config)
		{
			try
			{
				row.Update_date = DateTime.Now;
				row.Status = Ack2QueueStatus(ack, config);
				row.Last_error_code = 0;
				row.Last_error_message = "TBD";
				row.Retry_count++;
				_messageCreator.UpdateQueueRow(row);
			}
			catch(Exception ex)
			{
				// The row was not stored, so it is still in the processing state
				row.Status = MessageStatus.Processing;
				throw new Exception("Error updating QueueStatus: " + ex.ToString());
			}
		}

		/// <summary>
		/// Set the object state (processing state) while processing it (to avoid jumbling of messagesync process)
		/// </summary>
		/// <param name="row">The queue row object that will be updated</param>
		private void SetProcessingState(QueueRow row)
		{
			try
			{
				row.Update_date = DateTime.Now;
				row.Status = MessageStatus.Processing;
				_messageCreator.UpdateQueueRow(row);
			}
			catch(Exception ex)
			{
				throw new Exception("Error setting processing state: " + ex.ToString());
			}
		}
		
		/// <summary>
		/// Getting the queue from the database table "system_config" 
		/// </summary>
		/// <param name="queue">Queue to be proced to get to the queue row and message bytes from queue table</param>
		/// <param name="config">The configuration file object</param>
		private void ProcessQueue(List<QueueRow> queue, ConfigurationHandler config)
		{
			Message msg,ack;
			
			// read all messages from queue
			foreach(QueueRow row in queue)
			{
				try
				{
					SetProcessingState(row);

					//Retreiving the message from the database queue
					msg = _messageCreator.Create(row.Event_type, row.Start_table, row.Start_field, row.Start_value, row.Id.ToString());

					//Sending message using TCP/IP
					ack = SendMessage(msg, config);

					//Updating the queue (whether it is accepted or rejected from the host)
					UpdateQueue(ack, row, config);

					//Logging full text in the event log source
					if(config.LogFullText)
						LogFullText(msg, row.Data_type, ack);
				}
				catch(Exception ex)
				{
					// error occurred so we mark row as failed
					if(row.Status == MessageStatus.Processing)
					{
						row.Status = MessageStatus.Failed;
						row.Retry_count ++;
						row.Last_error_code = 0;
						row.Last_error_message = ex.Message;
						_messageCreator.UpdateQueueRow(row);
						throw ex;
					}
					Logger.Error(_ThreadName + ": " + ex.Message.ToString());
				}
			}
		}

		/// <summary>
		/// Method that is needed for the service thread base to start
		/// the infinite loop of the outbound thread
		/// </summary>
		protected override void ServiceWorkerMethod()
		{
			ConfigurationHandler config = new ConfigurationHandler(_config);

			while(!isStopped)
			{
				try
				{
					List<QueueRow> queue = _messageCreator.GetMessagesQueue();
					if(queue.Count > 0)
					{
						ProcessQueue(queue, config);
					}
					else
					{
						// we sleep for a few seconds to keep CPU low
						Thread.Sleep(config.OutPollSeconds * 1000); //Convert to Miliseconds
						continue;
					}
				}
				catch(ThreadAbortException ex)
				{
					Logger.Information(_ThreadName + ": Aborting. " + ex.Message);
					_WorkerThread.Abort();
					Stop();
				}
				catch (Exception ex)
				{
					// we catch all exceptions because we cannot take down the service for logical errors
					Logger.Error(_ThreadName + ": " + ex.Message.ToString());
				}
			}
		}
	}
}
