/*
 * Exception that carries a list of title and message pairs, so several failures can be raised as
 * one. The list is created on first access and filled by the constructors.
 */
using System;
using System.Collections.Generic;

namespace CyroNor.ArtiosCad.Processors
{
    public class ArtiosCadExceptions : Exception
    {
        private List<ArtiosCadException> _exceptions;
        /// <summary>
        /// Created lazily, so the getter never returns null, even on an instance built with the
        /// parameterless constructor.
        /// </summary>
        public List<ArtiosCadException> Exceptions
        {
            get
            {
                if (_exceptions == null)
                {
                    _exceptions = new List<ArtiosCadException>();
                }

                return _exceptions;
            }
        }

        public ArtiosCadExceptions() { }

        public ArtiosCadExceptions(List<ArtiosCadException> exceptions)
        {
            // AddRange copies the entries into the new list, and a null argument throws
            // ArgumentNullException.
            Exceptions.AddRange(exceptions);
        }

        public ArtiosCadExceptions(string title, string message)
        {
            // The single pair is wrapped in an ArtiosCadException, so readers find the text in
            // Exceptions and not in Message.
            Exceptions.Add(new ArtiosCadException(title, message));
        }
    }

    /// <summary>
    /// Carries its text in SolmelioMessage; the base Exception.Message is not set by this constructor.
    /// </summary>
    public class ArtiosCadException : Exception
    {
        public string Title { get; set; }
        public string SolmelioMessage { get; set; }

        /// <summary>
        /// Title and message are stored as settable properties and can still be changed after
        /// construction.
        /// </summary>
        public ArtiosCadException(string title, string message)
        {
            Title = title;
            SolmelioMessage = message;
        }
    }
}
