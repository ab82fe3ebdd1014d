/*
 * Holds the Esolver export settings and the shared save step. Path and BackupPath come from
 * AppSettings on every access, so a changed setting applies on the next read. Separator and
 * Extension depend on the active license's company code and decide how exported rows are joined
 * and what extension their files get. SaveChanges runs the import save on a worker thread and
 * turns every failure into EsolverExceptions, whose Exceptions list holds one title and message
 * pair per error.
 */
using ERP.Database;
using ERP.Database.Extensions;
using ERP.Domain;
using ERP.Domain.Components;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;

namespace CyroNor.Esolver.Requests
{
    public static class BaseHelper
    {
        public static String Path
        {
            get { return AppSettings.GetValue("CyroNor.Esolver.Path"); }
        }
        public static String BackupPath
        {
            get { return AppSettings.GetValue("CyroNor.Esolver.BackupPath"); }
        }
        public static String Separator
        {
            get {
                // The IXVILIX license writes fields joined with no separator and uses a TXT
                // extension; everyone else gets ";" and csv.
                if (ProductActivator.GetActiveLicenseData<String>("Customer.CompanyCode") == "IXVILIX") {
                    return String.Empty;
                }
                return ";";
            }
        }
        /// <summary>
        /// Tests the same company code as Separator, so the two always change together: that code
        /// gets a TXT file with unseparated fields, and every other code gets a csv file with ";".
        /// </summary>
        public static String Extension
        {
            get
            {
                if (ERP.Domain.ProductActivator.GetActiveLicenseData<String>("Customer.CompanyCode") == "IXVILIX")
                {
                    return "TXT";
                }
                return "csv";
            }
        }

        /// <summary>
        /// Awaiting this task rethrows the EsolverExceptions raised inside Task.Run, so callers
        /// catch that type rather than the Entity Framework exceptions.
        /// </summary>
        public static async Task SaveChanges(ErpDatabaseContainer dbContext)
        {
            await Task.Run(() =>
            {
                try
                {
                    dbContext.SaveImportChanges();
                }
                catch (Exception ex)
                {
                    // A validation failure becomes one EsolverException per failing property,
                    // titled with the property name, e.g. two invalid fields on one entity and one
                    // on another give a list of three.
                    if (ex is System.Data.Entity.Validation.DbEntityValidationException)
                    {
                        List<EsolverException> errors = new List<EsolverException>();
                        foreach (System.Data.Entity.Validation.DbEntityValidationResult eve in (ex as System.Data.Entity.Validation.DbEntityValidationException).EntityValidationErrors)
                        {
                            foreach (System.Data.Entity.Validation.DbValidationError ve in eve.ValidationErrors)
                            {
                                errors.Add(new EsolverException(ve.PropertyName, ve.ErrorMessage));
                            }
                        }
                        throw new EsolverExceptions(errors);
                    }
                    else if (ex is System.Data.Entity.Infrastructure.DbUpdateException)
                    {
                        // A DbUpdateException with no inner exception skips this block and falls
                        // through to the generic "Error on Saving" with its own message.
                        if (ex.InnerException != null)
                        {
                            // Reads two levels down where there is a second level.
                            throw new EsolverExceptions("Error on Saving", (ex.InnerException.InnerException ?? ex.InnerException).Message);
                        }
                    }
                    // Reached for every exception type other than the two handled above, so no
                    // exception leaves this method unwrapped.
                    throw new EsolverExceptions("Error on Saving", ex.Message);
                }
            });
        }
    }

    /// <summary>
    /// Carries a list of title and message pairs instead of one message, so a single save can
    /// report several validation errors at once.
    /// </summary>
    public class EsolverExceptions : Exception
    {
        private List<EsolverException> _exceptions;

        public List<EsolverException> Exceptions
        {
            get
            {
                // The list is created on first read, so Exceptions is never null, even after the
                // parameterless constructor.
                if (this._exceptions == null)
                {
                    this._exceptions = new List<EsolverException>();
                }
                return this._exceptions;
            }
        }
        public EsolverExceptions()
        {
        }
        public EsolverExceptions(List<EsolverException> exceptions)
        {
            this.Exceptions.AddRange(exceptions);
        }
        public EsolverExceptions(String title, String message)
        {
            this.Exceptions.Add(new EsolverException(title, message));
        }
    }
    /// <summary>
    /// One reported error: Title names its origin (a property name or a step) and SolmelioMessage
    /// holds the text.
    /// </summary>
    public class EsolverException : Exception
    {
        public String Title { get; set; }
        public String SolmelioMessage { get; set; }

        public EsolverException(String title, String message) 
        {
            Title = title;
            SolmelioMessage = message;
        }
    }
}
