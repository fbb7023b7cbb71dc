/*
 * Turns the XML body of a failed HTTP call into an error object and appends its code and message
 * as one timestamped line to hibak.log in the XML directory.
 */
using System.Net;
using System.Xml.Serialization;
using Soltetor.Utils;

namespace Soltetor.OnlineSzamla.Data;

public class GeneralErrorResponse
{
    public Result result;

    public class Result
    {
        public string errorCode;
        public string message;
    }

    public void LogErrorToFile()
    {
        File.AppendAllText(Path.Combine(Directories.XMLDirectory, "hibak.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {result.errorCode}: {result.message}\n");
    }
}

public static class WebExceptionExtensions
{
    public static GeneralErrorResponse GetWebErrorResponse(this WebException ex)
    {
        // The body is read from the failed response's stream, and its elements fill the public
        // fields by name.
        return (GeneralErrorResponse)new XmlSerializer(typeof(GeneralErrorResponse)).Deserialize(ex.Response.GetResponseStream());
    }
}
