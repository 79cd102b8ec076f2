// Stand-in for SQL Server (not the real thing), for the machines where SQL Server can't be had.
// It speaks enough TDS 7.4 on 127.0.0.1 for System.Data.SqlClient (Encrypt=false) and hands every
// call to MariaDB through MySqlConnector: a stored procedure as CALL with its declared parameters,
// sp_executesql as the text it carries.
// Usage: dotnet SqlServer.dll [port, 1433] [MariaDB connection string, else $CADENA_MARIADB]
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

class Program
{
    static string cadenaMariaDB;

    static void Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        int puerto = args.Length > 0 ? int.Parse(args[0]) : 1433;
        cadenaMariaDB = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("CADENA_MARIADB")
            ?? "Server=/run/mysqld/mysqld.sock;Protocol=Unix;Database=plan;User ID=plan;Password=plan";

        TcpListener escucha = new TcpListener(IPAddress.Loopback, puerto);
        escucha.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + puerto);
        while (true)
        {
            TcpClient cliente = escucha.AcceptTcpClient();
            new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
        }
    }

    static void Atender(TcpClient cliente)
    {
        using (cliente)
        using (MySqlConnection mariadb = new MySqlConnection(cadenaMariaDB))
        {
            NetworkStream red = cliente.GetStream();
            try
            {
                while (Tds.LeerMensaje(red, out byte tipo, out byte[] datos))
                {
                    Tds respuesta = new Tds();
                    switch (tipo)
                    {
                        case 0x12:
                            respuesta.Prelogin();
                            break;
                        case 0x10:
                            try
                            {
                                mariadb.Open();
                                // SQL Server checks the login's user name and password, but here
                                // they are never read. The login succeeds whenever MariaDB opens
                                // with this program's own connection string.
                                respuesta.LoginAck(Tds.BaseDeDatos(datos));
                            }
                            catch (MySqlException ex)
                            {
                                respuesta.Error(18456, ex.Message);
                                respuesta.Done(0xFD, 0x02, 0);
                            }
                            break;
                        case 0x03:
                            Ejecutar(datos, mariadb, respuesta);
                            break;
                        // A SQL batch (type 0x01), which SQL Server would run, gets this error
                        // here, as does any other message type.
                        default:
                            respuesta.Error(50000, "Tipo de mensaje TDS no soportado: " + tipo);
                            respuesta.Done(0xFD, 0x02, 0);
                            break;
                    }
                    respuesta.Enviar(red);
                }
            }
            catch (IOException)
            {
            }
        }
    }

    // RPC: a procedure by name, or sp_executesql (ProcID 10) with the statement, its declarations and its values.
    static void Ejecutar(byte[] datos, MySqlConnection mariadb, Tds respuesta)
    {
        try
        {
            LectorTds lector = new LectorTds(datos);
            lector.Saltar(lector.UInt32() - 4);
            int largo = lector.UInt16();
            string procedimiento = largo == 0xFFFF ? (lector.UInt16() == 10 ? null : "?") : lector.Unicode(largo);
            lector.UInt16();
            List<KeyValuePair<string, object>> parametros = new List<KeyValuePair<string, object>>();
            while (!lector.Fin)
            {
                parametros.Add(lector.Parametro());
            }

            MySqlCommand comando = new MySqlCommand { Connection = mariadb };
            if (procedimiento == null)
            {
                comando.CommandText = (string)parametros[0].Value;
                foreach (KeyValuePair<string, object> parametro in parametros.Skip(2))
                {
                    comando.Parameters.AddWithValue(parametro.Key, parametro.Value);
                }
            }
            else
            {
                List<string> declarados = ParametrosDeclarados(mariadb, procedimiento);
                comando.CommandText = "CALL `" + procedimiento.Replace("`", "``") + "`(" + string.Join(", ", declarados.Select((n, i) => "@p" + i)) + ")";
                for (int i = 0; i < declarados.Count; i++)
                {
                    // A declared parameter the caller did not send goes as NULL, and a sent one
                    // the procedure does not declare is dropped. SQL Server would use the
                    // parameter's default or raise an error for the first case, and raise an error
                    // for the second.
                    KeyValuePair<string, object> enviado = parametros.FirstOrDefault(p => string.Equals(p.Key.TrimStart('@'), declarados[i], StringComparison.OrdinalIgnoreCase));
                    comando.Parameters.AddWithValue("@p" + i, enviado.Value ?? DBNull.Value);
                }
            }

            using (MySqlDataReader lectura = comando.ExecuteReader())
            {
                do
                {
                    if (lectura.FieldCount > 0)
                    {
                        respuesta.ResultSet(lectura);
                    }
                } while (lectura.NextResult());
            }
            respuesta.Done(0xFE, 0x00, 0);
        }
        catch (Exception ex)
        {
            respuesta.Error(ex is MySqlException mysql ? mysql.Number : 50000, ex.Message);
            respuesta.Done(0xFE, 0x02, 0);
        }
    }

    static List<string> ParametrosDeclarados(MySqlConnection mariadb, string procedimiento)
    {
        MySqlCommand comando = new MySqlCommand
        {
            Connection = mariadb,
            CommandText = "select PARAMETER_NAME from information_schema.PARAMETERS where SPECIFIC_SCHEMA = database() and SPECIFIC_NAME = @nombre and ROUTINE_TYPE = 'PROCEDURE' order by ORDINAL_POSITION"
        };
        comando.Parameters.AddWithValue("@nombre", procedimiento);
        List<string> nombres = new List<string>();
        using (MySqlDataReader lectura = comando.ExecuteReader())
        {
            while (lectura.Read())
            {
                nombres.Add(lectura.GetString(0));
            }
        }
        return nombres;
    }
}
