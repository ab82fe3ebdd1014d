/*
 * A city with its region, province and country given as flat strings, unlike CityObjectModel,
 * which links to a ProvinceObjectModel.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class CityEventObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string city { get; set; }
        public string region { get; set; }
        public string province { get; set; }
        /// <summary>
        /// Province and country each come as a name plus a separate code.
        /// </summary>
        public string provinceCode { get; set; }
        public string country { get; set; }
        public string countryCode { get; set; }
    }
}
