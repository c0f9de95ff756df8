/*
 * Declares reading an envelope-framed request on the server side and sending a framed reply.
 */
using HL7LIB;

namespace HL7MSG
{
    public interface IServerConnection
    {
        Message ReadRequest(string MsgConfigVersion, byte[] envelopStart, byte[] envelopEnd);
        void SendResponse(Message msg, byte[] envelopStart, byte[] envelopEnd);
    }
}
