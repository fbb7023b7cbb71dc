/*
 * Appends timestamped, level-tagged lines to OnlineSzamla.Konzol.log until Init switches the file
 * to "<database>.log". Both names resolve against the working directory.
 */
namespace Soltetor.Utils;

public static class MultiDebug
{
    private static string logFile = "OnlineSzamla.Konzol.log";

    public static void Init(string database) => logFile = database + ".log";

    public static void WriteInfo(string message) => Write("INFO", message);

    public static void WriteError(string message) => Write("ERROR", message);

    public static void WriteException(Exception ex) => Write("EXCEPTION", ex.ToString());

    private static void Write(string level, string message)
    {
        File.AppendAllText(logFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}\n");
    }
}
