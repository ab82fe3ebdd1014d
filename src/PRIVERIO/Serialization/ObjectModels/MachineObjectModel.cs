/*
 * Identifies a machine by code and description, as a property-only IObjectModel that routing steps
 * and product transactions refer to.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class MachineObjectModel : IObjectModel
    {
        #region Constructors

        public MachineObjectModel()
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
