/*
 * Holds one job's description, status, error code, error message and URL as settable strings. The
 * parameterless constructor leaves all five null.
 */
using System.Xml.Serialization;

public class JobStatus
{
    public JobStatus() { }

    public JobStatus(string description, string jobStatus, string errorCode, string errorMessage, string url)
    {
        this.description = description;
        this.jobStatus = jobStatus;
        this.errorCode = errorCode;
        this.errorMessage = errorMessage;
        this.url = url;
    }

    public string description { get; set; }
    public string jobStatus { get; set; }
    public string errorCode { get; set; }
    public string errorMessage { get; set; }
    public string url { get; set; }
}
