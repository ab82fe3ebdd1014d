/*
 * Holds the reply to a document send: the document number as an int, the internal protocol number,
 * year and protocol number as strings, and a showMessage flag.
 */
namespace CyroNor.Arxivar.Objects.Document
{
    public class SendDocumentResponse
    {
        public int docNumber { get; set; }

        public string internalProtocolNumber { get; set; }

        public string year { get; set; }

        public string protocolNumber { get; set; }

        public bool showMessage { get; set; }

        public SendDocumentResponse() { }
    }
}
