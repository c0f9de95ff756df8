using System;
using HL7LIB;
using HL7Library;
using Xunit;

public class HL7LibTests
{
	const string Adt = "MSH|^~\\&|SND|SFAC|RCV|RFAC|20260101120000||ADT^A01|MSG1|P|2.3.1\rEVN|A01|20260101120000\rPID|1||12345||Doe^John^Q||19700101|M\rPV1|1|I\r";

	[Fact]
	public void ParsesAndReadsBack()
	{
		using (Flavor flavor = new Flavor("", ".231"))
		using (Message msg = new Message(flavor))
		{
			msg.Read(Adt);
			Assert.Equal("ADT^A01", msg.GetMessageType());
			Assert.Equal("MSH", msg.ReadFirstSegm());
			Assert.Equal("MSG1", msg.ReadFieldValue(10));
			Assert.Equal("A01", msg.ReadComponentValue(9, 1, 2, 0));
			Assert.Equal("EVN", msg.ReadNextSegment());
			Assert.Equal("PID", msg.ReadNextSegment());
			Assert.Equal("John", msg.ReadComponentValue(5, 1, 2, 0));
			Assert.Equal(Adt, msg.ToString());
			Console.WriteLine(msg.WriteXML());
			Console.WriteLine(msg.WriteMessageStructureToXML("ADTA01"));
		}
	}
}
