/*
 * Declares a single read into a buffer, given a start position and a length.
 */
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace HL7MSG
{
    public interface INetStream
    {
        int Read(byte[] buffer, int pos, int len);
    }
}
