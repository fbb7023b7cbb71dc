/*
 * Checks each partner whose tax number is non-empty and has not been checked yet. It sends the
 * first eight characters, so 12345676-2-42 becomes 12345676, and stores the true or false reply in
 * adoszam_ervenyes, so that row is not selected again.
 */
using System.Data;
using System.Xml.Linq;

namespace Soltetor.OnlineSzamla.Data;

public static class TaxPayerManager
{
    public static void PartnerAdoszamokEllenorzese(PostgresConnection pc, Action<string> log)
    {
        Tulajdonos tulajdonos = new Tulajdonos(pc);
        foreach (DataRow row in pc.Execute("SELECT id, nev, left(adoszam, 8) AS torzsszam FROM partner WHERE adoszam <> '' AND adoszam_ervenyes IS NULL").Rows)
        {
            XElement valasz = InvoiceManager.NavHivas(pc, tulajdonos, "queryTaxpayer", new XElement("taxNumber", row["torzsszam"]));
            bool ervenyes = bool.Parse(valasz.Element("taxpayerValidity").Value);
            pc.Execute("UPDATE partner SET adoszam_ervenyes = $1 WHERE id = $2", ervenyes, row["id"]);
            log($"{row["nev"]} adószáma érvényes: {ervenyes}");
        }
    }
}
