// Stand-in for SQL Server (not the real thing): the TDS packets and tokens that the stand-in reads and
// writes (MS-TDS), no more than System.Data.SqlClient needs for the back end's calls.
using System.Numerics;
using System.Text;
using MySqlConnector;

class Tds
{
    const int TamanoPaquete = 4096;
    // SQL_Latin1_General_CP1_CI_AS: varchar goes in code page 1252.
    static readonly byte[] Intercalacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    public static Encoding Ansi => Encoding.GetEncoding(1252);

    readonly MemoryStream buffer = new MemoryStream();

    public static bool LeerMensaje(Stream red, out byte tipo, out byte[] datos)
    {
        MemoryStream mensaje = new MemoryStream();
        tipo = 0;
        datos = null;
        byte[] cabecera = new byte[8];
        do
        {
            if (!Leer(red, cabecera))
            {
                return false;
            }
            tipo = cabecera[0];
            byte[] cuerpo = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
            if (!Leer(red, cuerpo))
            {
                return false;
            }
            mensaje.Write(cuerpo);
        } while ((cabecera[1] & 0x01) == 0);
        datos = mensaje.ToArray();
        return true;
    }

    static bool Leer(Stream red, byte[] destino)
    {
        int leidos = 0;
        while (leidos < destino.Length)
        {
            int n = red.Read(destino, leidos, destino.Length - leidos);
            if (n == 0)
            {
                return false;
            }
            leidos += n;
        }
        return true;
    }

    // LOGIN7: the database is at the offset and length (in characters) of bytes 68 and 70.
    public static string BaseDeDatos(byte[] login)
    {
        return Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
    }

    public void Enviar(Stream red)
    {
        byte[] datos = buffer.ToArray();
        int enviados = 0;
        byte numero = 1;
        do
        {
            int largo = Math.Min(TamanoPaquete - 8, datos.Length - enviados);
            bool ultimo = enviados + largo == datos.Length;
            byte[] paquete = new byte[largo + 8];
            paquete[0] = 0x04;
            paquete[1] = (byte)(ultimo ? 0x01 : 0x00);
            paquete[2] = (byte)((largo + 8) >> 8);
            paquete[3] = (byte)(largo + 8);
            paquete[6] = numero++;
            Array.Copy(datos, enviados, paquete, 8, largo);
            red.Write(paquete);
            enviados += largo;
        } while (enviados < datos.Length);
    }

    // PRELOGIN answer: version, encryption not supported, instance found, no MARS.
    public void Prelogin()
    {
        Bytes(0x00, 0x00, 21, 0x00, 6);
        Bytes(0x01, 0x00, 27, 0x00, 1);
        Bytes(0x02, 0x00, 28, 0x00, 1);
        Bytes(0x04, 0x00, 29, 0x00, 1);
        Bytes(0xFF);
        Bytes(15, 0, 0x07, 0xD0, 0, 0);
        Bytes(0x02, 0x00, 0x00);
    }

    public void LoginAck(string baseDeDatos)
    {
        // SQL Server reports the database it actually switched to and fails the login if that
        // database does not exist. Here, whatever name the client sent is acknowledged, while
        // MariaDB keeps using the database from its own connection string.
        EnvChange(1, BVarChar(baseDeDatos), BVarChar(baseDeDatos));
        EnvChange(7, new byte[] { 5 }.Concat(Intercalacion).ToArray(), new byte[] { 0 });
        EnvChange(4, BVarChar(TamanoPaquete.ToString()), BVarChar(TamanoPaquete.ToString()));
        byte[] programa = BVarChar("Microsoft SQL Server");
        Bytes(0xAD);
        UInt16(1 + 4 + programa.Length + 4);
        Bytes(0x01, 0x74, 0x00, 0x00, 0x04);
        Bytes(programa);
        Bytes(15, 0, 0x07, 0xD0);
        Done(0xFD, 0x00, 0);
    }

    void EnvChange(byte tipo, byte[] nuevo, byte[] viejo)
    {
        Bytes(0xE3);
        UInt16(1 + nuevo.Length + viejo.Length);
        Bytes(tipo);
        Bytes(nuevo);
        Bytes(viejo);
    }

    public void Done(byte token, ushort estado, long filas)
    {
        Bytes(token);
        UInt16(estado);
        UInt16(token == 0xFD ? 0 : 0xC1);
        Bytes(BitConverter.GetBytes(filas));
    }

    public void Error(int numero, string mensaje)
    {
        byte[] texto = Encoding.Unicode.GetBytes(mensaje);
        Bytes(0xAA);
        UInt16(4 + 1 + 1 + 2 + texto.Length + 1 + 1 + 4);
        Bytes(BitConverter.GetBytes(numero));
        // State 1 and severity 16 are fixed, and the server and procedure names go empty with line
        // number 1 whatever the failure, whereas SQL Server fills these from the actual error.
        Bytes(1, 16);
        UInt16(mensaje.Length);
        Bytes(texto);
        Bytes(0, 0);
        Bytes(BitConverter.GetBytes(1));
    }

    enum Clase { Entero, Decimal, Real, Fecha, Binario, Texto }

    // One result set: COLMETADATA, its ROWs and DONEINPROC. Integer columns whose values all fit in int
    // go as int, else as bigint; decimals with the largest scale of their values.
    public void ResultSet(MySqlDataReader lectura)
    {
        int n = lectura.FieldCount;
        List<object[]> filas = new List<object[]>();
        while (lectura.Read())
        {
            object[] fila = new object[n];
            lectura.GetValues(fila);
            filas.Add(fila);
        }

        Clase[] clases = new Clase[n];
        int[] tamanos = new int[n];
        Bytes(0x81);
        UInt16(n);
        for (int i = 0; i < n; i++)
        {
            List<object> valores = filas.Select(f => f[i]).Where(v => v != DBNull.Value).ToList();
            TypeCode codigo = Type.GetTypeCode(lectura.GetFieldType(i));
            Bytes(0, 0, 0, 0, 0x01, 0x00);
            // A boolean column goes as int, whereas SQL Server sends a bit column as bit, so
            // SqlClient hands such values out as int rather than bool.
            if (codigo == TypeCode.Boolean || (codigo >= TypeCode.SByte && codigo <= TypeCode.UInt64))
            {
                clases[i] = Clase.Entero;
                tamanos[i] = valores.All(v => Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue) ? 4 : 8;
                Bytes(0x26, (byte)tamanos[i]);
            }
            else if (codigo == TypeCode.Decimal)
            {
                clases[i] = Clase.Decimal;
                tamanos[i] = valores.Select(v => (decimal.GetBits((decimal)v)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
                Bytes(0x6A, 17, 38, (byte)tamanos[i]);
            }
            else if (codigo == TypeCode.Single || codigo == TypeCode.Double)
            {
                clases[i] = Clase.Real;
                Bytes(0x6D, 8);
            }
            else if (codigo == TypeCode.DateTime)
            {
                clases[i] = Clase.Fecha;
                // Every date and time column goes as datetime2 with scale 7, whatever its type in
                // MariaDB.
                Bytes(0x2A, 7);
            }
            else if (lectura.GetFieldType(i) == typeof(byte[]))
            {
                clases[i] = Clase.Binario;
                // Binary columns go as varbinary(max) whatever their declared length, unlike SQL
                // Server, which sends the column's own type.
                Bytes(0xA5, 0xFF, 0xFF);
            }
            else
            {
                clases[i] = Clase.Texto;
                // Every text column goes as nvarchar(max) whatever its declared type and length,
                // where SQL Server would send the column's own type.
                Bytes(0xE7, 0xFF, 0xFF);
                Bytes(Intercalacion);
            }
            Bytes(BVarChar(lectura.GetName(i)));
        }

        foreach (object[] fila in filas)
        {
            Bytes(0xD1);
            for (int i = 0; i < n; i++)
            {
                Valor(clases[i], tamanos[i], fila[i]);
            }
        }
        Done(0xFF, 0x11, filas.Count);
    }

    void Valor(Clase clase, int tamano, object valor)
    {
        bool nulo = valor == DBNull.Value;
        switch (clase)
        {
            case Clase.Entero:
                Bytes((byte)(nulo ? 0 : tamano));
                if (!nulo)
                {
                    Bytes(BitConverter.GetBytes(Convert.ToInt64(valor)).Take(tamano).ToArray());
                }
                break;
            case Clase.Decimal:
                Bytes((byte)(nulo ? 0 : 17));
                if (!nulo)
                {
                    decimal d = (decimal)valor;
                    int[] partes = decimal.GetBits(d);
                    BigInteger entero = (new BigInteger((uint)partes[2]) << 64 | new BigInteger((uint)partes[1]) << 32 | (uint)partes[0])
                        * BigInteger.Pow(10, tamano - ((partes[3] >> 16) & 0xFF));
                    byte[] magnitud = new byte[16];
                    entero.ToByteArray(true).CopyTo(magnitud, 0);
                    Bytes((byte)(d < 0 ? 0 : 1));
                    Bytes(magnitud);
                }
                break;
            case Clase.Real:
                Bytes((byte)(nulo ? 0 : 8));
                if (!nulo)
                {
                    Bytes(BitConverter.GetBytes(Convert.ToDouble(valor)));
                }
                break;
            case Clase.Fecha:
                Bytes((byte)(nulo ? 0 : 8));
                if (!nulo)
                {
                    DateTime fecha = (DateTime)valor;
                    Bytes(BitConverter.GetBytes(fecha.TimeOfDay.Ticks).Take(5).ToArray());
                    Bytes(BitConverter.GetBytes((fecha.Date - DateTime.MinValue).Days).Take(3).ToArray());
                }
                break;
            default:
                Plp(nulo ? null : clase == Clase.Binario ? (byte[])valor : Encoding.Unicode.GetBytes(Convert.ToString(valor)));
                break;
        }
    }

    void Plp(byte[] datos)
    {
        if (datos == null)
        {
            Bytes(BitConverter.GetBytes(ulong.MaxValue));
            return;
        }
        Bytes(BitConverter.GetBytes((ulong)datos.Length));
        if (datos.Length > 0)
        {
            Bytes(BitConverter.GetBytes(datos.Length));
            Bytes(datos);
        }
        Bytes(0, 0, 0, 0);
    }

    static byte[] BVarChar(string texto)
    {
        return new byte[] { (byte)texto.Length }.Concat(Encoding.Unicode.GetBytes(texto)).ToArray();
    }

    void UInt16(int valor)
    {
        Bytes((byte)valor, (byte)(valor >> 8));
    }

    void Bytes(params byte[] datos)
    {
        buffer.Write(datos);
    }
}

class LectorTds
{
    readonly byte[] datos;
    int posicion;

    public LectorTds(byte[] datos)
    {
        this.datos = datos;
    }

    public bool Fin => posicion >= datos.Length;

    public byte Byte() => datos[posicion++];

    public int UInt16() => Byte() | Byte() << 8;

    public int UInt32() => UInt16() | UInt16() << 16;

    public void Saltar(int n) => posicion += n;

    public byte[] Bytes(int n)
    {
        byte[] b = datos.AsSpan(posicion, n).ToArray();
        posicion += n;
        return b;
    }

    public string Unicode(int caracteres) => Encoding.Unicode.GetString(Bytes(caracteres * 2));

    public byte[] Corto()
    {
        int largo = UInt16();
        return largo == 0xFFFF ? null : Bytes(largo);
    }

    public byte[] Plp()
    {
        if (BitConverter.ToUInt64(Bytes(8)) == ulong.MaxValue)
        {
            return null;
        }
        MemoryStream partes = new MemoryStream();
        for (int largo = (int)BitConverter.ToUInt32(Bytes(4)); largo != 0; largo = (int)BitConverter.ToUInt32(Bytes(4)))
        {
            partes.Write(Bytes(largo));
        }
        return partes.ToArray();
    }

    // Reads an RPC request's parameters: the types that SqlClient sends for the back end's calls.
    public KeyValuePair<string, object> Parametro()
    {
        string nombre = Unicode(Byte());
        // The status byte, which marks output parameters, is discarded and no RETURNVALUE token is
        // ever sent, so an output parameter gets no value back, unlike with SQL Server.
        Byte();
        byte tipo = Byte();
        object valor;
        switch (tipo)
        {
            case 0x26: // INTN
            case 0x68: // BITN
            case 0x6D: // FLTN
            case 0x6F: // DATETIMN
            {
                Byte();
                byte[] b = Bytes(Byte());
                valor = b.Length == 0 ? DBNull.Value
                    : tipo == 0x68 ? b[0] != 0
                    : tipo == 0x6D ? (b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b))
                    : tipo == 0x6F ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddTicks(BitConverter.ToUInt32(b, 4) * 100000L / 3)
                    : b.Length == 1 ? b[0] : b.Length == 2 ? BitConverter.ToInt16(b) : b.Length == 4 ? BitConverter.ToInt32(b) : (object)BitConverter.ToInt64(b);
                break;
            }
            case 0x28: // DATEN
            {
                byte[] b = Bytes(Byte());
                valor = b.Length == 0 ? DBNull.Value : DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16);
                break;
            }
            case 0x6A: // DECIMALN
            case 0x6C: // NUMERICN
            {
                Byte();
                Byte();
                byte escala = Byte();
                byte[] b = Bytes(Byte());
                byte[] m = new byte[16];
                if (b.Length > 0)
                {
                    Array.Copy(b, 1, m, 0, b.Length - 1);
                }
                valor = b.Length == 0 ? DBNull.Value : new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), b[0] == 0, escala);
                break;
            }
            case 0xA7: // BIGVARCHAR
            case 0xAF: // BIGCHAR
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
            case 0xA5: // BIGVARBINARY
            case 0xAD: // BIGBINARY
            {
                int maximo = UInt16();
                if (tipo != 0xA5 && tipo != 0xAD)
                {
                    Bytes(5);
                }
                byte[] b = maximo == 0xFFFF ? Plp() : Corto();
                valor = b == null ? DBNull.Value
                    : tipo == 0xA5 || tipo == 0xAD ? b
                    : tipo == 0xE7 || tipo == 0xEF ? Encoding.Unicode.GetString(b) : Tds.Ansi.GetString(b);
                break;
            }
            case 0xF1: // XML
            {
                if (Byte() != 0)
                {
                    Unicode(Byte());
                    Unicode(Byte());
                    Unicode(UInt16());
                }
                byte[] b = Plp();
                valor = b == null ? DBNull.Value : Encoding.Unicode.GetString(b).TrimStart('\uFEFF');
                break;
            }
            default:
                // A parameter type that SQL Server accepts but that is not listed here, such as
                // money or uniqueidentifier, makes the whole call fail with error 50000 through
                // the catch in Ejecutar.
                throw new NotSupportedException("Tipo de parametro TDS no soportado: 0x" + tipo.ToString("X2"));
        }
        return new KeyValuePair<string, object>(nombre, valor);
    }
}
