/*
 * Holds a box entry's code and description under a string _id, as a property-only IObjectModel;
 * each property starts null until a caller or deserializer assigns it.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class FefcoBoxObjectModel : IObjectModel
    {
        #region Constructors

        public FefcoBoxObjectModel()
        {
        }

        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }


        #endregion        
    }
}
