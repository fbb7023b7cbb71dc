/*
 * Loads the service URL and the repeat timer from the first nav_parameter row. The unboxing cast
 * needs repeat_timer to be a four-byte integer.
 */
using System.Data;

namespace Soltetor.OnlineSzamla.Data;

public class NavParameter
{
    public string Url;
    public int RepeatTimer;

    public NavParameter(PostgresConnection pc)
    {
        DataRow row = pc.Execute("SELECT url, repeat_timer FROM nav_parameter").Rows[0];
        Url = (string)row["url"];
        RepeatTimer = (int)row["repeat_timer"];
    }
}
