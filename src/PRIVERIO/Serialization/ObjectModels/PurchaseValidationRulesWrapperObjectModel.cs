/*
 * Bundles one user's purchase validation rights at a level: whether they can validate, reject or
 * notify, with an optional userId and a userUsername.
 */
using System.ComponentModel;
using ERP.Domain.Interfaces;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class PurchaseValidationRulesWrapperObjectModel : IObjectModel
    {
        #region Constructors

        public PurchaseValidationRulesWrapperObjectModel()
        {
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public bool canValidate { get; set; }
        public bool canReject { get; set; }
        public bool canNotify { get; set; }
        public int level { get; set; }
        /// <summary>
        /// Nullable, so a rule can exist without a userId, while level stays a plain int that
        /// defaults to 0.
        /// </summary>
        public int? userId { get; set; }
        public string userUsername { get; set; }
        #endregion
    }
}
