/*
 * A slimmer customer view than CustomerObjectModel: code and first name line plus two sales agent
 * and three commercial slots, each a separate reference that can be null.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class CustomerAppObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string name1 { get; set; }
        public SalesAgentObjectModel salesAgent { get; set; }
        public SalesAgentObjectModel salesAgent2 { get; set; }
        public CommercialObjectModel commercial1 { get; set; }
        public CommercialObjectModel commercial2 { get; set; }
        public CommercialObjectModel commercial3 { get; set; }
    }
}
