namespace HL7MSG
{
    /// <summary>
    /// Positions of the MSH fields that are read by number (MSH-1 is the field separator).
    /// </summary>
    public enum MSH_Fields
    {
        SendingApplication = 3,
        SendingFacility = 4,
        ReceivingApplicaion = 5,
        ReceivingFacility = 6
    }
}
