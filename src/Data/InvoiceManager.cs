/*
 * Sends invoices that have no transaction id yet and polls the status of invoices that were
 * already sent, keeping each invoice's progress in the szamla table. SzamlakKuldese stores the
 * returned transaction id and sets the row to RECEIVED, which is what makes
 * SzamlakAllapotanakLekerdezese select it. That query overwrites the state with each reply, so a
 * row leaves the polling loop once its state is no longer RECEIVED or PROCESSING. Both methods
 * call NavHivas, which adds the login and the password hash to each request.
 */
using System.Data;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Soltetor.Utils;

namespace Soltetor.OnlineSzamla.Data;

public static class InvoiceManager
{
    public static void SzamlakKuldese(PostgresConnection pc, Tulajdonos tulajdonos, Action<string> log)
    {
        foreach (DataRow row in pc.Execute("SELECT id, szamlaszam, szamla_xml FROM szamla WHERE tranzakcio_azonosito IS NULL").Rows)
        {
            string xml = (string)row["szamla_xml"];
            // A copy is written as szamla_<id>.xml before the call, so if the call throws, the
            // loop stops with the file written but the row not updated.
            File.WriteAllText(Path.Combine(Directories.XMLDirectory, $"szamla_{row["id"]}.xml"), xml);
            XElement valasz = NavHivas(pc, tulajdonos, "manageInvoice", new XElement("invoiceData", Convert.ToBase64String(Encoding.UTF8.GetBytes(xml))));
            string azonosito = valasz.Element("transactionId").Value;
            pc.Execute("UPDATE szamla SET tranzakcio_azonosito = $1, nav_allapot = 'RECEIVED' WHERE id = $2", azonosito, row["id"]);
            log($"{row["szamlaszam"]} elküldve: {azonosito}");
        }
    }

    public static void SzamlakAllapotanakLekerdezese(PostgresConnection pc, Tulajdonos tulajdonos, Action<string> log)
    {
        foreach (DataRow row in pc.Execute("SELECT id, szamlaszam, tranzakcio_azonosito FROM szamla WHERE nav_allapot IN ('RECEIVED', 'PROCESSING')").Rows)
        {
            XElement valasz = NavHivas(pc, tulajdonos, "queryTransactionStatus", new XElement("transactionId", row["tranzakcio_azonosito"]));
            string allapot = valasz.Element("invoiceStatus").Value;
            // Several message elements become one string, such as "a; b". No message elements give
            // an empty string.
            string uzenet = string.Join("; ", valasz.Elements("message").Select(message => message.Value));
            pc.Execute("UPDATE szamla SET nav_allapot = $1, nav_uzenet = $2 WHERE id = $3", allapot, uzenet, row["id"]);
            log($"{row["szamlaszam"]}: {allapot} {uzenet}");
        }
    }

    internal static XElement NavHivas(PostgresConnection pc, Tulajdonos tulajdonos, string muvelet, XElement tartalom)
    {
        XElement keres = new XElement(muvelet + "Request",
            new XElement("user", new XElement("login", tulajdonos.NavLogin), new XElement("passwordHash", tulajdonos.NavPasswordHash)), tartalom);
        using (WebClient client = new WebClient())
        {
            client.Headers[HttpRequestHeader.ContentType] = "application/xml";
            // The URL is reread from nav_parameter on every call. UploadString posts to
            // <url>/<operation>, and an HTTP error status surfaces as a WebException.
            return XElement.Parse(client.UploadString($"{new NavParameter(pc).Url}/{muvelet}", keres.ToString()));
        }
    }
}
