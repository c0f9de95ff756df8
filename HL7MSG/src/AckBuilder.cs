using System;
using System.Collections.Generic;
using HL7LIB;

namespace HL7MSG
{
    /// <summary>
    /// Summary description for AckBuilder.
    /// </summary>
    public class AckBuilder
    {
        /// <summary>
        /// Loaded once in the constructor and used for every ack this builder makes, whatever
        /// version the incoming message has.
        /// </summary>
        private Flavor flv;
        private string _appName;
        private string _facility;

        /// <summary>
        /// Set or get the application name
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return _appName;
            }
            set
            {
                _appName = value;
            }
        }

        /// <summary>
        /// Set or get the facility name
        /// </summary>
        public string Facility
        {
            get
            {
                return _facility;
            }
            set
            {
                _facility = value;
            }
        }

        /// <summary>
        /// The "MSA" segment ACK codes.
        /// </summary>
        public enum AckCode
        {
            /// <summary>
            /// Message accepted by the receiving end.
            /// </summary>
            AppAck,
            /// <summary>
            /// An error occurred.
            /// </summary>
            AppError,
            /// <summary>
            /// Message rejected by the receiving end.
            /// </summary>
            AppReject,
        }

        /// <summary>
        /// Describes the error type.
        /// </summary>
        public enum ErrorType
        {
            /// <summary>
            /// Nothing is wrong.
            /// </summary>
            NoError,
            /// <summary>
            /// Message was corrupted.
            /// </summary>
            MessageParseFailed,
            /// <summary>
            /// Message type (MSH-#9) not supported.
            /// </summary>
            MessageTypeNotSupported,
            /// <summary>
            /// Basic MessageSecurity check failed (see trigger in MSH-#9).
            /// </summary>
            BasicSecurityCheckFailed,
        }

        /// <summary>
        /// Construct an ack builder
        /// </summary>
        /// <param name="MsgVersion">The version of the HL7 message</param>
        public AckBuilder(string MsgVersion)
        {
            // The directory of the running executable, keeping its trailing backslash, is where
            // Flavor looks. With no backslash in the path, LastIndexOf gives -1 and the path
            // becomes empty.
            string path = System.Environment.GetCommandLineArgs()[0];
            path = path.Remove(path.LastIndexOf("\\") + 1);
            flv = new Flavor(path, MsgVersion);
        }

        /// <summary>
        /// Returns a data/time stamp for message logging and timing
        /// </summary>
        /// <returns>Date/Time string</returns>
        private string GetDateTimeStampString()
        {
            DateTime currTime = DateTime.Now;
            // The stamp is 12 digits (yyyyMMddHHmm) in local time, with no seconds. A time of 9:05
            // ends the stamp in "0905".
            return currTime.Year.ToString("D4") + currTime.Month.ToString("D2") +
                currTime.Day.ToString("D2") + currTime.Hour.ToString("D2") +
                currTime.Minute.ToString("D2");
        }

        #region BuildAckMethods

        /// <summary>
        /// Builds an acknowledge message
        /// </summary>
        /// <param name="msg">Message to build acknowledge for</param>
        /// <returns>Acknowledge message</returns>
        public Message BuildAckMessage(Message msg)
        {
            return BuildSpecificMessage(msg, AckCode.AppAck, ErrorType.NoError, "");
        }

        /// <summary>
        /// Builds an error message
        /// </summary>
        /// <param name="msg">Message to build error for</param>
        /// <param name="errType">Error type as per a list of options as listed in this file</param>
        /// <param name="explain">Explanation of the error (arbitrary)</param>
        /// <returns>error message</returns>
        public Message BuildErrorMessage(Message msg, ErrorType errType, string explain)
        {
            return BuildSpecificMessage(msg, AckCode.AppError, errType, explain);
        }

        /// <summary>
        /// Builds a reject message
        /// </summary>
        /// <param name="msg">Message to build reject for</param>
        /// <param name="errType">Error type as per a list of options as listed in this file</param>
        /// <param name="explain">Explanation of the error (arbitrary)</param>
        /// <returns>reject message</returns>
        public Message BuildRejectMessage(Message msg, ErrorType errType, string explain)
        {
            return BuildSpecificMessage(msg, AckCode.AppReject, errType, explain);
        }

        /// <summary>
        /// Builds a specific message with the mapped error code
        /// provided from the remote machine
        /// </summary>
        /// <param name="msg">Message to build the mapped error code for</param>
        /// <param name="ackType">The acknowledge type to send within the 
        /// message as follow: AA, EA, or AR</param>
        /// <param name="errType">Error type as per a list of options as listed in this file</param>
        /// <param name="explain">Explanation of the error (arbitrary)</param>
        /// <returns>Specific error message (AA, EA, or AR)</returns>
        private Message BuildSpecificMessage(Message msg, AckCode ackType, ErrorType errType, string explain)
        {
            // Every ack built here gets this same value in MSH field 10.
            string errCode = "1"; //default error code

            // build ack message
            msg.ReadFirstSegm();
            // Reads after ReadFirstSegm come from the incoming MSH. Its field 10 is kept so it can
            // be echoed in MSA field 2.
            string idString = msg.ReadFieldValue(10);

            // The ack uses this builder's Flavor, not the Flavor of the incoming message.
            Message message = new Message(flv);
            message.InsertSegment("MSH");
            // Fields 1 and 2 carry the field separator and the encoding characters. Field reads on
            // the other side depend on them.
            message.PutField("|", 1, 0);
            message.PutField("^~\\&", 2, 0);
            message.PutField(this.ApplicationName, 3, 0);
            message.PutField(this.Facility, 4, 0);
            // The incoming sender (fields 3 and 4) becomes the ack's receiver (fields 5 and 6), so
            // the reply is addressed back to the sender.
            message.PutField(msg.ReadFieldValue(3), 5, 0);
            message.PutField(msg.ReadFieldValue(4), 6, 0);
            message.PutField(GetDateTimeStampString(), 7, 0);
            message.PutComponent("ACK", 9, 0);
            // Field 9 gets "ACK" followed by a component copied from the incoming field 9.
            message.PutComponentN(msg.ReadComponentValue(9, 1, 2, 0), 9, 1);
            message.PutField(errCode, 10, 0);
            message.PutField(msg.ReadFieldValue(11), 11, 0);
            message.PutField(msg.ReadFieldValue(12), 12, 0);
            // The PutField calls after this go into MSA, the segment just inserted.
            message.InsertSegment("MSA");

            // There is no default branch. A value outside the three codes leaves MSA field 1
            // empty.
            switch (ackType)
            {
                case AckCode.AppAck:
                    message.PutField("AA", 1, 0);
                    break;
                case AckCode.AppError:
                    message.PutField("AE", 1, 0);
                    break;
                case AckCode.AppReject:
                    message.PutField("AR", 1, 0);
                    break;
            }

            message.PutField(idString, 2, 0);
            // Only a non-empty explanation is written to MSA field 3. A null explanation is not
            // equal to "" and is passed to PutField.
            if (explain != "")
                message.PutField(explain, 3, 0);

            return message;
        }
        #endregion
    }
}
