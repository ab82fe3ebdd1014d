/*
 * Serializable transport area record with an identifier, code and description, set through setters
 * after the empty constructor runs.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class TransportAreaObjectModel : IObjectModel
    {
        public TransportAreaObjectModel() {}
        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
    }
}
