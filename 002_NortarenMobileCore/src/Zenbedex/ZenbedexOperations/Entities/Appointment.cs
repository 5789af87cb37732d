using System;

namespace Zenbedex.ZenbedexOperations.Entities
{
    /// <summary>
    /// Appointment between two participants as the service sends it in the "Appointments" result.
    /// </summary>
    public class Appointment
    {
        public long Id { get; set; }
        public DateTime StartDateTime { get; set; }
        public string Description { get; set; }
        public long InitiatorParticipantId { get; set; }
        public string InitiatorCollectionName { get; set; }
        public long ParticipantId { get; set; }
        public string ParticipantCollectionName { get; set; }
        public int Duration { get; set; }
        public long AreaId { get; set; }
        public string Status { get; set; }
    }
}
