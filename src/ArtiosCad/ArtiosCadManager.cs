/*
 * Reads the ArtiosCAD folder and mail recipients from application settings, moves rejected files
 * into an error subfolder of that folder, and mails a rejection notice. MoveToErrors gives the
 * file a free name so existing error files are never overwritten, and returns where it ended up.
 * SendRejectionMail builds the subject and body from the parsed design, if there is one, and from
 * the list of exceptions. It attaches the file only if it still exists at the given path, so after
 * a move the path returned by MoveToErrors is the one that keeps the attachment.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using ERP.Domain.Components;
using ERP.Domain.Helpers;
using CyroNor.ArtiosCad.Classes;
using CyroNor.ArtiosCad.Processors;
using System.Text;
using System.Net.Mail;

namespace CyroNor.ArtiosCad
{
    public static class ArtiosCadManager
    {
        #region Constants

        /// <summary>
        /// Subfolder name that ErrorPath appends to Path.
        /// </summary>
        public const string ErrorFolderName = "Errors";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Read from settings on every access, with no caching; an empty value turns the feature
        /// off through IsArtiosCadEnabled.
        /// </summary>
        public static string Path
        {
            get
            {
                return AppSettings.GetValue("CyroNor.ArtiosCad.Path");
            }
        }

        public static string ErrorPath
        {
            get { return System.IO.Path.Combine(Path, ErrorFolderName); }
        }

        public static string RecipientsString
        {
            get { return AppSettings.GetValue("CyroNor.ArtiosCad.Recipients"); }
        }

        /// <summary>
        /// Splits on semicolons, trims each entry and drops blanks, so "a; ;b;" gives ["a","b"]; a
        /// missing setting gives an empty list, which makes SendRejectionMail return early.
        /// </summary>
        public static List<String> Recipients
        {
            get
            {
                if (string.IsNullOrEmpty(RecipientsString))
                    return new List<string>();
                return RecipientsString.Split(';')
                    .Select(x => x.Trim())
                    .Where(x => !string.IsNullOrEmpty(x))
                    .ToList();
            }
        }

        public static bool IsArtiosCadEnabled
        {
            get
            {
                return !string.IsNullOrEmpty(Path);
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Creates the error folder on demand and then moves the file to the first name not already
        /// taken there.
        /// </summary>
        public static string MoveToErrors(FileInfo fileInfo)
        {
            if (!Directory.Exists(ErrorPath))
            {
                Directory.CreateDirectory(ErrorPath);
            }

            string baseFileName = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);

            string extension = fileInfo.Extension;

            string expectedPath = System.IO.Path.Combine(ErrorPath, fileInfo.Name);

            int counter = 1;
            // Tries numbered names until one is free: if "x.ar2" and "x_(1).ar2" both exist, the
            // loop ends on "x_(2).ar2".
            while (File.Exists(expectedPath))
            {
                expectedPath = System.IO.Path.Combine(ErrorPath, $"{baseFileName}_({counter}){extension}");
                counter += 1;
            }

            // FileInfo.MoveTo also points the passed FileInfo at the new location.
            fileInfo.MoveTo(expectedPath);
            return expectedPath;
        }

        /// <summary>
        /// Invia una mail di avviso per file rifiutati ai destinatari configurati
        /// (CyroNor.ArtiosCad.Recipients), allegando il file se esiste.
        /// Se Recipients e' vuoto o TryGetServiceMailService fallisce, non fa nulla.
        /// </summary>
        public static void SendRejectionMail(string filePath, ArtiosDbDoc artiosDbDoc, List<ArtiosCadException> exceptions)
        {
            var recipients = Recipients;
            if (!recipients.Any())
            {
                return;
            }

            if (!ServiceMailHelper.TryGetServiceMailService(out var mailSender))
            {
                return;
            }

            var fileName = System.IO.Path.GetFileName(filePath);
            var email = new Email(recipients, _buildSubject(fileName, artiosDbDoc), _buildBody(fileName, artiosDbDoc, exceptions), null, null);
            // The mail is still sent without an attachment when the file is no longer at filePath.
            if (File.Exists(filePath))
            {
                email.Attachments.Add(new Attachment(filePath));
            }

            mailSender.Send(email);
        }

        /// <summary>
        /// Falls back to the file name when there is no design or the design name is empty; Rev and
        /// RevNum are joined with no separator, so "B" and 3 give "rev. B3".
        /// </summary>
        private static string _buildSubject(string fileName, ArtiosDbDoc artiosDbDoc)
        {
            if (artiosDbDoc == null || artiosDbDoc.Design == null || string.IsNullOrEmpty(artiosDbDoc.Design.Name))
            {
                return $"[ARTIOSCAD] File rifiutato - {fileName}";
            }
            return $"[ARTIOSCAD] File rifiutato - {artiosDbDoc.Design.Name} rev. {artiosDbDoc.Design.Rev}{artiosDbDoc.Design.RevNum}";
        }

        private static string _buildBody(string fileName, ArtiosDbDoc artiosDbDoc, List<ArtiosCadException> exceptions)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Il file {fileName} non e' stato importato in Jalvovik perche' contiene errori.");
            sb.AppendLine();

            // The design block appears only when a design was parsed; the component count line
            // appears only when Designs holds more than one entry.
            if (artiosDbDoc != null && artiosDbDoc.Design != null)
            {
                sb.AppendLine($"Disegno:  {artiosDbDoc.Design.Name} (rev. {artiosDbDoc.Design.Rev}{artiosDbDoc.Design.RevNum})");
                if (artiosDbDoc.Designs.Count > 1)
                {
                    sb.AppendLine($"Componenti: {artiosDbDoc.Designs.Count} (distinta multipla)");
                }
                if (artiosDbDoc.Design.Designer != null)
                {
                    sb.AppendLine("Designer: " + artiosDbDoc.Design.Designer.Name + " " + artiosDbDoc.Design.Designer.FirstName);
                }
                if (!string.IsNullOrEmpty(artiosDbDoc.Design.Path))
                {
                    sb.AppendLine("Percorso: " + artiosDbDoc.Design.Path);
                }
                sb.AppendLine();
            }

            sb.AppendLine("Motivo del rifiuto:");
            // One line per exception, each pairing its Title with its SolmelioMessage.
            foreach (var exception in exceptions)
            {
                sb.AppendLine($" - {exception.Title}: {exception.SolmelioMessage}");
            }
            sb.AppendLine();
            sb.AppendLine("Correggere il disegno in ArtiosCAD, ri-esportare il file e reinviarlo.");

            return sb.ToString();
        }

        #endregion
    }
}
