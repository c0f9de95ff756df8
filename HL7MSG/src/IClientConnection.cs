/*
 * Declares the client side of an HL7 exchange framed by start and end envelope bytes. It sends
 * parsed messages or raw text, and it reads replies as parsed messages.
 */
using HL7LIB;

namespace HL7MSG
{
    public interface IClientConnection
    {
        void SendRequest(Message msg, byte[] envelopStart, byte[] envelopEnd);
        Message ReadResponse(string MsgConfigVersion, byte[] envelopStart, byte[] envelopEnd);
        void SendRequest(IHL7.IMessage msg, byte[] envelopStart, byte[] envelopEnd, int maxMessageLength);
        void SendRequest(string text, byte[] envelopStart, byte[] envelopEnd, int maxMessageLength);
        IHL7.IMessage ReadResponse(ConfigurationHandler config, byte[] envelopStart, byte[] envelopEnd, ref string response);
    }
}
