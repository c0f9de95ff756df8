using System;
using System.Collections.Generic;

namespace HL7Library
{
	/// <summary>
	/// Hands out one flavor per rule files and segment separator, so a reload reaches every caller.
	/// </summary>
	public static class FlavorFactory
	{
		private static readonly Dictionary<string, HL7LIB.Flavor> _flavors = new Dictionary<string, HL7LIB.Flavor>();

		public static IHL7.IFlavor CreateFlavor(string path, string version, string segmentSeparator)
		{
			string key = path + "\n" + version + "\n" + segmentSeparator;
			lock (_flavors)
			{
				HL7LIB.Flavor flavor;
				if (!_flavors.TryGetValue(key, out flavor))
				{
					flavor = new HL7LIB.Flavor(path, version, segmentSeparator);
					_flavors.Add(key, flavor);
				}
				return flavor;
			}
		}
	}

	/// <summary>
	/// A failed read: the toolkit's error code, and Pos counting back from the end of the text to
	/// the offending character (it sits at index Length - Pos - 1).
	/// </summary>
	public class ReadException : ApplicationException
	{
		public int Code { get; private set; }
		public int Pos { get; private set; }

		public ReadException(string message, int code, int pos)
			: base(message)
		{
			Code = code;
			Pos = pos;
		}
	}
}
