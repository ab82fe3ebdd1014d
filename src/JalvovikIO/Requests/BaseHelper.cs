/*
 * Defines the error types used by the portal request helpers. JalvovikIOExceptions collects
 * JalvovikIOException items, so a single throw can carry several API errors, each with a title,
 * text and optional HTTP status. BaseHelper holds nothing.
 */
namespace CyroNor.JalvovikIO.Requests
{
    public class BaseHelper
    {
        public BaseHelper()
        {
        }
    }

    public class JalvovikIOExceptions : Exception
    {
        /// <summary>
        /// Created on first access, so Exceptions never returns null and each constructor adds
        /// items through it.
        /// </summary>
        private List<JalvovikIOException> _exceptions;
        public List<JalvovikIOException> Exceptions
        {
            get
            {
                if (_exceptions == null)
                {
                    _exceptions = new List<JalvovikIOException>();
                }
                return _exceptions;
            }
        }

        public JalvovikIOExceptions()
        {
        }

        /// <summary>
        /// The base Message stays at its default, because the error text lives only in the
        /// collected items.
        /// </summary>
        public JalvovikIOExceptions(List<JalvovikIOException> exceptions)
        {
            Exceptions.AddRange(exceptions);
        }

        public JalvovikIOExceptions(string title, string message)
        {
            Exceptions.Add(new(title, message));
        }

        public JalvovikIOExceptions(System.Net.HttpStatusCode httpStatusCode, string title, string message)
        {
            Exceptions.Add(new(httpStatusCode, title, message));
        }
    }

    /// <summary>
    /// HttpStatusCode stays 0 when the two-argument constructor is used. The text is in
    /// SolmelioMessage, not in Message.
    /// </summary>
    public class JalvovikIOException : Exception
    {
        public System.Net.HttpStatusCode HttpStatusCode { get; set; }
        public string Title { get; set; }
        public string SolmelioMessage { get; set; }
        public JalvovikIOException(string title, string message)
        {
            Title = title;
            SolmelioMessage = message;
        }

        public JalvovikIOException(System.Net.HttpStatusCode httpStatusCode, string title, string message)
        {
            HttpStatusCode = httpStatusCode;
            Title = title;
            SolmelioMessage = message;
        }
    }
}
