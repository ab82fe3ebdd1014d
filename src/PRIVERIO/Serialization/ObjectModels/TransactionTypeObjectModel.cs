/*
 * Serializable transaction type record with an identifier, code, external code, description and an
 * optional tray assembly action type.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class TransactionTypeObjectModel : IObjectModel
    {
        public TransactionTypeObjectModel() {}
        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string externalCode { get; set; }
        public string description { get; set; } 
        /// <summary>
        /// Nullable, so a missing value stays null rather than 0.
        /// </summary>
        public int? trayAssemblyActionType { get; set; }
    }
}
