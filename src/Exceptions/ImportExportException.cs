using System;


namespace Belrezo.AvenueClient.Exceptions
{
    /// <summary>
    /// An exception to handle import export errors.
    /// </summary>
    public class ImportExportException : Exception
    {
        #region public properties

        /// <summary>
        /// Gets or sets the file causing the exception.
        /// </summary>
        public string File { get; private set; }

        #endregion public properties

        #region constructors

        /// <summary>
        /// Initializes a new instance of the ImportExportException class, default constructor.
        /// </summary>
        public ImportExportException() : base() { }

        /// <summary>
        /// Initializes a new instance of the ImportExportException class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="file">The import or export file causing the exception.</param>
        public ImportExportException(string message, string file) : base(message)
        {
            // File is left null when the parameterless constructor is used, and its private setter
            // means only these constructors can set it.
            this.File = file;
        }

        /// <summary>
        /// Initializes a new instance of the ImportExportException class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="file">The import or export file causing the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public ImportExportException(string message, string file, Exception innerException) : base(message, innerException)
        {
            // Same as the two-argument form, but the underlying failure is kept as InnerException
            // so it is not lost when logging.
            this.File = file;
        }

        #endregion constructors
    }
}
