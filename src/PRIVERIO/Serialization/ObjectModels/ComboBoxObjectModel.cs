/*
 * The combo box that ComboBoxItemObjectModel entries point back to, described only by an id and a
 * description.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ComboBoxObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string description { get; set; }
    }

}
