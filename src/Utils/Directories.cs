/*
 * Resolves the XML directory against the current working directory each time it is read.
 */
namespace Soltetor.Utils;

public static class Directories
{
    public static string XMLDirectory => Path.GetFullPath("XML");

    public static void CreateXMLDirectory() => Directory.CreateDirectory(XMLDirectory);
}
