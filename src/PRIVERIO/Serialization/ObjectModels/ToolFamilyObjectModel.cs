/*
 * Describes a tool family by code and description with an isDeleted flag, so a record marked
 * deleted can still be carried.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ToolFamilyObjectModel : IObjectModel
    {
        #region Constructors

        public ToolFamilyObjectModel()
        {
        }

        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public bool isDeleted { get; set; }

        #endregion
    }
}
