namespace HL7LIB
{
	using System;

	public partial class Flavor : IHL7.IFlavor
	{
		/// <summary>	Loads path + "segDefs" + version and path + "msgRules" + version; segments end with CR. </summary>
		public Flavor(string path, string version)
			: this(path, version, "\r")
		{
		}

		/// <summary>	Loads the flavor files; throws when one is missing or bad. </summary>
		unsafe public Flavor(string path, string version, string segmentSeparator)
		{
			_flavor = Module1.HL7LoadFlvr(path + "segDefs" + version, path + "msgRules" + version, segmentSeparator);
			if (_flavor->Error[0] != 0)
			{
				string error = new string(_flavor->Error);
				_HL7Drop();
				throw new ApplicationException(error);
			}
		}

		public IHL7.IMessage CreateMessage()
		{
			return new Message(this);
		}

		/// <summary>	Re-reads the flavor files, so rules appended to them take effect. </summary>
		unsafe public void ReloadStructure()
		{
			if (0 != Module1.HL7ReloadFlvr(_flavor))
			{
				throw new ApplicationException(new string(_flavor->Error));
			}
		}
	}
}
