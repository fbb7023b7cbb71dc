/*
 * Holds the SQL behind the program's heartbeat columns and its two log tables. The start mark and
 * the count over the last 30 seconds work as a pair: they tell a caller whether a communication
 * round began recently.
 */
using Soltetor.Utils;

namespace Soltetor.OnlineSzamla.Data;

public static class Multiker
{
    private const string NaploInsert = "INSERT INTO multiker_naplo (adoszam, uzenet) VALUES ($1, $2)";

    /// <summary>
    /// count(*) comes back boxed as a long, so it is unboxed to long before it is narrowed to int.
    /// With one program_allapot row, the result is 0 or 1.
    /// </summary>
    public static int OnlineSzamlaKuldoProgramKommunikacioFolyamatban(PostgresConnection pc) => (int)(long)pc.Execute("SELECT count(*) FROM program_allapot WHERE kommunikacio_kezdet > now() - interval '30 seconds'").Rows[0][0];

    public static void OnlineSzamlaKuldoProgramKommunikacioKezdetJelzo(PostgresConnection pc) => pc.Execute("UPDATE program_allapot SET kommunikacio_kezdet = now()");

    public static void OnlineSzamlaKuldoProgramMukodesJelzo(PostgresConnection pc) => pc.Execute("UPDATE program_allapot SET mukodes = now()");

    public static void MultikerNaplozas(PostgresConnection pc, Tulajdonos tulajdonos) => pc.Execute(NaploInsert, tulajdonos.Adoszam, "Kommunikáció indul");

    /// <summary>
    /// The connection is created inside the guarded action, so a database that cannot be reached is
    /// logged rather than thrown. A null tulajdonos stores a NULL adoszam.
    /// </summary>
    public static void MultikerHibaNaplozas(Tulajdonos tulajdonos, string uzenet) => Naplozas(() => new PostgresConnection().Execute(NaploInsert, tulajdonos?.Adoszam, uzenet));

    public static void HibaNaplozas(PostgresConnection pc, string uzenet) => Naplozas(() => pc.Execute("INSERT INTO hibanaplo (uzenet) VALUES ($1)", uzenet));

    // The error logs never throw: Program calls them in catch blocks.
    private static void Naplozas(Action naplozas)
    {
        try
        {
            naplozas();
        }
        catch (Exception ex)
        {
            MultiDebug.WriteException(ex);
        }
    }
}
