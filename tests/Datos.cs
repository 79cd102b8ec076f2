/*
 * Creates the users, contracts and sessions the tests run against, and parses Service's JSON
 * answers. Insertar writes rows directly with positional parameters. NuevoUsuario and
 * NuevoContrato build a contract whose password matches the one Entrar sends to Login, and
 * NuevaSesion chains these three calls to give a token plus the contract id. Tabla pulls one named
 * array out of a JSON object.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using _WebservicesIntegradoPlan;
using Newtonsoft.Json.Linq;

// Rows that the tests make for themselves, through the SQL Server stand-in.
public static class Datos
{
    /// <summary>
    /// Read once, when the class is first used; without a cadCon entry every Datos member fails.
    /// </summary>
    static string cadCon = ConfigurationManager.ConnectionStrings["cadCon"].ConnectionString;

    // Runs sql with its values as @p0, @p1, ... and returns LAST_INSERT_ID().
    public static int Insertar(string sql, params object[] valores)
    {
        using (SqlConnection MyCn = new SqlConnection(cadCon))
        {
            // The appended select runs on the same connection, so it reports the id generated by
            // this insert, and ExecuteScalar returns that single value.
            SqlCommand MyCmd = new SqlCommand { CommandText = sql + "; select last_insert_id()", Connection = MyCn };
            for (int i = 0; i < valores.Length; i++)
            {
                // Values bind by position: the i-th argument becomes @pi, so Insertar(sql, 7, 8)
                // binds @p0 = 7 and @p1 = 8.
                MyCmd.Parameters.AddWithValue("@p" + i, valores[i]);
            }
            MyCn.Open();
            return Convert.ToInt32(MyCmd.ExecuteScalar());
        }
    }

    public static string NuevoUsuario()
    {
        // A "u" plus 15 hex digits of a new Guid gives a 16-character name that differs on each
        // call, so tests never collide on usuario.
        return "u" + Guid.NewGuid().ToString("N").Substring(0, 15);
    }

    public static string NuevoTelefono()
    {
        // The upper bound of Next is exclusive, so this yields "6" followed by eight digits.
        // Seeding from a Guid keeps calls made in quick succession from sharing a seed.
        return "6" + new Random(Guid.NewGuid().GetHashCode()).Next(10000000, 99999999);
    }

    public static int NuevoContrato(string usuario, string telefono = "600111222")
    {
        // "clave1" must match the password that Entrar passes to Login.
        return Insertar("insert into contratos (usuario, password, nombre, telefono) values (@p0, 'clave1', 'Ana', @p1)", usuario, telefono);
    }

    // A session opened through Login; returns its token.
    public static string Entrar(string usuario, string udid = "udid-1")
    {
        // A fourth Login argument of 1 asks for a token. Login's answer names its array "Table",
        // unlike the default key in Tabla.
        return (string)Tabla(new Service().Login(usuario, "clave1", 1, "apple", udid, "iPhone"), "Table")[0]["token"];
    }

    public static string NuevaSesion(out int contrato, string udid = "udid-1")
    {
        string usuario = NuevoUsuario();
        contrato = NuevoContrato(usuario);
        return Entrar(usuario, udid);
    }

    /// <summary>
    /// JObject keys are case-sensitive, so nombre must match exactly; a missing key leaves the
    /// result null.
    /// </summary>
    public static JArray Tabla(string json, string nombre = "table")
    {
        return (JArray)JObject.Parse(json)[nombre];
    }
}
