/*
 * Integration tests that need the configured database and the built OnlineSzamla.Konzol.dll in the
 * working directory, and that check the results through the same PostgresConnection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Soltetor.OnlineSzamla.Data;
using Soltetor.Utils;
using Xunit;

namespace OnlineSzamla.Konzol.Tests;

public class OnlineSzamlaTests
{
    private readonly PostgresConnection pc = new PostgresConnection();

    /// <summary>
    /// Returns the first column of the first row. After a multi-row INSERT ... RETURNING this is
    /// the first inserted id, which the later "id &gt;= $1" filters use as their lower bound.
    /// </summary>
    private object Ertek(string sql, params object[] parameters) => pc.Execute(sql, parameters).Rows[0][0];

    [Fact]
    public void ProgramEgyTeljesKortFuttat()
    {
        // The first run goes with a NULL login and must still exit with code 0. The login is
        // restored before the assert, so a failing assert does not leave it NULL.
        pc.Execute("UPDATE tulajdonos SET nav_login = NULL");
        Process hibas = Process.Start("dotnet", "OnlineSzamla.Konzol.dll");
        hibas.WaitForExit();
        pc.Execute("UPDATE tulajdonos SET nav_login = 'tesztuser'");
        Assert.Equal(0, hibas.ExitCode);
        pc.Execute("UPDATE program_allapot SET kommunikacio_kezdet = NULL");
        object szamla = Ertek("INSERT INTO szamla (szamlaszam, szamla_xml) VALUES ('T-1', '<a><invoiceNumber/></a>'), ('T-2', '<a>') RETURNING id");
        object partner = Ertek("INSERT INTO partner (nev, adoszam) VALUES ('jo', '12345676-2-42'), ('rossz', '12345670-2-42'), ('ures', '') RETURNING id");
        string kimenet = "", sor;
        using (Process program = Process.Start(new ProcessStartInfo("dotnet", "OnlineSzamla.Konzol.dll") { RedirectStandardOutput = true }))
        {
            // Output is collected up to the line "Jelenlét jelző futtatása...", and then the
            // process gets two seconds before it is killed.
            while ((sor = program.StandardOutput.ReadLine()) != null && sor != "Jelenlét jelző futtatása...")
            {
                kimenet += sor + "\n";
            }
            program.WaitForExit(2000);
            program.Kill();
        }
        Assert.StartsWith("A program elindult\n", kimenet);
        Assert.Equal("<a><invoiceNumber/></a>", File.ReadAllText(Path.Combine(Directories.XMLDirectory, $"szamla_{szamla}.xml")));
        // T-1 should reach DONE with no messages, which are stored as an empty string and give
        // "DONE:". T-2's malformed XML gives ABORTED with one message.
        Assert.Equal("DONE: ABORTED:Not well-formed XML or no invoiceNumber", Ertek("SELECT string_agg(nav_allapot || ':' || nav_uzenet, ' ' ORDER BY id) FROM szamla WHERE id >= $1", szamla));
        // The partner with an empty tax number is never selected, so adoszam_ervenyes stays NULL,
        // and coalesce prints it as an empty value.
        Assert.Equal("jo:true rossz:false ures:", Ertek("SELECT string_agg(nev || ':' || coalesce(adoszam_ervenyes::text, ''), ' ' ORDER BY id) FROM partner WHERE id >= $1", partner));
        Assert.Equal(1L, Ertek("SELECT count(mukodes) FROM program_allapot"));
        Assert.Equal(1L, Ertek("SELECT count(adoszam) FROM multiker_naplo WHERE uzenet = 'Kommunikáció indul'"));
    }

    [Fact]
    public void KezdetJelzoCsak30MasodpercigTilt()
    {
        // A mark set 31 seconds ago is just outside the window, so the count is 0 until the mark
        // is set to now.
        pc.Execute("UPDATE program_allapot SET kommunikacio_kezdet = now() - interval '31 seconds'");
        Assert.Equal(0, Multiker.OnlineSzamlaKuldoProgramKommunikacioFolyamatban(pc));
        Multiker.OnlineSzamlaKuldoProgramKommunikacioKezdetJelzo(pc);
        Assert.Equal(1, Multiker.OnlineSzamlaKuldoProgramKommunikacioFolyamatban(pc));
    }

    [Fact]
    public void HibasJelszoNavHibavalaszt()
    {
        Directories.CreateXMLDirectory();
        pc.Execute("INSERT INTO szamla (szamlaszam, szamla_xml) VALUES ('T-3', '<a/>')");
        Tulajdonos rossz = new Tulajdonos(pc) { NavPasswordHash = "rossz" };
        // The wrong hash must make the send throw. The XML directory is created first because the
        // invoice copy is written before the call.
        WebException ex = Assert.Throws<WebException>(() => InvoiceManager.SzamlakKuldese(pc, rossz, _ => { }));
        ex.GetWebErrorResponse().LogErrorToFile();
        Assert.EndsWith(" INVALID_SECURITY_USER: Helytelen authentikációs adatok\n", File.ReadAllText(Path.Combine(Directories.XMLDirectory, "hibak.log")));
    }

    [Fact]
    public void HibaNaplozasokIrnakEsNemDobnak()
    {
        string uzenet = Guid.NewGuid().ToString();
        Multiker.HibaNaplozas(pc, uzenet);
        // A null connection throws inside the guarded action, so the call returns without writing
        // to hibanaplo. A null owner still inserts a row with a NULL tax number, which gives two
        // multiker_naplo rows.
        Multiker.HibaNaplozas(null, uzenet);
        Multiker.MultikerHibaNaplozas(new Tulajdonos(pc), uzenet);
        Multiker.MultikerHibaNaplozas(null, uzenet);
        Assert.Equal(1L, Ertek("SELECT count(*) FROM hibanaplo WHERE uzenet = $1", uzenet));
        Assert.Equal(2L, Ertek("SELECT count(*) FROM multiker_naplo WHERE uzenet = $1", uzenet));
    }
}
