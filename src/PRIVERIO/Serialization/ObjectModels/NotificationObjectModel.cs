/*
 * Carries a notification with keyed headings and contents, a list of ids, a pieceLength and a
 * date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ERP.Domain.Interfaces;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class NotificationObjectModel : IObjectModel
    {
        #region Constructors

        public NotificationObjectModel()
        {
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public int pieceLength { get; set; }
        /// <summary>
        /// The constructor initializes nothing, so headings, contents and ids stay null unless
        /// assigned; readers must check before indexing or enumerating them.
        /// </summary>
        public Dictionary<string, string> headings { get; set; }
        public Dictionary<string, string> contents { get; set; }
        public List<string> ids { get; set; } 
        public DateTime date { get; set; } 
        #endregion
    }
}
