/*
 * Carries an HL7 message with the error text, so a catch block can still build a reply from it.
 */
using System;

namespace HL7MSG
{
    public class ReadMessageException : ApplicationException
    {
        private HL7LIB.Message _msg = null;

        public HL7LIB.Message Msg
        {
            get { return _msg; }
        }
        public ReadMessageException(HL7LIB.Message msg, string errorMessage)
            :  base(errorMessage)
        {
            _msg = msg;
        }
    }
}
