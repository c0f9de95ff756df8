using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

// The network tests share the threads' static state, and the editor tests share one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Messages, settings and loopback helpers shared by the tests. The flavor files are beside the
/// test assembly, and the tests run from that folder.
/// </summary>
static class TestData
{
	public const string Adt = "MSH|^~\\&|SND|SFAC|RCV|RFAC|20260101120000||ADT^A01|MSG1|P|2.3.1\rEVN|A01|20260101120000\r" +
		"PID|1||12345^^^HOSP&1.2.3&ISO~67890||Doe^John^Q||19700101|M\rPV1|1|I\r";

	public static readonly byte[] Start = { 0x0B }, End = { 0x1C, 0x0D };

	public static HL7LIB.Message Read(string text)
	{
		HL7LIB.Message msg = new HL7LIB.Message(new HL7LIB.Flavor("", ".231"));
		msg.Read(text);
		return msg;
	}

	/// <summary>Settings as the HL7MSG example has them, on free loopback ports; pairs replace them.</summary>
	public static Configuration Config(params string[] pairs)
	{
		int port = FreePort();
		string[] settings = { "ApplicationName", "HL7MSG", "Facility", "EXAMPLE", "ListenerPort", port.ToString(),
			"HostName", "127.0.0.1", "RemoteApplicationName", "SND", "RemoteApplicationFacility", "SFAC",
			"RemoteApplicationPort", port.ToString(), "SendAcknowledge", "true", "ReceiveAcknowledge", "true",
			"LogFullText", "false", "BasicSecurity", "0", "OutPollSeconds", "1", "MsgConfigVersion", ".231",
			"MLPEnvelopePrefix", "0xB", "MLPEnvelopeSuffix", "0x1C 0xD", "SendConnectionTimeout", "10000",
			"ReceiveConnectionTimeout", "10000" };
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
		File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><appSettings /></configuration>");
		Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
			new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None);
		for (int i = 0; i < settings.Length; i += 2)
		{
			config.AppSettings.Settings.Add(settings[i], settings[i + 1]);
		}
		for (int i = 0; i < pairs.Length; i += 2)
		{
			config.AppSettings.Settings[pairs[i]].Value = pairs[i + 1];
		}
		return config;
	}

	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>Connects to a loopback port, retrying while the listener starts (at most 10 s).</summary>
	public static TcpClient Connect(int port)
	{
		for (int attempt = 0; ; attempt++)
		{
			TcpClient client = new TcpClient();
			try
			{
				client.Connect(IPAddress.Loopback, port);
				client.ReceiveTimeout = 10000;
				return client;
			}
			catch (SocketException)
			{
				client.Close();
				if (attempt == 100)
				{
					throw;
				}
				Thread.Sleep(100);
			}
		}
	}

	/// <summary>Sends framed text and returns the framed reply's text, or null when none came.</summary>
	public static string Exchange(int port, string text)
	{
		using (TcpClient client = Connect(port))
		{
			NetworkStream stream = client.GetStream();
			byte[] data = Encoding.Default.GetBytes("\x0B" + text + "\x1C\r");
			stream.Write(data, 0, data.Length);
			MemoryStream reply = new MemoryStream();
			byte[] buffer = new byte[4096];
			int read;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				reply.Write(buffer, 0, read);
				string received = Encoding.Default.GetString(reply.ToArray());
				if (received.EndsWith("\x1C\r"))
				{
					return received.Substring(1, received.Length - 3);
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Stops the threads and waits (at most 10 s each) until they have ended, so that an aborted
	/// thread cannot set the shared stop flag after the next test has started its own threads.
	/// </summary>
	public static void Stop(params HL7MSG.ThreadBase[] threads)
	{
		FieldInfo worker = typeof(HL7MSG.ThreadBase).GetField("_WorkerThread", BindingFlags.NonPublic | BindingFlags.Instance);
		foreach (HL7MSG.ThreadBase thread in threads)
		{
			thread.Stop();
			((Thread)worker.GetValue(thread))?.Join(10000);
		}
	}

	/// <summary>Waits (at most 15 s) until the condition holds.</summary>
	public static void WaitFor(Func<bool> condition)
	{
		DateTime deadline = DateTime.Now.AddSeconds(15);
		while (!condition() && DateTime.Now < deadline)
		{
			Thread.Sleep(50);
		}
		Assert.True(condition());
	}
}
