namespace IHL7
{
	/// <summary>
	/// The rule files of one HL7 version, as the editor and the sender use them.
	/// </summary>
	public interface IFlavor
	{
		IMessage CreateMessage();

		/// <summary>Reads the rule files again, so rules appended to them take effect.</summary>
		void ReloadStructure();
	}

	/// <summary>
	/// One HL7 message of a flavor.
	/// </summary>
	public interface IMessage
	{
		void Read(string text);
		unsafe void Read(byte* data, int length);
		string GetMessageType();
		string ReadFirstSegm();
		string ReadNextSegment();
		string ReadFieldValue(int field);
		string ReadFieldValue(int field, int repetition);
		void PutField(string value, int field, int repetition);
		string WriteXML();
		string WriteMessageStructureToXML(string code);
		IFlavor MessageStructure { get; }
	}
}
