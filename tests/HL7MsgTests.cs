/*
 * Runs the HL7MSG example's listener, sender and MLP connections over loopback sockets. Listener
 * tests send messages through TestData.Exchange and check the MSA code of each ACK. Between
 * exchanges they change the configuration and the processor's Fail flag without restarting the
 * listener. Sender tests fill a MemoryQueue, start OutboundThread against a listener, a silent
 * socket or a closed port, and poll until every row reaches Done or Failed. The remaining tests
 * drive MLPServerConnection through a socket pair, convert the separator setting, split editor
 * text into messages and encode HL7 v2 XML. Threads are stopped in finally blocks, so a failed
 * assertion does not leave them holding ports.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using HL7LIB;
using HL7MSG;
using HL7MSGExample;
using Xunit;

public class HL7MsgTests
{
	/// <summary>The example's processor, refusing every message while Fail is set.</summary>
	class SwitchableProcessor : IMessageProcessor
	{
		/// <summary>
		/// Process reads Fail on every call, so the test can switch it between exchanges.
		/// </summary>
		public bool Fail;

		public void Process(Message inMessage)
		{
			if (Fail)
			{
				throw new InvalidOperationException("refused");
			}
			new PrintingProcessor().Process(inMessage);
		}
	}

	[Fact]
	public void ListenerAnswersWithTheAckCodes()
	{
		Configuration config = TestData.Config();
		int port = new ConfigurationHandler(config).ListenerPort;
		SwitchableProcessor processor = new SwitchableProcessor();
		InboundThread inbound = new InboundThread(processor, config);
		inbound.Start();
		try
		{
			string ack = TestData.Exchange(port, TestData.Adt);
			// The ACK carries a 12-digit time in MSH-7 and echoes the sample's control ID MSG1 in
			// MSA-2.
			Assert.Matches(@"^MSH\|\^~\\&\|HL7MSG\|EXAMPLE\|SND\|SFAC\|\d{12}\|\|ACK\^A01\|1\|P\|2\.3\.1\rMSA\|AA\|MSG1\r$", ack);

			// An unknown type gives AE together with the control ID. Text that cannot be parsed
			// also gives AE, but the control ID is empty because none could be read.
			Assert.Contains("MSA|AE|MSG1|", TestData.Exchange(port, TestData.Adt.Replace("ADT^A01", "ADT^Z99")));
			Assert.Contains("MSA|AE||", TestData.Exchange(port, "not a message"));

			// The listener reads the setting while running. With value 2 it rejects the sample,
			// which names RCV|RFAC as receiver, but accepts it once the receiver is
			// HL7MSG|EXAMPLE, the names the ACK uses as sender.
			config.AppSettings.Settings["BasicSecurity"].Value = "2";
			Assert.Contains("MSA|AR|MSG1|", TestData.Exchange(port, TestData.Adt));
			Assert.Contains("MSA|AA|", TestData.Exchange(port, TestData.Adt.Replace("RCV|RFAC", "HL7MSG|EXAMPLE")));
			config.AppSettings.Settings["BasicSecurity"].Value = "0";

			processor.Fail = true;
			// An exception from the processor becomes AR, with a fixed text followed by the
			// exception message.
			Assert.Contains("MSA|AR|MSG1|Application Reject Error. The message is not supported. refused", TestData.Exchange(port, TestData.Adt));
			processor.Fail = false;

			config.AppSettings.Settings["SendAcknowledge"].Value = "false";
			// With SendAcknowledge off, no reply comes, and Exchange returns null.
			Assert.Null(TestData.Exchange(port, TestData.Adt));
		}
		finally
		{
			TestData.Stop(inbound);
		}
	}

	/// <summary>The example's queue, failing to store the first row that is done.</summary>
	class FailingStoreQueue : IMessageCreator
	{
		/// <summary>
		/// Every call goes to the wrapped queue. _failed limits the thrown error to the first
		/// update that marks a row Done.
		/// </summary>
		public MemoryQueue Queue;
		private bool _failed;

		public Message Create(string EventType, string StartTable, string StartField, long StartValue, string MessageControlID)
		{
			return Queue.Create(EventType, StartTable, StartField, StartValue, MessageControlID);
		}

		public List<QueueRow> GetMessagesQueue()
		{
			return Queue.GetMessagesQueue();
		}

		public void UpdateQueueRow(QueueRow rowToUpdate)
		{
			if (rowToUpdate.Status == MessageStatus.Done && !_failed)
			{
				_failed = true;
				throw new IOException("store unavailable");
			}
			Queue.UpdateQueueRow(rowToUpdate);
		}
	}

	[Fact]
	public void SenderMarksRowsDoneOrFailed()
	{
		Configuration config = TestData.Config("RemoteApplicationName", "HL7MSG", "RemoteApplicationFacility", "EXAMPLE");
		InboundThread inbound = new InboundThread(new PrintingProcessor(), config);
		// One row is made per event type. A01 has a rule, but Z99 has none, so the listener
		// answers AE and that row ends Failed.
		MemoryQueue queue = new MemoryQueue(config, new[] { "A01", "Z99" });
		// The test reads Status from these row objects, so it relies on the sender updating the
		// same rows.
		List<QueueRow> rows = queue.GetMessagesQueue();
		OutboundThread outbound = new OutboundThread(queue, config);
		inbound.Start();
		outbound.Start();
		try
		{
			// WaitFor polls until every row has left its pending state.
			TestData.WaitFor(() => rows.TrueForAll(row => row.Status == MessageStatus.Done || row.Status == MessageStatus.Failed));
			Assert.Equal(MessageStatus.Done, rows[0].Status);
			Assert.Equal(MessageStatus.Failed, rows[1].Status);
		}
		finally
		{
			TestData.Stop(outbound, inbound);
		}
	}

	[Fact]
	public void SenderStoresARowItCouldNotMarkDoneAsFailed()
	{
		Configuration config = TestData.Config();
		FailingStoreQueue queue = new FailingStoreQueue { Queue = new MemoryQueue(config, new[] { "A01" }) };
		QueueRow row = queue.GetMessagesQueue()[0];
		InboundThread inbound = new InboundThread(new PrintingProcessor(), config);
		OutboundThread outbound = new OutboundThread(queue, config);
		inbound.Start();
		outbound.Start();
		try
		{
			// The Done update throws once. The sender then stores the row as Failed with the
			// exception text, and that second update succeeds.
			TestData.WaitFor(() => row.Status == MessageStatus.Failed);
			Assert.Contains("store unavailable", row.Last_error_message);
		}
		finally
		{
			TestData.Stop(outbound, inbound);
		}
	}

	[Theory]
	[InlineData("true", MessageStatus.Failed)]
	[InlineData("false", MessageStatus.Done)]
	public void SenderWithoutListenerFailsUnlessNoAckIsWanted(string receiveAcknowledge, MessageStatus status)
	{
		// A listener that takes the message and closes without answering.
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		// With "true" the sender targets a free port that nothing listens on, so connecting fails.
		// With "false" it targets the silent listener, which accepts and closes; since no ACK is
		// expected, the row counts as Done.
		Configuration config = TestData.Config("ReceiveAcknowledge", receiveAcknowledge,
			"RemoteApplicationPort", receiveAcknowledge == "true" ? TestData.FreePort().ToString() : ((IPEndPoint)silent.LocalEndpoint).Port.ToString());
		MemoryQueue queue = new MemoryQueue(config, new[] { "A01" });
		QueueRow row = queue.GetMessagesQueue()[0];
		OutboundThread outbound = new OutboundThread(queue, config);
		outbound.Start();
		try
		{
			TestData.WaitFor(() => row.Status == status);
			if (status == MessageStatus.Failed)
			{
				Assert.Contains("connecting", row.Last_error_message);
			}
		}
		finally
		{
			TestData.Stop(outbound);
			silent.Stop();
		}
	}

	[Fact]
	public void ClientSendsMessagesAndTextAndReadsTheAck()
	{
		Configuration config = TestData.Config();
		ConfigurationHandler settings = new ConfigurationHandler(config);
		InboundThread inbound = new InboundThread(new PrintingProcessor(), config);
		inbound.Start();
		try
		{
			foreach (bool asText in new[] { false, true })
			{
				// The first pass sends a parsed Message. The second pass sends raw v2 XML text,
				// which the listener cannot read, so it answers AE.
				using (MLPClientConnecion client = new MLPClientConnecion(TestData.Connect(settings.ListenerPort)))
				{
					IClientConnection connection = client;
					if (asText)
					{
						connection.SendRequest("<ADT_A01 xmlns=\"urn:hl7-org:v2xml\" />", TestData.Start, TestData.End, 16384);
					}
					else
					{
						connection.SendRequest(TestData.Read(TestData.Adt), TestData.Start, TestData.End, 16384);
					}
					string response = "";
					IHL7.IMessage ack = connection.ReadResponse(settings, TestData.Start, TestData.End, ref response);
					// The ref argument receives the raw ACK text, which equals the parsed ACK
					// written back out.
					Assert.Equal(ack.ToString(), response);
					ack.ReadFirstSegm();
					ack.ReadNextSegment();
					Assert.Equal(asText ? "AE" : "AA", ack.ReadFieldValue(1, 0));
				}
			}
		}
		finally
		{
			TestData.Stop(inbound);
		}
	}

	[Fact]
	public void ClientRefusesTextLongerThanTheMaximum()
	{
		IClientConnection connection = new MLPClientConnecion(new TcpClient());
		// A text exactly as long as the maximum of 100 is already refused, before anything is
		// written to the unconnected client.
		Assert.Throws<ApplicationException>(() => connection.SendRequest(new string('A', 100), TestData.Start, TestData.End, 100));
	}

	[Fact]
	public void ServerReadsAnEnvelopeSplitOverReads()
	{
		byte[] message = Encoding.Default.GetBytes("\x0B" + TestData.Adt + "\x1C");
		// The closing 0x0D arrives in a second write 200 ms later, so the end of the envelope is
		// split over two reads.
		Message msg = ReadRequest(".231", message, new byte[] { 0x0D });
		Assert.Equal("ADT^A01", msg.GetMessageType());
	}

	[Fact]
	public void ServerReadsWithTheRulesOfEachVersion()
	{
		// Version 239 gets the 2.3.1 segment definitions plus an alias for Z99. The files are
		// written next to the test binaries, where the server looks for them.
		File.Copy("segDefs.231", "segDefs.239", true);
		File.WriteAllText("msgRules.239", File.ReadAllText("msgRules.231") + "ADTZ99;ADTA01\n");
		byte[] message = Encoding.Default.GetBytes("\x0B" + TestData.Adt.Replace("ADT^A01", "ADT^Z99") + "\x1C\r");
		Assert.Throws<ReadMessageException>(() => ReadRequest(".231", message));
		// The version is accepted with or without its leading dot, and each version uses its own
		// rules.
		Assert.Equal("ADT^Z99", ReadRequest("239", message).GetMessageType());
	}

	[Theory]
	[InlineData(17000, "no end found")]
	[InlineData(0, "closed")]
	public void ServerGivesUpWhenNoEndCanCome(int filler, string error)
	{
		// With 17000 filler bytes and no end marker, the server stops with "no end found". With no
		// filler, the writer's shutdown shows up as a closed connection.
		byte[] message = Encoding.Default.GetBytes("\x0B" + TestData.Adt + new string('A', filler));
		Task<Message> read = Task.Run(() => ReadRequest(".231", message));
		// The 15-second wait turns a server that never returns into a failed assertion instead of
		// a hung test.
		Assert.True(((IAsyncResult)read).AsyncWaitHandle.WaitOne(15000), "still reading");
		Assert.Contains(error, Assert.IsType<ApplicationException>(read.Exception.InnerException).Message);
	}

	/// <summary>Writes the chunks one by one to a loopback socket, then closes its sending side, and reads them with the server connection.</summary>
	private static Message ReadRequest(string version, params byte[][] chunks)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		using (TcpClient client = TestData.Connect(((IPEndPoint)listener.LocalEndpoint).Port))
		using (MLPServerConnection server = new MLPServerConnection(listener.AcceptSocket()))
		{
			// Only one connection is needed, so the port is released right after the accept.
			listener.Stop();
			Thread writer = new Thread(() =>
			{
				foreach (byte[] chunk in chunks)
				{
					client.GetStream().Write(chunk, 0, chunk.Length);
					// The pause makes each chunk likely to arrive as a separate read.
					Thread.Sleep(200);
				}
				// Shutting down the send side lets the server see the end of the stream when no
				// end marker comes.
				client.Client.Shutdown(SocketShutdown.Send);
			});
			writer.Start();
			try
			{
				return ((IServerConnection)server).ReadRequest(version, TestData.Start, TestData.End);
			}
			finally
			{
				// The writer is joined before the sockets are disposed, so it does not write to a
				// closed client.
				writer.Join(10000);
			}
		}
	}

	[Theory]
	[InlineData("0xD", "\r")]
	[InlineData(" 0x1C  0xD ", "\x1C\r")]
	public void TurnsTheSeparatorSettingIntoText(string setting, string separator)
	{
		// Each whitespace-separated 0x token becomes one character, and surrounding spaces are
		// ignored, so " 0x1C  0xD " gives \x1C\r.
		Assert.Equal(separator, ConfigurationHandler.GetSegmentSeparator(setting));
	}

	[Fact]
	public void SplitsEditorTextIntoMessages()
	{
		string text = "\r\nMSH|1\r\nPID|1\n\n  \rPV1|1\rMSH|2\nMSA|AA\n";
		// CRLF, LF and CR all end a segment, and blank or whitespace-only lines are dropped. Each
		// MSH starts a new message, every segment ends with the given separator, and null comes
		// back when nothing is left.
		Assert.Equal(new[] { "MSH|1\rPID|1\rPV1|1\r", "MSH|2\rMSA|AA\r" }, XMessage.FixMessageTextFromGUIOrFile(text, "\r"));
		Assert.Equal(new[] { "MSH|2\nMSA|AA\n" }, XMessage.FixMessageTextFromGUIOrFile("MSH|2\r\nMSA|AA", "\n"));
		Assert.Null(XMessage.FixMessageTextFromGUIOrFile("\r\n \r\n", "\r"));
	}

	[Fact]
	public void EncodesHL7V2XML()
	{
		// hl7types.xml supplies the data types that turn components and subcomponents into nested
		// elements.
		XMessage xMessage = new XMessage("", ".231", "hl7types.xml", "\r");
		IHL7.IMessage msg = xMessage.Flavor.CreateMessage();
		msg.Read(TestData.Adt);
		XmlDocument doc = xMessage.HL7XMLV2(msg);
		XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
		ns.AddNamespace("v", XMessage.V2XmlNamespace);
		XmlElement root = doc.DocumentElement;

		Assert.Equal("ADT_A01", root.LocalName);
		Assert.Equal(XMessage.V2XmlNamespace, root.NamespaceURI);
		Assert.Equal("|", root.SelectSingleNode("v:MSH/v:MSH.1", ns).InnerText);
		Assert.Equal("^~\\&", root.SelectSingleNode("v:MSH/v:MSH.2", ns).InnerText);
		Assert.Equal("A01", root.SelectSingleNode("v:MSH/v:MSH.9/v:CM_MSG.2", ns).InnerText);
		// Unlike WriteXML, the v2 encoding leaves out empty fields, so MSH.8 has no element.
		Assert.Null(root.SelectSingleNode("v:MSH/v:MSH.8", ns));
		// Each repetition of PID-3 becomes its own element, and the & subcomponents of CX.4 become
		// HD children.
		XmlNodeList ids = root.SelectNodes("v:PID/v:PID.3", ns);
		Assert.Equal(2, ids.Count);
		Assert.Equal("12345", ids[0].SelectSingleNode("v:CX.1", ns).InnerText);
		Assert.Equal("1.2.3", ids[0].SelectSingleNode("v:CX.4/v:HD.2", ns).InnerText);
		Assert.Equal("67890", ids[1].SelectSingleNode("v:CX.1", ns).InnerText);
		Assert.Equal("John", root.SelectSingleNode("v:PID/v:PID.5/v:XPN.2", ns).InnerText);
		Assert.Equal("M", root.SelectSingleNode("v:PID/v:PID.8", ns).InnerText);
	}
}
