/*
 * Serializable trip record holding a document number, a transport date and time, and its trip rows
 * nested as a list of TripRowObjectModel items.
 */
using ERP.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class TripObjectModel : IObjectModel
    {
        public TripObjectModel() {}
        [DefaultValue(0)]
        public string _id { get; set; }
        public string documentNumber { get; set; }
        public DateTime transportDateTime { get; set; }
        public List<TripRowObjectModel> tripRows { get; set; }
    }
}
