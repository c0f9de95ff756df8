/*
 * Runs the inbound side of an HL7 link. A worker loop listens on the configured port, accepts one
 * connection at a time and hands each to ServiceRequest. ServiceRequest reads an envelope-framed
 * message, optionally checks its MSH sender and receiver against configuration, passes it to the
 * injected processor and, when acknowledgements are enabled, replies. Each stage signals failure
 * by throwing ApplicationException, after recording an errorType for parse and security failures.
 * The outer catch uses that value to choose an error or reject reply. Configuration is re-read
 * through a new ConfigurationHandler per listener, per request and per acknowledgement.
 */
using System;
using System.Configuration;
using System.Threading;
using HL7LIB;

namespace HL7MSG
{
    public class InboundThread: ThreadBase
    {
        private IMessageProcessor _messageProcessor = null;

        /// <summary>
        /// These numeric modes are matched against config.BasicSecurity. ServiceRequest skips the
        /// check when the setting is zero or below, and any other value outside 1 to 3 makes
        /// ValidateSourceAndTarget fail.
        /// </summary>
        private enum BasicSecurityEnum
        {
            None = 0,
            ValidateSending = 1,
            ValidateRecieving = 2,
            ValidateBoth = 3
        }
		
		public InboundThread(IMessageProcessor messProcessor, Configuration config)
			: base ("Inbound", config)
		{
			_messageProcessor = messProcessor;
			_config = config;
		}
		
        /// <summary>
        /// Handles one connection from read to reply. The order (read, security check, process,
        /// acknowledge) matters because each later step uses inMsg, and a failure at any step skips
        /// the steps after it.
        /// </summary>
        private void ServiceRequest(IServerConnection connection)
        {
            var config = new ConfigurationHandler(_config);
            byte[] envelopeStart = null;
            // The array is passed by ref so the helper can supply the envelope bytes, which are
            // used both for reading the request and for replying.
            CheckAndGetPrefixSuffix(ref envelopeStart, config.MLPEnvelopePrefix);

            byte[] envelopeEnd = null;
            CheckAndGetPrefixSuffix(ref envelopeEnd, config.MLPEnvelopeSuffix);

            Message inMsg = null, outMsg = null;
            // This stays NoError unless a parse or security failure sets it just before throwing,
            // so the outer catch can tell those cases apart.
            AckBuilder.ErrorType errorType = AckBuilder.ErrorType.NoError;

            try
            {
                //Read amd parse the message
                try
                {
                    inMsg = connection.ReadRequest(config.MessagesVersion, envelopeStart, envelopeEnd);
                    
                } 
                catch (ReadMessageException ex)
                {
                    // Keeps whatever message the exception carried so the error reply can still be
                    // built against it. It then rethrows into the outer catch with
                    // MessageParseFailed set.
                    inMsg = ex.Msg;
                    errorType = AckBuilder.ErrorType.MessageParseFailed;
                    throw new ApplicationException("Message Parse Failed");
                }

                //Check if message is valid (basic security test)
                int basicSec = config.BasicSecurity;
                if (basicSec > 0 && !ValidateSourceAndTarget(inMsg, config, basicSec))
                {
                    Logger.Warning("Message failed basic security test. Message text is: " + inMsg.ToString());
                    errorType = AckBuilder.ErrorType.BasicSecurityCheckFailed;
                    throw new ApplicationException("Message failed basic security test");
                }

                //Process message
                try
                {
                    _messageProcessor.Process(inMsg);
                }
                catch (Exception ex)
                {
                    // A processor failure leaves errorType at NoError, so the outer catch answers
                    // it with an AppReject reply carrying the original exception text.
                    throw new ApplicationException(ex.Message);
                }

                if (config.SendAcknowledge)
                {
                    outMsg = BuildAcknowledge (inMsg, errorType, "", AckBuilder.AckCode.AppAck);
                    connection.SendResponse (outMsg, envelopeStart, envelopeEnd);
                }

                // outMsg is set here only when the success acknowledgement was built, so full-text
                // logging needs SendAcknowledge to be on.
                if (config.LogFullText && outMsg != null)
                {
                    LogFullText(inMsg, inMsg.GetMessageType(), outMsg);
                }
            }
            catch(Exception ex)
            {
                string exception = ex.Message.ToString();
                // Strips '|' because this text ends up in an acknowledgement description, where
                // the character would act as an HL7 field separator.
                exception = ExcludeFromString(exception, "|");
                Logger.Error(_ThreadName + ": " + exception);
                if (config.SendAcknowledge)
                {
                    // Only parse failures get AppError. Security failures, processor failures and
                    // any other exception get AppReject. inMsg is still null if ReadRequest threw
                    // anything other than ReadMessageException.
                    if (errorType == AckBuilder.ErrorType.MessageParseFailed)
                    {
                        outMsg = BuildAcknowledge(inMsg, errorType, "Failed to parse incomming messsage buffer, " +  exception, 
                            AckBuilder.AckCode.AppError);
                    }
                    else
                    {
                        outMsg = BuildAcknowledge(inMsg, errorType, "Application Reject Error. The message is not supported. " + exception, 
                            AckBuilder.AckCode.AppReject);
                    }
                    if (outMsg != null && connection != null)
                    {
                        connection.SendResponse(outMsg, envelopeStart, envelopeEnd);
                    }
                }
            }
        }
        /// <summary>
        /// Removes every occurrence of ex. For example, "a|b|c" with "|" gives "abc".
        /// </summary>
        public static string ExcludeFromString(string str, string ex)
        {
            return str.Replace(ex, "");
        }
		
		/// <summary>
		/// Accepts connections until isStopped is set. Each connection is handled synchronously, so
		/// a slow request delays the next accept.
		/// </summary>
		protected override void ServiceWorkerMethod()
		{
            NetworkServer server = null;
            try
            {
                while (!isStopped)
                {
                    var config = new ConfigurationHandler(_config);
                    server = new NetworkServer("localhost", config.ListenerPort);
                    server.StartListening(config.SendTimeout, config.ReceiveTimeout);
                    while (!isStopped)
                    {
                        try
                        {
                            // A null result, whether nothing arrived or the object is not an
                            // MLPServerConnection, waits 100 ms and retries. The using block
                            // disposes each connection after its request.
                            using (MLPServerConnection connection = server.WaitForConnection() as MLPServerConnection)
                            {
                                if (connection == null)
                                {
                                    Thread.Sleep(100);
                                    continue;
                                }
                                ServiceRequest(connection);
                            }
                        }
                        catch (ThreadAbortException ex)
                        {
                            Logger.Information(_ThreadName + ": Aborting. " + ex.Message);
                            _WorkerThread.Abort();
                            Stop();
                        }
                        catch (Exception ex)
                        {
                            // An error from a single connection is logged, and the loop keeps
                            // accepting.
                            Logger.Error(_ThreadName + ": " +  ex.Message.ToString());
                        }
                    }
                }
            }
            catch(ThreadAbortException)
            {
                Stop();
            }
            catch(Exception ex)
            {
                Logger.Error("An error occured in InboundThread main loop: " + ex.Message);
                Stop();
            }
            finally
            {
                // Stops the listener however the loop ended, including after an abort or an error
                // that stopped the thread.
                if (server != null)
                {
                    server.StopListening();
                }
            }
        }

        /// <summary>
        /// Builds from a fresh ConfigurationHandler, so the acknowledgement's version, facility and
        /// application name follow the current configuration.
        /// </summary>
        private AckBuilder GetAckBuilder()
        {
            var config = new ConfigurationHandler(_config);
            AckBuilder builder = new AckBuilder(config.MessagesVersion);
            builder.Facility = config.Facility;
            builder.ApplicationName = config.ApplicationName;

            return builder;
        }

        /// <summary>
        /// Maps ackCode to a builder call. AppAck ignores errorType and errDescription, AppError
        /// builds an error reply, and every other code builds a reject.
        /// </summary>
        private Message BuildAcknowledge(Message msg, AckBuilder.ErrorType errorType, string errDescription, 
            AckBuilder.AckCode ackCode)
        {
            AckBuilder builder = GetAckBuilder();
            Message result = null;

            if (ackCode == AckBuilder.AckCode.AppAck)
            {
                result = builder.BuildAckMessage(msg);
            }
            else if (ackCode == AckBuilder.AckCode.AppError)
            {
                result = builder.BuildErrorMessage(msg, errorType, errDescription);
            }
            else
            {
                result = builder.BuildRejectMessage(msg, errorType, errDescription);
            }
			return result;
        }
		
        /// <summary>
        /// Returns true only when every field for the configured mode matches. Mode 1 compares the
        /// sending app and facility with the Remote settings, mode 2 compares the receiving ones
        /// with the local ApplicationName and Facility, and mode 3 compares both. For example, mode
        /// 2 with receiving application X and ApplicationName Y returns false, which ServiceRequest
        /// turns into a BasicSecurityCheckFailed reject.
        /// </summary>
        private bool ValidateSourceAndTarget(Message inMsg, ConfigurationHandler config, int basicSecurity)
        {
            // Positions reading at the first segment so the MSH_Fields indices below read from it.
            inMsg.ReadFirstSegm();
            string sendingApp = inMsg.ReadFieldValue((int)MSH_Fields.SendingApplication);
  
            string sendingFacil = inMsg.ReadFieldValue((int)MSH_Fields.SendingFacility);
            
            string receivingApp = inMsg.ReadFieldValue((int)MSH_Fields.ReceivingApplicaion);

            string receivingFac = inMsg.ReadFieldValue((int)MSH_Fields.ReceivingFacility);

            switch (basicSecurity)
            {
                case (int)BasicSecurityEnum.ValidateSending:
                    if (config.RemoteAppName != sendingApp || config.RemoteFacility != sendingFacil)
                    {
                        return false;
                    }
                    break;
                case (int)BasicSecurityEnum.ValidateRecieving:
                    if (config.ApplicationName != receivingApp || config.Facility != receivingFac)
                    {
                        return false;
                    }
                    break;
                case (int)BasicSecurityEnum.ValidateBoth:
                    if (config.RemoteAppName != sendingApp || config.RemoteFacility != sendingFacil || config.ApplicationName != receivingApp || config.Facility != receivingFac)
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Starts explicitly at 1, so Ready through Failed take the values 2 to 6.
    /// </summary>
    public enum MessageStatus
    {
        Inserted = 1,
        Ready,
        Error,
        Processing,
        Done,
        Failed
    }

    public enum Acknowledge
    {
        NoAcknowledge = 0,
        Acknowledge
    }

    public enum MaxMessageLength
    {
        Value = 16384
    }
}
