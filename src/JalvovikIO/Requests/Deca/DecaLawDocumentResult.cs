/*
 * Returned by Helper.Create and Helper.Revoke as the deserialized response body, only after the
 * status and a non-null body have been checked.
 */
using System.Collections.Generic;

namespace CyroNor.JalvovikIO.Requests.Deca
{
    public class DecaLawDocumentResult
    {
        public string hash { get; set; }
        public string guid { get; set; }
        public string url { get; set; }
        public int version { get; set; }
        public string status { get; set; }
        public string parentHash { get; set; }
        public bool isCompliant { get; set; }
        public List<string> issues { get; set; }
    }
}
