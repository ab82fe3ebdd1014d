/*
 * Holds a user name with its access and refresh token strings; the tokens travel as plain text in
 * this model.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class UserObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string username { get; set; }
 
    }
}
