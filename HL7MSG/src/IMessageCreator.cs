/*
 * Declares building an event message from a starting table value, and reading and updating queue
 * rows.
 */
using HL7LIB;
using System.Collections.Generic;

namespace HL7MSG
{
    public interface IMessageCreator
    {
        Message Create(string EventType, string StartTable, string StartField, long StartValue, string MessageControlID);
		List<QueueRow> GetMessagesQueue();
        void UpdateQueueRow(QueueRow rowToUpdate);
    }
}
