/*
 * Declares the handler that receives each parsed inbound message.
 */
using HL7LIB;

namespace HL7MSG
{
    public interface IMessageProcessor
    {
        void Process(Message inMessage);
    }
}
