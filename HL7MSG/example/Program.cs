using System;
using System.Collections.Generic;
using System.Configuration;
using HL7LIB;
using HL7MSG;

namespace HL7MSGExample
{
    /// <summary>
    /// The caller's part of HL7MSG: starts the listener with a processor that prints what it
    /// accepts, and the sender with an in-memory queue of one ADT message per event type given on
    /// the command line, until Enter is pressed.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConfigurationHandler settings = new ConfigurationHandler(config);
            InboundThread inbound = new InboundThread(new PrintingProcessor(), config);
            OutboundThread outbound = new OutboundThread(new MemoryQueue(config, args), config);
            inbound.Start();
            outbound.Start();
            Console.WriteLine("Listening on port " + settings.ListenerPort + ", sending to " + settings.Host + ":" +
                settings.RemotePort + ". Press Enter to stop.");
            Console.ReadLine();
            outbound.Stop();
            inbound.Stop();
        }
    }

    /// <summary>
    /// Prints the type and control id of each message the listener accepts.
    /// </summary>
    public class PrintingProcessor : IMessageProcessor
    {
        public void Process(Message inMessage)
        {
            inMessage.ReadFirstSegm();
            Console.WriteLine("Accepted " + inMessage.GetMessageType() + " " + inMessage.ReadFieldValue(10));
        }
    }

    /// <summary>
    /// An in-memory queue: one Ready row per event type; each row's status is printed as the
    /// sender updates it.
    /// </summary>
    public class MemoryQueue : IMessageCreator
    {
        private List<QueueRow> _rows = new List<QueueRow>();
        private Configuration _config;
        private Flavor _flavor;

        public MemoryQueue(Configuration config, string[] eventTypes)
        {
            _config = config;
            string path = Environment.GetCommandLineArgs()[0];
            path = path.Remove(path.LastIndexOf("\\") + 1);
            _flavor = new Flavor(path, new ConfigurationHandler(config).MessagesVersion);
            foreach (string eventType in eventTypes)
            {
                _rows.Add(new QueueRow { Id = _rows.Count + 1, Status = MessageStatus.Ready, Creation_date = DateTime.Now,
                    Event_type = eventType, Data_type = "ADT^" + eventType });
            }
        }

        public List<QueueRow> GetMessagesQueue()
        {
            return _rows.FindAll(row => row.Status == MessageStatus.Ready);
        }

        public void UpdateQueueRow(QueueRow rowToUpdate)
        {
            Console.WriteLine("Row " + rowToUpdate.Id + " " + rowToUpdate.Data_type + ": " + rowToUpdate.Status +
                (rowToUpdate.Status == MessageStatus.Failed ? " (" + rowToUpdate.Last_error_message + ")" : ""));
        }

        /// <summary>
        /// Builds ADT^EventType with the control id, from this application to the remote one.
        /// </summary>
        public Message Create(string EventType, string StartTable, string StartField, long StartValue, string MessageControlID)
        {
            ConfigurationHandler settings = new ConfigurationHandler(_config);
            string now = DateTime.Now.ToString("yyyyMMddHHmmss");

            Message msg = new Message(_flavor);
            msg.InsertSegment("MSH");
            msg.PutField("|", 1, 0);
            msg.PutField("^~\\&", 2, 0);
            msg.PutField(settings.ApplicationName, 3, 0);
            msg.PutField(settings.Facility, 4, 0);
            msg.PutField(settings.RemoteAppName, 5, 0);
            msg.PutField(settings.RemoteFacility, 6, 0);
            msg.PutField(now, 7, 0);
            msg.PutComponent("ADT", 9, 0);
            msg.PutComponentN(EventType, 9, 1);
            msg.PutField(MessageControlID, 10, 0);
            msg.PutField("P", 11, 0);
            msg.PutField("2.3.1", 12, 0);
            msg.InsertSegment("EVN");
            msg.PutField(EventType, 1, 0);
            msg.PutField(now, 2, 0);
            msg.InsertSegment("PID");
            msg.PutField("1", 1, 0);
            msg.PutField(MessageControlID, 3, 0);
            msg.PutField("Doe^John", 5, 0);
            msg.InsertSegment("PV1");
            msg.PutField("1", 1, 0);
            msg.PutField("O", 2, 0);
            return msg;
        }
    }
}
