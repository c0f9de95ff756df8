// Stand-in for the native HL7ImEx toolkit, which cannot be had here: the functions HL7LIB calls
// and the two native handles, written in C# from those calls. It does the real work (reads the
// flavor files, parses and checks messages, builds and writes them); see HL7ImExBody.cs.
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>Native flavor handle: the loaded rule files of one HL7 version.</summary>
[StructLayout(LayoutKind.Explicit, Size = 434)]
public unsafe struct _HL7flvr
{
	[FieldOffset(0)] public IntPtr Body;
	[FieldOffset(178)] public fixed sbyte Error[256];
}

/// <summary>Native message handle: the type is read at offset 28, the error text at offset 178.</summary>
[StructLayout(LayoutKind.Explicit, Size = 434)]
public unsafe struct _HL7MsgH
{
	[FieldOffset(0)] public IntPtr Body;
	[FieldOffset(8)] public int ErrCode;
	[FieldOffset(12)] public int ErrPos;
	[FieldOffset(28)] public fixed sbyte MsgType[8];
	[FieldOffset(178)] public fixed sbyte Error[256];
}

/// <summary>
/// The toolkit's functions. Strings handed back stay valid until the next call on the same message.
/// </summary>
public static unsafe class Module1
{
	public const int SegmentMismatch = 257, BadSegmentName = 8193, NoHeader = 8449, UnknownMessageType = 8452, SegmentMissing = 8457;
	public const string ErrorPrefix = "HL7ImExa (E): ";

	public static _HL7flvr* HL7LoadFlvr(string segDefsFile, string msgRulesFile, string segmentSeparator)
	{
		_HL7flvr* flavor = (_HL7flvr*)Alloc(sizeof(_HL7flvr));
		FlavorBody body = new FlavorBody(segDefsFile, msgRulesFile, string.IsNullOrEmpty(segmentSeparator) ? "\r" : segmentSeparator);
		flavor->Body = GCHandle.ToIntPtr(GCHandle.Alloc(body));
		HL7ReloadFlvr(flavor);
		return flavor;
	}

	/// <summary>Reads the flavor files again; on failure the rules read before stay in use.</summary>
	public static int HL7ReloadFlvr(_HL7flvr* flavor)
	{
		try
		{
			Flv(flavor).Load();
			SetText(flavor->Error, "", 256);
			return 0;
		}
		catch (Exception ex)
		{
			SetText(flavor->Error, ErrorPrefix + ex.Message, 256);
			return 1;
		}
	}

	public static int HL7Drop(_HL7flvr* flavor)
	{
		GCHandle.FromIntPtr(flavor->Body).Free();
		Marshal.FreeHGlobal((IntPtr)flavor);
		return 0;
	}

	public static _HL7MsgH* HL7Alloca(_HL7flvr* flavor)
	{
		_HL7MsgH* msg = (_HL7MsgH*)Alloc(sizeof(_HL7MsgH));
		msg->Body = GCHandle.ToIntPtr(GCHandle.Alloc(new MsgBody(Flv(flavor))));
		return msg;
	}

	public static int HL7Free(_HL7MsgH* msg)
	{
		Marshal.FreeHGlobal(Msg(msg).Scratch);
		GCHandle.FromIntPtr(msg->Body).Free();
		Marshal.FreeHGlobal((IntPtr)msg);
		return 0;
	}

	/// <summary>Parses and checks a message; 0 on success, else the error code.</summary>
	public static int HL7ReadMesg(_HL7MsgH* msg, sbyte* data, uint length)
	{
		MsgBody body = Msg(msg);
		string text = length == 0 ? "" : new string(data, 0, (int)length, Encoding.Default);
		int pos;
		string error;
		int code = body.Read(text, out pos, out error);
		SetText(msg->MsgType, body.Type, 8);
		msg->ErrCode = code;
		msg->ErrPos = pos;
		SetText(msg->Error, code == 0 ? "" : ErrorPrefix + error, 256);
		return code;
	}

	public static int HL7GetNmbrOfFlds(_HL7MsgH* msg)
	{
		var segment = Msg(msg).CurrentSegment;
		return segment == null ? 0 : segment.Count - 1;
	}

	/// <summary>Field of the current segment; repetition 0 is the whole field, n the n-th one.</summary>
	public static sbyte* HL7GetFld(_HL7MsgH* msg, int field, int repetition)
	{
		MsgBody body = Msg(msg);
		return Str(body, body.GetField(field, repetition));
	}

	/// <summary>Component of a field repetition (repetition 0 counts as the first); structOnly is not used.</summary>
	public static sbyte* HL7GetComp(_HL7MsgH* msg, int field, int repetition, int component, int structOnly)
	{
		MsgBody body = Msg(msg);
		return Str(body, body.GetComponent(field, repetition, component));
	}

	public static sbyte* HL7FirstSegm(_HL7MsgH* msg)
	{
		MsgBody body = Msg(msg);
		body.Current = 0;
		return Str(body, body.CurrentName);
	}

	/// <summary>Moves to the next segment; past the last one the name is empty.</summary>
	public static sbyte* HL7NextSegm(_HL7MsgH* msg)
	{
		MsgBody body = Msg(msg);
		body.Current = Math.Min(body.Current + 1, body.Segments.Count);
		return Str(body, body.CurrentName);
	}

	/// <summary>Inserts a segment after the current one and makes it current.</summary>
	public static int HL7InsSegm(_HL7MsgH* msg, string name)
	{
		Msg(msg).InsertSegment(name);
		return 0;
	}

	public static int HL7PutFld(_HL7MsgH* msg, string value, int field, int repetition)
	{
		return Msg(msg).PutField(field, repetition, value ?? "") ? 0 : 1;
	}

	public static int HL7PutComp(_HL7MsgH* msg, string value, int field, int repetition, int component)
	{
		return Msg(msg).PutComponent(field, repetition, component, value ?? "") ? 0 : 1;
	}

	/// <summary>Writes the message text; the byte count, or -1 when the buffer is too small.</summary>
	public static int HL7WriteMesg(_HL7MsgH* msg, sbyte* buffer, uint length)
	{
		byte[] bytes = Encoding.Default.GetBytes(Msg(msg).Text());
		if (bytes.Length > length)
		{
			SetText(msg->Error, ErrorPrefix + "The message needs " + bytes.Length + " bytes, the buffer has " + length, 256);
			return -1;
		}
		Marshal.Copy(bytes, 0, (IntPtr)buffer, bytes.Length);
		return bytes.Length;
	}

	public static sbyte* HL7MesgText(_HL7MsgH* msg)
	{
		MsgBody body = Msg(msg);
		return Str(body, body.Text());
	}

	public static sbyte* HL7WriteXML(_HL7MsgH* msg)
	{
		MsgBody body = Msg(msg);
		return Str(body, body.Xml());
	}

	/// <summary>The rule of a message code with the field definitions of its segments; null when there is no rule.</summary>
	public static sbyte* HL7StructXML(_HL7MsgH* msg, string code)
	{
		MsgBody body = Msg(msg);
		string xml = body.Flavor.StructureXml(code);
		if (xml == null)
		{
			SetText(msg->Error, ErrorPrefix + "No rule for message type " + code, 256);
			return null;
		}
		return Str(body, xml);
	}

	private static FlavorBody Flv(_HL7flvr* flavor)
	{
		return (FlavorBody)GCHandle.FromIntPtr(flavor->Body).Target;
	}

	private static MsgBody Msg(_HL7MsgH* msg)
	{
		return (MsgBody)GCHandle.FromIntPtr(msg->Body).Target;
	}

	private static void* Alloc(int size)
	{
		byte* memory = (byte*)Marshal.AllocHGlobal(size);
		for (int i = 0; i < size; i++)
		{
			memory[i] = 0;
		}
		return memory;
	}

	private static void SetText(sbyte* target, string text, int size)
	{
		byte[] bytes = Encoding.Default.GetBytes(text);
		int length = Math.Min(bytes.Length, size - 1);
		Marshal.Copy(bytes, 0, (IntPtr)target, length);
		target[length] = 0;
	}

	/// <summary>Copies a string into the message's scratch memory as a null-terminated string.</summary>
	private static sbyte* Str(MsgBody body, string value)
	{
		byte[] bytes = Encoding.Default.GetBytes(value);
		if (body.ScratchSize < bytes.Length + 1)
		{
			Marshal.FreeHGlobal(body.Scratch);
			body.Scratch = Marshal.AllocHGlobal(bytes.Length + 1);
			body.ScratchSize = bytes.Length + 1;
		}
		Marshal.Copy(bytes, 0, body.Scratch, bytes.Length);
		((byte*)body.Scratch)[bytes.Length] = 0;
		return (sbyte*)body.Scratch;
	}
}
