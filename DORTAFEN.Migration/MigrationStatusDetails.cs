/*
 * Carries one migration outcome as a Status, remarks and the exception, all three set together
 * through SetStatus; ToString prints them as three labelled lines.
 */
using System;

namespace DORTAFEN.DBLayer
{
    /// <summary>
    /// Success is the first member, value 0, so a new MigrationStatusDetails starts out as Success.
    /// </summary>
    public enum Status
    {
        Success,
        Fail,
        Err_DBFileNotExist
    }

    public class MigrationStatusDetails
    {
        public Status Status { get; set; }

        public string Remarks { get; set; }

        public Exception Exception { get; set; }

        public void SetStatus(Status status, Exception exception, string remarks)
        {
            this.Status = status;
            this.Exception = exception;
            this.Remarks = remarks;
        }

        /// <summary>
        /// Copies the three values of another result, which must not be null.
        /// </summary>
        public void SetStatus(MigrationStatusDetails details)
        {
            this.SetStatus(details.Status, details.Exception, details.Remarks);
        }

        public override string ToString()
        {
            return "Status : " + this.Status + Environment.NewLine + "Remarks : " + this.Remarks + Environment.NewLine + "Exception : " + this.Exception;
        }
    }
}
