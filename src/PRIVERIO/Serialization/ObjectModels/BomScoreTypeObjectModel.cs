/*
 * One score entry, an integer value with its score type, as held in BomObjectModel's vertical and
 * horizontal score lists.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class BomScoreTypeObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public int value { get; set; }
        public ScoreTypeObjectModel type { get; set; }
    }
}
