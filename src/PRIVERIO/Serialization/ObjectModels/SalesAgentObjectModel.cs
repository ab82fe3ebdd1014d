/*
 * Describes a sales agent by code, description and email, with a commission and an optional
 * transportDeduction.
 */
using System.ComponentModel;
using ERP.Domain.Interfaces;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class SalesAgentObjectModel : IObjectModel
    {
        #region Constructors

        public SalesAgentObjectModel()
        {
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public string email { get; set; }
        public decimal commission { get; set; }
        /// <summary>
        /// Nullable, so it can be absent, while commission defaults to 0 when unset.
        /// </summary>
        public decimal? transportDeduction { get; set; }
        #endregion
    }
}
