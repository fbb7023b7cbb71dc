/*
 * Reads the owner's tax number and login from the first tulajdonos row. The password is kept only
 * as the uppercase hex SHA-512 of its UTF-8 bytes. A NULL in any of the three columns makes its
 * string cast throw.
 */
using System.Data;
using System.Security.Cryptography;
using System.Text;

namespace Soltetor.OnlineSzamla.Data;

public class Tulajdonos
{
    public string Adoszam;
    public string NavLogin;
    public string NavPasswordHash;

    public Tulajdonos(PostgresConnection pc)
    {
        DataRow row = pc.Execute("SELECT adoszam, nav_login, nav_jelszo FROM tulajdonos").Rows[0];
        Adoszam = (string)row["adoszam"];
        NavLogin = (string)row["nav_login"];
        NavPasswordHash = Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes((string)row["nav_jelszo"])));
    }
}
