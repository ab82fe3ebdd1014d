namespace CyroNor.JalvovikIO.Requests.Prototypes
{
    /// <summary>   
    /// Data Transfer Object per passaggio di riga macchina della socket prototipi
    /// </summary>
    public class PrototypeRowMachineDTO
    {
        /// <summary>
        /// Non-nullable like the row id, so a missing value reads as 0.
        /// </summary>
        public int id { get; set; }
        public int? machineId { get; set; }
        /// <summary>
        /// Nullable, so a step may have no position; order is not enforced here.
        /// </summary>
        public int? sequence { get; set; }
        public decimal? inValue { get; set; }
        public decimal? outValue { get; set; }
    }
}
