namespace CyroNor.JalvovikIO.Requests.Prototypes
{
    /// <summary>   
    /// Data Transfer Object per creare un nuovo prototipo tramite socket in JalvoVik.
    /// Il payload ricevuto deve rispecchiare questa struttura per evitare errori di validazione.
    /// </summary>
    public class PrototypeSocketDTO:PrototypeDTO
    {
        /// <summary>
        /// Adds a uuid on top of every PrototypeDTO field, so the socket payload can name an
        /// existing prototype by uuid.
        /// </summary>
        public string uuid { get; set; }
    }
}
