/*
 * Contact data for a customer or prospect: code, three name lines, email, phone, address and cap,
 * with isProspect and isDeleted carried as plain flags that this class does not act on.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class CustomerLeadAppObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string name1 { get; set; }
        public string name2 { get; set; }
        public string name3 { get; set; }
        public string email { get; set; }
        public string phoneNumber { get; set; }
        public string address { get; set; }
        public string cap { get; set; }
        public bool isProspect { get; set; }
        public bool isDeleted { get; set; }
    }
}
