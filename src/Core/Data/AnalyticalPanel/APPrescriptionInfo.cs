namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Prescriptions made in a period to the persons of an inspectorate.
    /// </summary>
    public class APPrescriptionInfo
    {
        public long? Inspectorate_Id { get; set; }

        public int PrescriptionCount { get; set; }
    }
}
