/*
 * One action and its result, reported in a sync stop request.
 */
namespace CyroNor.JalvovikIO.Requests.SyncStatus
{
    public class SyncStatusRequest
    {
        public string action { get; set; }
        public bool result { get; set; }
    }
}
