/*
 * Exception types that carry one or more titled error messages, optionally with an HTTP status.
 * PRIVERIOExceptions wraps a list of PRIVERIOException entries, and each of its constructors adds
 * entries through the Exceptions property. Api._callAndParseApi later turns each entry's Title and
 * SolmelioMessage into a JSON error record.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace CyroNor.PRIVERIO
{
    public class PRIVERIOExceptions : Exception
    {
        private List<PRIVERIOException> _exceptions;
        public List<PRIVERIOException> Exceptions
        {
            get
            {
                // The list is created on first access, so Exceptions is never null and the
                // constructors can add to it directly.
                if (_exceptions == null)
                {
                    _exceptions = new List<PRIVERIOException>();
                }
                return _exceptions;
            }
        }
        public PRIVERIOExceptions() { }
        /// <summary>
        /// AddRange throws ArgumentNullException if exceptions is null.
        /// </summary>
        public PRIVERIOExceptions(List<PRIVERIOException> exceptions)
        {
            Exceptions.AddRange(exceptions);
        }
        public PRIVERIOExceptions(string title, string message)
        {
            Exceptions.Add(new PRIVERIOException(title, message));
        }
        public PRIVERIOExceptions(HttpStatusCode httpStatusCode, string title, string message)
        {
            Exceptions.Add(new PRIVERIOException(httpStatusCode, title, message));
        }
    }

    public class PRIVERIOException : Exception
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public string Title { get; set; }
        public string SolmelioMessage { get; set; }
        /// <summary>
        /// HttpStatusCode keeps its default of 0 here, and the text goes to SolmelioMessage, not to
        /// the base Exception.Message.
        /// </summary>
        public PRIVERIOException(string title, string message)
        {
            this.Title = title;
            this.SolmelioMessage = message;
        }

        public PRIVERIOException(HttpStatusCode httpStatusCode, string title, string message)
        {
            this.HttpStatusCode = httpStatusCode;
            this.Title = title;
            this.SolmelioMessage = message;
        }
    }
}
