/*
 * One selectable entry of a combo box: a display name, a resource key for it and a link back to
 * its ComboBoxObjectModel.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ComboBoxItemObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string name { get; set; }
        public string nameResourceKey { get; set; }
        public ComboBoxObjectModel comboBox { get; set; }
    }
}
