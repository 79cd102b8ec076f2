/*
 * Runs SQL Server stored procedures on behalf of callers and returns their result sets as text,
 * mostly JSON. Nearly every public method follows one path: it builds a connection from the
 * caller's connection string, binds typed parameters to a named stored procedure, fills a DataSet
 * and serializes it with Json.NET through LowercaseContractResolver, so table and column names
 * come out in lower case. Methods mostly come in pairs: one identifies the caller by a token
 * string, and a twin ending in Sesion passes an integer contract id instead. No state is shared
 * between calls, and a failure becomes a null result, except in GiveObtenerTablaDatos, which
 * returns error text. GetJSONString and GetJSONStringMultiplesTablas build JSON by string
 * templating for GiveDatos, while GiveObtenerTablaDatos runs a procedure looked up by id, with
 * parameters read from XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Web.Script.Serialization;
using _Apunte;
using System.Xml;

namespace _WebservicesIntegradoPlan
{
    /// <summary>
    /// MyClass holds no fields, so every method works only from its arguments and one call never
    /// sees another's data. Each database method takes the connection string as its last argument
    /// and builds its own connection, command and adapter for that single call.
    /// </summary>
    public class MyClass
    {
        public MyClass()
        {
        }

        public string Login(string parametro1, string parametro2, int parametro3, string deviceToken, string udid, string nombreDispositivo, string cadCon)
        {
            try
            {
                // Only the connection string is set here and the connection is never opened
                // explicitly, because SqlDataAdapter.Fill opens a closed connection itself and
                // closes it again when it finishes.
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                // The first parameter is added inside the object initializer and the rest are
                // added one by one below. Because a stored procedure call binds parameters by
                // name, their order does not matter, but each name must match a parameter the
                // procedure declares, or execution fails and the method returns null.
                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsLogin",
                    Connection = MyCn,
                    Parameters = {new SqlParameter("@usuario", SqlDbType.VarChar, 16)}
                };

                // This parameter was created with a size of 16, so SqlClient sends at most the
                // first 16 characters of the user name. A longer value reaches the procedure
                // truncated instead of raising an error.
                MyCmd.Parameters["@usuario"].Value = parametro1;
                MyCmd.Parameters.Add(new SqlParameter("@password", SqlDbType.VarChar, 8));
                // @password likewise has a size of 8, so a 10-character password, for example, is
                // sent as its first 8 characters only.
                MyCmd.Parameters["@password"].Value = parametro2;
                MyCmd.Parameters.Add(new SqlParameter("@devolverComoToken", SqlDbType.Int));
                // parametro3 is passed through unchanged as an int, and the meaning of its values
                // is decided inside wsLogin.
                MyCmd.Parameters["@devolverComoToken"].Value = parametro3;
                MyCmd.Parameters.Add(new SqlParameter("@appleToken", SqlDbType.VarChar));
                // If deviceToken, udid or nombreDispositivo is null, Value becomes null. SqlClient
                // treats that as no value supplied rather than as SQL NULL, so wsLogin must give
                // that parameter a default or the call fails and null is returned.
                MyCmd.Parameters["@appleToken"].Value = deviceToken;
                MyCmd.Parameters.Add(new SqlParameter("@udid", SqlDbType.VarChar));
                MyCmd.Parameters["@udid"].Value = udid;
                MyCmd.Parameters.Add(new SqlParameter("@nombreDispositivo", SqlDbType.VarChar));
                MyCmd.Parameters["@nombreDispositivo"].Value = nombreDispositivo;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                // Fill adds one DataTable per result set, named Table, Table1, Table2 and so on in
                // the order the procedure returns them. If the procedure returns no result set,
                // the DataSet stays empty and serializes as an empty object, {}.
                da.Fill(ds);

                ds.AcceptChanges();
                // The output is an object keyed by table name, each key holding an array of row
                // objects keyed by column name. For example, a single row with column Id set to 7
                // gives {"Table": [{"Id": 7}]}, with original casing because no resolver is set.
                // Formatting.Indented only adds line breaks and indentation.
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented);

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                // A bad connection string, an unknown procedure or a parameter conversion error
                // all end here, so the caller receives null instead of JSON and must test for it.
                return null;
            }
        }

        /// <summary>
        /// Calls wsAccion for the caller identified by token, on element idElem with action code
        /// Accion. It returns the procedure's result sets as indented JSON whose table and column
        /// names are lower-cased, or null if anything throws.
        /// </summary>
        public string EjecAccion(string token, int idElem, int Accion, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsAccion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                // Nothing in this method checks the token. Whether it is accepted, and what
                // happens when it is not, is decided inside wsAccion.
                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@idElemento", SqlDbType.Int));
                MyCmd.Parameters["@idElemento"].Value = idElem;
                MyCmd.Parameters.Add(new SqlParameter("@Accion", SqlDbType.Int));
                MyCmd.Parameters["@Accion"].Value = Accion;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                // The settings route every table and column name through
                // LowercaseContractResolver. A column returned as IdElemento is therefore written
                // as idelemento, and the first table's key becomes table instead of Table.
                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                // Apart from letter case, this output has the same shape as Login's: the same
                // result set appears under table rather than Table.
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                // Here, as in every DataSet-based method, null is the only failure signal. The
                // exception message does not reach the caller.
                return null;
            }
        }
        public string EjecAccionSesion(int contrato, int idElem, int Accion, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsAccionSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                // The contract id is the first parameter, created in the initializer above.
                // Because it is an int, there is no null or length case to consider for the
                // identity value on this path.
                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@idElemento", SqlDbType.Int));
                MyCmd.Parameters["@idElemento"].Value = idElem;
                MyCmd.Parameters.Add(new SqlParameter("@Accion", SqlDbType.Int));
                MyCmd.Parameters["@Accion"].Value = Accion;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }



        /// <summary>
        /// Sends the same token, element and action triple as EjecAccion, but to wsAccionEstado.
        /// The JSON returned holds whatever result sets that procedure selects, with lower-cased
        /// names, or null on any exception.
        /// </summary>
        public string GiveConsultarAccion(string token, int idElem, int Accion, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsAccionEstado",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@idElemento", SqlDbType.Int));
                MyCmd.Parameters["@idElemento"].Value = idElem;
                MyCmd.Parameters.Add(new SqlParameter("@Accion", SqlDbType.Int));
                MyCmd.Parameters["@Accion"].Value = Accion;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }


        public string GiveConsultarAccionSesion(int contrato, int idElem, int Accion, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsAccionEstadoSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@idElemento", SqlDbType.Int));
                MyCmd.Parameters["@idElemento"].Value = idElem;
                MyCmd.Parameters.Add(new SqlParameter("@Accion", SqlDbType.Int));
                MyCmd.Parameters["@Accion"].Value = Accion;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsResumen with the token and the integer idDinamico, and serializes all returned
        /// result sets with lower-cased table and column names. It returns null if any step throws.
        /// </summary>
        public string GiveResumen(string token, int idDinamico, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsResumen",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                // The token parameter has no explicit size, so SqlClient sizes the VarChar from
                // the length of the string it is given.
                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@idDinamico", SqlDbType.Int));
                MyCmd.Parameters["@idDinamico"].Value = idDinamico;
                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveResumenSesion(int contrato, int idDinamico, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsResumenSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@idDinamico", SqlDbType.Int));
                MyCmd.Parameters["@idDinamico"].Value = idDinamico;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveLista(string token, int idLista, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsLista",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@idlista", SqlDbType.Int));
                MyCmd.Parameters["@idlista"].Value = idLista;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveListaSesion(int contrato, int idLista, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsListaSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@idlista", SqlDbType.Int));
                MyCmd.Parameters["@idlista"].Value = idLista;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Unlike the DataSet-based methods, this one calls wsDetalle through ExecuteScalar and
        /// returns the first column of the first row as plain text, without any JSON wrapping. The
        /// element id is sent as VarChar. It returns an empty string when the procedure yields no
        /// row, and null when anything throws.
        /// </summary>
        public string GiveDetalle(string token, string idElem, string cadCon)
        {
            // The connection is declared before the try so the catch block can still reach it and
            // close it when the failure happens after Open.
            SqlConnection MyCn = new SqlConnection();
            try
            {
                MyCn.ConnectionString = cadCon;
                // This starts empty so that a result with no rows, for which ExecuteScalar returns
                // null, yields an empty string rather than null. Null is kept to mean failure.
                string htmlCodificado = "";

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsDetalle",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@idElemento", SqlDbType.VarChar));
                MyCmd.Parameters["@idElemento"].Value = idElem;

                // ExecuteScalar, unlike SqlDataAdapter.Fill, needs a connection that is already
                // open. The connection is therefore opened here and must be closed on both the
                // success path and the failure path.
                MyCn.Open();
                Object returnValue = MyCmd.ExecuteScalar();
                // A SQL NULL in the first cell comes back as DBNull.Value. It passes this check,
                // and its ToString is an empty string, so a NULL detail is also returned as "".
                if (returnValue != null)
                {
                    htmlCodificado = returnValue.ToString();
                }

                // Closing before returning hands the connection back to the connection pool, which
                // is enabled by default.
                MyCn.Close();
                return htmlCodificado;

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                // Open may itself have thrown and left the connection closed, so Close is called
                // only when the connection actually reached the Open state.
                if (MyCn.State == ConnectionState.Open) MyCn.Close();
                return null;
            }
        }

        public string GiveDetalleSesion(int contrato, string idElem, string cadCon)
        {
            SqlConnection MyCn = new SqlConnection();
            try
            {
                MyCn.ConnectionString = cadCon;
                string htmlCodificado = "";

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsDetalleSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@idElemento", SqlDbType.VarChar));
                MyCmd.Parameters["@idElemento"].Value = idElem;

                MyCn.Open();
                Object returnValue = MyCmd.ExecuteScalar();
                // As in GiveDetalle, both a missing row (null) and a SQL NULL (DBNull, whose text
                // is empty) end up as "".
                if (returnValue != null)
                {
                    htmlCodificado = returnValue.ToString();
                }           

                MyCn.Close();
                return htmlCodificado;

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                if (MyCn.State == ConnectionState.Open) MyCn.Close();
                return null;
            }
        }

        /// <summary>
        /// Flattens the first table of ds into an array of rows, each row an array of cell texts in
        /// column order, and serializes it with JavaScriptSerializer; column names are dropped. For
        /// columns Id and Nombre holding rows (1, "a") and (2, NULL), the result is
        /// [["1","a"],["2",""]], because every cell goes through ToString and DBNull becomes "". A
        /// DataSet without tables throws inside the try and yields "".
        /// </summary>
        private string Data2Json(DataSet ds)
        {
            try
            {

                // The outer array is sized to the row count up front, so i must advance exactly
                // once per row for every slot to be filled.
                string[][] valor = new string[ds.Tables[0].Rows.Count][];

                int i = 0;
                foreach (DataRow item in ds.Tables[0].Rows)
                {
                    string[] filas = new string[ds.Tables[0].Columns.Count];
                    for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                    {
                        // Numbers and dates are converted with the current culture's ToString. A
                        // decimal 1.5, for example, appears as "1,5" under a culture that uses a
                        // comma as decimal separator.
                        filas[j] = item[j].ToString();
                    }
                    valor[i] = filas;
                    i++;
                }

                System.Web.Script.Serialization.JavaScriptSerializer stb = new System.Web.Script.Serialization.JavaScriptSerializer();
                return stb.Serialize(valor);

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                // Failures return an empty string here rather than null, so callers of this helper
                // test for "" instead.
                return "";
            }
        }

        /// <summary>
        /// Builds a JSON object for one DataTable by text templating, in the form {"TableName" : [
        /// {row}, {row} ]}, with every value written as a JSON string. It first builds a row
        /// template holding one placeholder per column, then, for each row, copies the template and
        /// replaces each placeholder with the escaped text of that cell. Column and table names are
        /// inserted exactly as they are, without escaping.
        /// </summary>
        public static string GetJSONString(DataTable Dt)
        {
            string[] StrDc = new string[Dt.Columns.Count];

            string HeadStr = string.Empty;
            for (int i = 0; i < Dt.Columns.Count; i++)
            {

                StrDc[i] = Dt.Columns[i].Caption;
                // Each placeholder is the caption followed by the column index and the ¾
                // character. For columns id and nombre the loop builds "id" : id0¾,"nombre" :
                // nombre1¾, and the index keeps two columns with the same caption from sharing one
                // placeholder.
                HeadStr += "\"" + StrDc[i] + "\" : " + StrDc[i] + i.ToString() + "¾,";

            }

            // This drops the comma left after the last column. With zero columns, HeadStr is empty
            // and Substring(0, -1) throws ArgumentOutOfRangeException, so the table must have at
            // least one column.
            HeadStr = HeadStr.Substring(0, HeadStr.Length - 1);

            StringBuilder Sb = new StringBuilder();
            // The table name opens the object. For a table filled by SqlDataAdapter this is Table,
            // Table1 and so on, unless the table has been renamed.
            Sb.Append("{\"" + Dt.TableName + "\" : [");

            for (int i = 0; i < Dt.Rows.Count; i++)
            {
                // Each row starts from a fresh copy of the template. string.Replace returns a new
                // string, which leaves HeadStr intact for the next row.
                string TempStr = HeadStr;
                Sb.Append("{");

                for (int j = 0; j < Dt.Columns.Count; j++)
                {
                    // The placeholder is found through the column's ToString, which is its
                    // ColumnName when the column has no expression, while the template was built
                    // from Caption. Caption defaults to ColumnName, and the two must agree for the
                    // placeholder to be replaced. JsonConvert.ToString quotes and escapes the cell
                    // text: a value a"b becomes "a\"b", the number 5 becomes "5", and a NULL cell
                    // becomes "".
                    TempStr = TempStr.Replace(Dt.Columns[j] + j.ToString() + "¾", Newtonsoft.Json.JsonConvert.ToString(Dt.Rows[i][j].ToString()));
                }

                // Every row object is followed by a comma, and the one after the last row is
                // removed once the loop ends.
                Sb.Append(TempStr + "},");
            }

            // TrimEnd strips the comma after the final row object. With zero rows the text ends in
            // [ and nothing is removed, giving {"Table" : []}. One row (5, "abc") under columns id
            // and nombre gives {"Table" : [{"id" : "5","nombre" : "abc"}]}.
            Sb = new StringBuilder(Sb.ToString().TrimEnd(','));

            Sb.Append("]}");

            return Sb.ToString();
        }

        /// <summary>
        /// Produces the same row array as GetJSONString but without the enclosing braces, returning
        /// a bare member such as "Table" : [{"id" : "5"}]. This lets GiveDatos join the members of
        /// several tables into one object. The template, placeholder and trimming rules are the
        /// same, including the exception on a table with no columns.
        /// </summary>
        public static string GetJSONStringMultiplesTablas(DataTable Dt)
        {
            string[] StrDc = new string[Dt.Columns.Count];

            string HeadStr = string.Empty;
            for (int i = 0; i < Dt.Columns.Count; i++)
            {

                StrDc[i] = Dt.Columns[i].Caption;
                HeadStr += "\"" + StrDc[i] + "\" : " + StrDc[i] + i.ToString() + "¾,";

            }

            HeadStr = HeadStr.Substring(0, HeadStr.Length - 1);

            StringBuilder Sb = new StringBuilder();
            // There is no opening brace here, in contrast to GetJSONString; the caller supplies
            // the braces around the joined members.
            Sb.Append("\"" + Dt.TableName + "\" : [");

            for (int i = 0; i < Dt.Rows.Count; i++)
            {
                string TempStr = HeadStr;
                Sb.Append("{");

                for (int j = 0; j < Dt.Columns.Count; j++)
                {
                    TempStr = TempStr.Replace(Dt.Columns[j] + j.ToString() + "¾", Newtonsoft.Json.JsonConvert.ToString(Dt.Rows[i][j].ToString()));
                }

                Sb.Append(TempStr + "},");
            }

            Sb = new StringBuilder(Sb.ToString().TrimEnd(','));

            // Only the array is closed here. Closing the surrounding object, and adding commas
            // between members, is left to the caller.
            Sb.Append("]");

            return Sb.ToString();
        }

        public string GiveListaAgenda(string token, int Fech, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsAgendaLista",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@fecha", SqlDbType.Int));
                MyCmd.Parameters["@fecha"].Value = Fech;


                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveListaAgendaSesion(int contrato, int Fech, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsAgendaListaSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@fecha", SqlDbType.Int));
                MyCmd.Parameters["@fecha"].Value = Fech;


                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }


        /// <summary>
        /// Calls wsInit with nothing but the token and returns all of its result sets as
        /// lower-cased JSON, or null if the call fails.
        /// </summary>
        public string GiveInit(string token, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsInit",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveInitSesion(int Contrato, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsInitSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = Contrato;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveAgenda(string token, int FechIni, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsAgenda",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@Finicio", SqlDbType.Int));
                MyCmd.Parameters["@Finicio"].Value = FechIni;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveAgendaSesion(int contrato, int FechIni, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsAgendaSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@Finicio", SqlDbType.Int));
                MyCmd.Parameters["@Finicio"].Value = FechIni;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsCrearAgenda with ten values for one agenda entry (fecha and hora as ints,
        /// duracionEstimada as text, proyecto, the token, asunto, lugar, descripcion, tipo and
        /// origen) and returns whatever result sets the procedure selects, as lower-cased JSON.
        /// Parameters are bound by name, so the order in which they are added here does not matter.
        /// </summary>
        public string GivecrearAgenda(int fecha, int hora, string duracionEstimada, int proyecto, string token, string asunto, string lugar, string descripcion, int tipo, int origen, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsCrearAgenda",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@fecha", SqlDbType.Int) }
                };

                MyCmd.Parameters["@fecha"].Value = fecha;
                MyCmd.Parameters.Add(new SqlParameter("@hora", SqlDbType.Int));
                MyCmd.Parameters["@hora"].Value = hora;
                MyCmd.Parameters.Add(new SqlParameter("@duracionestimada", SqlDbType.VarChar));
                // duracionEstimada is sent as VarChar text rather than as a number, so any format
                // check is done by the procedure, not here.
                MyCmd.Parameters["@duracionestimada"].Value = duracionEstimada;
                MyCmd.Parameters.Add(new SqlParameter("@proyecto", SqlDbType.Int));
                MyCmd.Parameters["@proyecto"].Value = proyecto;
                MyCmd.Parameters.Add(new SqlParameter("@token", SqlDbType.VarChar));
                // The token is one parameter among the others here, not the first one. A null
                // token, like any null string argument, reaches SqlClient as a missing value
                // rather than SQL NULL.
                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@asunto", SqlDbType.VarChar));
                MyCmd.Parameters["@asunto"].Value = asunto;
                MyCmd.Parameters.Add(new SqlParameter("@lugar", SqlDbType.VarChar));
                MyCmd.Parameters["@lugar"].Value = lugar;
                MyCmd.Parameters.Add(new SqlParameter("@descripcion", SqlDbType.VarChar));
                MyCmd.Parameters["@descripcion"].Value = descripcion;
                MyCmd.Parameters.Add(new SqlParameter("@tipo", SqlDbType.Int));
                MyCmd.Parameters["@tipo"].Value = tipo;
                MyCmd.Parameters.Add(new SqlParameter("@origen", SqlDbType.Int));
                MyCmd.Parameters["@origen"].Value = origen;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GivecrearAgendaSesion(int fecha, int hora, string duracionEstimada, int proyecto, int contrato, string asunto, string lugar, string descripcion, int tipo, int origen, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsCrearAgendaSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@fecha", SqlDbType.Int) }
                };

                MyCmd.Parameters["@fecha"].Value = fecha;
                MyCmd.Parameters.Add(new SqlParameter("@hora", SqlDbType.Int));
                MyCmd.Parameters["@hora"].Value = hora;
                MyCmd.Parameters.Add(new SqlParameter("@duracionestimada", SqlDbType.VarChar));
                MyCmd.Parameters["@duracionestimada"].Value = duracionEstimada;
                MyCmd.Parameters.Add(new SqlParameter("@proyecto", SqlDbType.Int));
                MyCmd.Parameters["@proyecto"].Value = proyecto;
                MyCmd.Parameters.Add(new SqlParameter("@idContrato", SqlDbType.Int));
                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@asunto", SqlDbType.VarChar));
                MyCmd.Parameters["@asunto"].Value = asunto;
                MyCmd.Parameters.Add(new SqlParameter("@lugar", SqlDbType.VarChar));
                MyCmd.Parameters["@lugar"].Value = lugar;
                MyCmd.Parameters.Add(new SqlParameter("@descripcion", SqlDbType.VarChar));
                MyCmd.Parameters["@descripcion"].Value = descripcion;
                MyCmd.Parameters.Add(new SqlParameter("@tipo", SqlDbType.Int));
                MyCmd.Parameters["@tipo"].Value = tipo;
                MyCmd.Parameters.Add(new SqlParameter("@origen", SqlDbType.Int));
                MyCmd.Parameters["@origen"].Value = origen;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsrespuestasAgenda with the agenda id first and the token second, and returns the
        /// lower-cased JSON of its result sets, or null on failure.
        /// </summary>
        public string GiveRespuestasAgenda(int agenda, string token, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsrespuestasAgenda",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@agenda", SqlDbType.Int) }
                };

                MyCmd.Parameters["@agenda"].Value = agenda;
                MyCmd.Parameters.Add(new SqlParameter("@token", SqlDbType.VarChar));
                MyCmd.Parameters["@token"].Value = token;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsrespuestasAgendaSesion with an agenda id and a contract id, and serializes the
        /// result sets with lower-cased names. It then passes the JSON text through two
        /// transformations that depend on cArea before returning it. It returns null if any step,
        /// including those transformations, throws.
        /// </summary>
        public string GiveRespuestasAgendaSesion(cComunArea cArea, int agenda, int contrato, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsrespuestasAgendaSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@agenda", SqlDbType.Int) }
                };

                MyCmd.Parameters["@agenda"].Value = agenda;
                MyCmd.Parameters.Add(new SqlParameter("@idContrato", SqlDbType.Int));
                MyCmd.Parameters["@idContrato"].Value = contrato;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                String resultado = Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);

                // The serialized text, not the DataSet, is transformed. SustituirVariables_Perfil
                // receives the whole JSON string and its output feeds TraducirDentroDeCadena, so
                // both work on JSON text, and whatever they change ends up in the response.
                resultado = cUtilSustituirVariables.SustituirVariables_Perfil(cArea, resultado);
                resultado = cUtilCaracteresEspeciales.TraducirDentroDeCadena(resultado, cArea);

                return resultado;
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsFases with the agenda id and the token, and returns every result set as
        /// lower-cased JSON, or null on failure.
        /// </summary>
        public string GiveFases(int agenda, string token, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsFases",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@agenda", SqlDbType.Int) }
                };

                MyCmd.Parameters["@agenda"].Value = agenda;
                MyCmd.Parameters.Add(new SqlParameter("@token", SqlDbType.VarChar));
                MyCmd.Parameters["@token"].Value = token;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveFasesSesion(int agenda, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsFasesSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@agenda", SqlDbType.Int) }
                };

                MyCmd.Parameters["@agenda"].Value = agenda;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();
                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveContactosPlan(string token, string contactos, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsContactosPlan",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@contactosJSON", SqlDbType.VarChar));
                MyCmd.Parameters["@contactosJSON"].Value = contactos;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveContactosPlanSesion(int contrato, string contactos, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsContactosPlanSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@contactosJSON", SqlDbType.VarChar));
                MyCmd.Parameters["@contactosJSON"].Value = contactos;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }


        /// <summary>
        /// Calls wsRespuesta with agenda, fecha, texto and the token. agenda arrives as a string
        /// but is bound to an Int parameter, so SqlClient converts it when the command runs: "42"
        /// becomes 42, while "abc" or "" makes the conversion throw and the method return null.
        /// </summary>
        public string Respuesta(string token, string agenda, string fecha, string texto, string cadCon)
        {
            try
            {                
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsRespuesta",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@Agenda", SqlDbType.Int) }
                };

                MyCmd.Parameters["@Agenda"].Value = agenda;
                MyCmd.Parameters.Add(new SqlParameter("@fecha", SqlDbType.VarChar));
                // fecha is sent as VarChar text, so the procedure, not this code, decides how to
                // read its format.
                MyCmd.Parameters["@fecha"].Value = fecha;
                MyCmd.Parameters.Add(new SqlParameter("@texto", SqlDbType.VarChar));
                MyCmd.Parameters["@texto"].Value = texto;
                MyCmd.Parameters.Add(new SqlParameter("@token", SqlDbType.VarChar));
                MyCmd.Parameters["@token"].Value = token;
                
                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string RespuestaSesion(int contrato, string agenda, string fecha, string texto, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsRespuestaSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@Agenda", SqlDbType.Int) }
                };

                MyCmd.Parameters["@Agenda"].Value = agenda;
                MyCmd.Parameters.Add(new SqlParameter("@fecha", SqlDbType.VarChar));
                MyCmd.Parameters["@fecha"].Value = fecha;
                MyCmd.Parameters.Add(new SqlParameter("@texto", SqlDbType.VarChar));
                MyCmd.Parameters["@texto"].Value = texto;
                MyCmd.Parameters.Add(new SqlParameter("@idContrato", SqlDbType.Int));
                MyCmd.Parameters["@idContrato"].Value = contrato;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string InsertaVacacionesForaneos(string idContacto, string fechaInicio, string fechaFin, string token, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsVacacionesForaneos",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@telefono", SqlDbType.VarChar) }
                };

                // The procedure receives idContacto under the name @telefono. Because binding is
                // by name, this pairing is exactly what the procedure sees.
                MyCmd.Parameters["@telefono"].Value = idContacto;
                MyCmd.Parameters.Add(new SqlParameter("@fechaInicio", SqlDbType.VarChar));
                MyCmd.Parameters["@fechaInicio"].Value = fechaInicio;
                MyCmd.Parameters.Add(new SqlParameter("@fechaFin", SqlDbType.VarChar));
                MyCmd.Parameters["@fechaFin"].Value = fechaFin;
                MyCmd.Parameters.Add(new SqlParameter("@token", SqlDbType.VarChar));
                MyCmd.Parameters["@token"].Value = token;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string InsertaVacacionesForaneosSesion(string idContacto, string fechaInicio, string fechaFin, int contrato, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsVacacionesForaneosSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@telefono", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@telefono"].Value = idContacto;
                MyCmd.Parameters.Add(new SqlParameter("@fechaInicio", SqlDbType.VarChar));
                MyCmd.Parameters["@fechaInicio"].Value = fechaInicio;
                MyCmd.Parameters.Add(new SqlParameter("@fechaFin", SqlDbType.VarChar));
                MyCmd.Parameters["@fechaFin"].Value = fechaFin;
                MyCmd.Parameters.Add(new SqlParameter("@idContrato", SqlDbType.Int));
                MyCmd.Parameters["@idContrato"].Value = contrato;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsEliminarVacacionesForaneos with the telefono text and the token, and returns the
        /// procedure's result sets as lower-cased JSON, or null on failure.
        /// </summary>
        public string EliminarVacacionesForaneos(string telefono, string token, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsEliminarVacacionesForaneos",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@telefono", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@telefono"].Value = telefono;
                MyCmd.Parameters.Add(new SqlParameter("@token", SqlDbType.VarChar));
                MyCmd.Parameters["@token"].Value = token;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string EliminarVacacionesForaneosSesion(string telefono, int contrato, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsEliminarVacacionesForaneosSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@telefono", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@telefono"].Value = telefono;
                MyCmd.Parameters.Add(new SqlParameter("@idContrato", SqlDbType.Int));
                MyCmd.Parameters["@idContrato"].Value = contrato;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsConsultarVacacionesForaneos with the telefono text and the token. The response
        /// is whatever that procedure selects, serialized with lower-cased names.
        /// </summary>
        public string ConsultarVacacionesForaneos(string telefono, string token, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsConsultarVacacionesForaneos",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@telefono", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@telefono"].Value = telefono;
                MyCmd.Parameters.Add(new SqlParameter("@token", SqlDbType.VarChar));
                MyCmd.Parameters["@token"].Value = token;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string ConsultarVacacionesForaneosSesion(string telefono, int contrato, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsConsultarVacacionesForaneosSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@telefono", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@telefono"].Value = telefono;
                MyCmd.Parameters.Add(new SqlParameter("@idContrato", SqlDbType.Int));
                MyCmd.Parameters["@idContrato"].Value = contrato;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsBoton with the token and the element id as an Int, and returns the result sets
        /// as lower-cased JSON, or null.
        /// </summary>
        public string GiveBoton(string token, int idelemento, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsBoton",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@idElemento", SqlDbType.Int));
                MyCmd.Parameters["@idElemento"].Value = idelemento;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveBotonSesion(int contrato, int idelemento, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsBotonSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@idElemento", SqlDbType.Int));
                MyCmd.Parameters["@idElemento"].Value = idelemento;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsVisibilidad with the token and the element id, and returns lower-cased JSON, or
        /// null. idElemento is an int here but is bound to a VarChar parameter, so it travels as
        /// its decimal text; 17, for example, is sent as "17".
        /// </summary>
        public string GiveVisibilidad(string token, int idElemento, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsVisibilidad",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@idElemento", SqlDbType.VarChar));
                MyCmd.Parameters["@idElemento"].Value = idElemento;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Contract-id twin of GiveVisibilidad. The int element id is again bound as VarChar and
        /// sent as text, while the contract id is bound as Int.
        /// </summary>
        public string GiveVisibilidadSesion(int contrato, int idElemento, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsVisibilidadSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@idElemento", SqlDbType.VarChar));
                MyCmd.Parameters["@idElemento"].Value = idElemento;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsLogout with only the token and returns whatever the procedure selects as
        /// lower-cased JSON, or null on failure.
        /// </summary>
        public string GiveLogout(string token, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsLogout",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveLogoutSesion(int contrato, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsLogout",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveParticipantes(string token, int idElemento, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsParticipantes",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@agenda", SqlDbType.Int));
                MyCmd.Parameters["@agenda"].Value = idElemento;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveParticipantesSesion(cComunArea cArea, int contrato, int idElemento, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsParticipantesSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@agenda", SqlDbType.Int) }
                };

                MyCmd.Parameters["@agenda"].Value = idElemento;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                String resultado = Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
                // The replacements run on the finished JSON string in this order: variable
                // substitution first, then TraducirDentroDeCadena on its output.
                resultado = cUtilSustituirVariables.SustituirVariables_Perfil(cArea, resultado);
                resultado = cUtilCaracteresEspeciales.TraducirDentroDeCadena(resultado, cArea);

                return resultado;
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsPestanas with only the token and returns every result set as lower-cased JSON,
        /// or null.
        /// </summary>
        public string GivePestanas(string token, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsPestanas",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GivePestanasSesion(int contrato, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsPestanasSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsTokenDispositivo with the session token, the device token and the UDID, all as
        /// VarChar, and returns the lower-cased JSON of the result, or null.
        /// </summary>
        public string GiveTokenDispositivo(string token, string tokenDispositivo, string UDID, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsTokenDispositivo",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@tokenDispositivo", SqlDbType.VarChar));
                MyCmd.Parameters["@tokenDispositivo"].Value = tokenDispositivo;
                MyCmd.Parameters.Add(new SqlParameter("@udid", SqlDbType.VarChar));
                MyCmd.Parameters["@udid"].Value = UDID;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveTokenDispositivoSesion(int contrato, string tokenDispositivo, string UDID, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsTokenDispositivoSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@tokenDispositivo", SqlDbType.VarChar));
                MyCmd.Parameters["@tokenDispositivo"].Value = tokenDispositivo;
                MyCmd.Parameters.Add(new SqlParameter("@udid", SqlDbType.VarChar));
                MyCmd.Parameters["@udid"].Value = UDID;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsNumeroNotificaciones with only the token. Even a single count comes back wrapped
        /// in the usual table and row JSON structure.
        /// </summary>
        public string GiveNumeroNotificaciones(string token, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsNumeroNotificaciones",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveNumeroNotificacionesSesion(int contrato, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsNumeroNotificacionesSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsDatos with the token, the tipoPantalla text and an int id, then builds the
        /// response by hand instead of serializing the DataSet. Each result set becomes a
        /// "TableName" : [...] member from GetJSONStringMultiplesTablas, and the members are joined
        /// into one object. Names keep their database case because no resolver is involved, and
        /// every value is a JSON string. It returns "" when there is no result set and null on any
        /// exception.
        /// </summary>
        public string GiveDatos(string token, string tipoPantalla, int id, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsDatos",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@tipoPantalla", SqlDbType.VarChar));
                MyCmd.Parameters["@tipoPantalla"].Value = tipoPantalla;
                MyCmd.Parameters.Add(new SqlParameter("@id", SqlDbType.Int));
                MyCmd.Parameters["@id"].Value = id;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                // This stays empty if the DataSet has no tables, so zero result sets give ""
                // rather than {}.
                string cadenaJS = "";
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    // The first table opens the object, and when it is the only table it also
                    // closes it. With three tables named Table, Table1 and Table2, the pieces are
                    // {"Table" : [...], then ,"Table1" : [...], then ,"Table2" : [...]}, which
                    // together form one object with three members.
                    if (i == 0)
                    {
                        cadenaJS = "{" + GetJSONStringMultiplesTablas(ds.Tables[i]) + (ds.Tables.Count == 1 ? "}" : "");
                    }
                    else if (i == ds.Tables.Count - 1)
                    {
                        // The last table, when there are at least two, adds the closing brace.
                        // Because i == 0 is tested first, a single table never reaches this branch
                        // and never receives a second brace.
                        cadenaJS += "," + GetJSONStringMultiplesTablas(ds.Tables[i]) + "}";
                    }
                    else
                    {
                        // Tables between the first and the last only add a separating comma and
                        // their member.
                        cadenaJS += "," + GetJSONStringMultiplesTablas(ds.Tables[i]);
                    }
                }

                return cadenaJS;

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveDatosSesion(int contrato, string tipoPantalla, int id, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsDatosSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@tipoPantalla", SqlDbType.VarChar));
                MyCmd.Parameters["@tipoPantalla"].Value = tipoPantalla;
                MyCmd.Parameters.Add(new SqlParameter("@id", SqlDbType.Int));
                MyCmd.Parameters["@id"].Value = id;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                string cadenaJS = "";
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    if (i == 0)
                    {
                        // The same brace rule as in GiveDatos: the opening brace comes with the
                        // first table, and the closing brace comes with the only or the last one.
                        cadenaJS = "{" + GetJSONStringMultiplesTablas(ds.Tables[i]) + (ds.Tables.Count == 1 ? "}" : "");
                    }
                    else if (i == ds.Tables.Count - 1)
                    {
                        cadenaJS += "," + GetJSONStringMultiplesTablas(ds.Tables[i]) + "}";
                    }
                    else
                    {
                        cadenaJS += "," + GetJSONStringMultiplesTablas(ds.Tables[i]);
                    }
                }

                return cadenaJS;

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveActualizarPrioridadTipo(string token, int idElemento, string etiquetas, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsActualizarPrioridadTipo",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@token", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@token"].Value = token;
                MyCmd.Parameters.Add(new SqlParameter("@agenda", SqlDbType.Int));
                MyCmd.Parameters["@agenda"].Value = idElemento;
                MyCmd.Parameters.Add(new SqlParameter("@etiquetas", SqlDbType.VarChar));
                MyCmd.Parameters["@etiquetas"].Value = etiquetas;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveActualizarPrioridadTipoSesion(int contrato, int idElemento, string etiquetas, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsActualizarPrioridadTipoSesion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = contrato;
                MyCmd.Parameters.Add(new SqlParameter("@agenda", SqlDbType.Int));
                MyCmd.Parameters["@agenda"].Value = idElemento;
                MyCmd.Parameters.Add(new SqlParameter("@etiquetas", SqlDbType.VarChar));
                MyCmd.Parameters["@etiquetas"].Value = etiquetas;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Needs neither a token nor a contract: it passes only versionyBuild, as VarChar, to
        /// wsConsultarVersion and returns the lower-cased JSON of its answer, or null.
        /// </summary>
        public string GiveComprobarVersion(string versionyBuild, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsConsultarVersion",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@versionyBuild", SqlDbType.VarChar) }
                };

                MyCmd.Parameters["@versionyBuild"].Value = versionyBuild;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        public string GiveDocumentacionAgenda(int idElemento, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsDocumentacionAgenda",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@Agenda", SqlDbType.Int) }
                };

                MyCmd.Parameters["@Agenda"].Value = idElemento;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Calls wsBuscadorClientes with the contract id alone and returns every result set as
        /// lower-cased JSON, or null if the call fails.
        /// </summary>
        public string GiveBuscadorClientes(int idContrato, string cadCon)
        {
            try
            {
                SqlConnection MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                SqlCommand MyCmd = new SqlCommand
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "wsBuscadorClientes",
                    Connection = MyCn,
                    Parameters = { new SqlParameter("@idContrato", SqlDbType.Int) }
                };

                MyCmd.Parameters["@idContrato"].Value = idContrato;

                SqlDataAdapter da = new SqlDataAdapter(MyCmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();

                ds.AcceptChanges();

                return Newtonsoft.Json.JsonConvert.SerializeObject(ds, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                String e = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Runs a stored procedure chosen at run time: idElemento is looked up in
        /// SYS_PROCEDIMIENTOSWEBSERVICE, the nombre found there is executed as a stored procedure,
        /// and its parameters are read from datosXML. The result is lower-cased JSON passed through
        /// the same two cArea-based transformations as GiveRespuestasAgendaSesion. Failures come
        /// back as text, never null: "El procedimiento no existe" when no row matches, or "Algun
        /// parametro falta o no se reconoce: " followed by the exception message.
        /// </summary>
        public string GiveObtenerTablaDatos(cComunArea cArea, string idElemento, string datosXML, int contrato, string cadCon)
        {
            // Declared outside the try so the finally block can close the connection on every path
            // the method takes.
            SqlConnection MyCn = null;
            SqlCommand MyCmd;
            try
            {
                MyCn = new SqlConnection();
                MyCn.ConnectionString = cadCon;

                // AddWithValue infers the parameter type from the string value, so @id is sent as
                // NVarChar and compared with the id column under SQL Server's own conversion
                // rules.
                String sql = "select count(*) from SYS_PROCEDIMIENTOSWEBSERVICE where id=@id";
                MyCmd = new SqlCommand();
                MyCmd.CommandText = sql;
                MyCmd.Connection = MyCn;
                MyCmd.Parameters.AddWithValue("@id", idElemento);
                // The connection is opened explicitly because ExecuteScalar requires it. The same
                // open connection serves the second lookup and the Fill below; Fill leaves a
                // connection open if it was already open, so the finally block is what closes it.
                MyCn.Open();

                // COUNT(*) returns an int, so this cast holds. Zero means no procedure is
                // registered under this id.
                int cuantos = (int)MyCmd.ExecuteScalar();

                //esta el procedimiento en la tabla? No entrara una llamada a otro
                if (cuantos != 0)
                {
                    // MyCmd is reused with its @id parameter still attached, so only the text
                    // changes. If several rows share the id, ExecuteScalar returns the nombre from
                    // whichever row the server returns first.
                    sql = "select nombre from SYS_PROCEDIMIENTOSWEBSERVICE where id=@id";
                    MyCmd.CommandText = sql;
                    MyCmd.Connection = MyCn;
                    // A NULL nombre would come back as DBNull and make this cast throw, which
                    // sends control to the catch block and its error string.
                    String nombre = (string)MyCmd.ExecuteScalar();

                    //leemos el xml que nos llega
                    XmlDocument doc = new XmlDocument();
                    // With the resolver set to null, the parser does not fetch any external DTD or
                    // entity that the incoming XML refers to.
                    doc.XmlResolver = null;
                    // Malformed XML throws XmlException here. It is reported through the catch
                    // block's message string rather than as null.
                    doc.LoadXml(datosXML);

                    //preparamos los datos
                    XmlNodeList xnList = ((XmlElement)doc.GetElementsByTagName("parametros")[0]).GetElementsByTagName("parametro");

                    // consulta runs the looked-up procedure on the same open connection. Its
                    // parameters come from the parametro elements inside the first parametros
                    // element, each expected to hold nombre, valor and tipo children, as in
                    // <parametro><nombre>@x</nombre><valor>5</valor><tipo>int</tipo></parametro>.
                    // If parametros is missing, the indexer returns null and the call on it throws
                    // NullReferenceException.
                    SqlCommand consulta = new SqlCommand();
                    consulta.CommandType = CommandType.StoredProcedure;
                    consulta.CommandText = nombre;
                    consulta.Connection = MyCn;
                    // Parameters whose nombre exactly equals one of these three strings are
                    // skipped rather than passed on. The match is case-sensitive and exact, so
                    // @usuario or Usuario is still passed.
                    List<string> listaPostPermitidos = new List<string>();
                    listaPostPermitidos.Add("usuario");
                    listaPostPermitidos.Add("password");
                    listaPostPermitidos.Add("app");

                    //si es el mismo que nos llega pasamos siempre el contrato
                    foreach (XmlElement xnl in xnList)
                    {
                        // Only the first nombre, valor and tipo child of each parametro is used.
                        // If one is missing, the [0] access yields null: a missing tipo or nombre
                        // throws at once, and a missing valor throws only when its text is
                        // actually read.
                        XmlNodeList nombres = xnl.GetElementsByTagName("nombre");
                        XmlNodeList valores = xnl.GetElementsByTagName("valor");
                        XmlNodeList tipoCampoSQL = xnl.GetElementsByTagName("tipo");
                        // The type is resolved before the skip check, so even a parametro that
                        // will be skipped must carry a tipo element.
                        SqlDbType tipoCampo = obtenerTipocampoSQL(tipoCampoSQL[0].InnerText);
                        //descartamos los parametros post
                        if (!listaPostPermitidos.Contains(nombres[0].InnerText))
                        {
                            //Si me llega el contar contrato lo proceso, si no paso el valor que me llega
                            int posicion = nombres[0].InnerText.IndexOf("contrato");

                            // A parameter whose name contains the lower-case text contrato takes
                            // this method's contrato argument instead of its XML value. The search
                            // is case-sensitive, so @contrato and @id_contrato match, while
                            // @idContrato does not and keeps its XML value.
                            String valor = "";
                            if (posicion != -1)
                            {
                                valor = contrato.ToString();
                            }
                            else
                            {
                                valor = valores[0].InnerText;
                            }
                            // Name and type come straight from the XML. The value is always a
                            // string, and SqlClient converts it to tipoCampo when the command
                            // runs: "12" for an int parameter becomes 12, while "x" throws and
                            // produces the error string.
                            consulta.Parameters.Add(new SqlParameter(nombres[0].InnerText, tipoCampo));
                            consulta.Parameters[nombres[0].InnerText].Value = valor;
                        }
                    }

                    SqlDataAdapter da = new SqlDataAdapter(consulta);
                    DataSet data = new DataSet();
                    // Fill runs the dynamic procedure on the already open connection and leaves
                    // the connection open afterwards.
                    da.Fill(data);

                    Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                    settings.ContractResolver = new LowercaseContractResolver();

                    data.AcceptChanges();

                    String resultado = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented, settings);
                    // As elsewhere, the finished JSON text goes through SustituirVariables_Perfil
                    // first, and that output then goes through TraducirDentroDeCadena.
                    resultado = cUtilSustituirVariables.SustituirVariables_Perfil(cArea, resultado);
                    resultado = cUtilCaracteresEspeciales.TraducirDentroDeCadena(resultado, cArea);

                    return resultado;
                }
                else
                {
                    // This message is returned as an ordinary string, so a caller cannot tell it
                    // from a successful result by checking for null and has to inspect the text.
                    return "El procedimiento no existe";
                }

            }
            catch (Exception ex)
            {
                String e = ex.Message;
                // Unlike the other methods, a failure here returns a descriptive string that
                // includes the exception message.
                return "Algun parametro falta o no se reconoce: " + e;
            }
            finally
            {
                // This runs on every path, including the not-found return and the catch. Calling
                // Close on a connection that never opened does nothing, so a failed Open is also
                // covered.
                if (MyCn != null) MyCn.Close();
            }
        }

        /// <summary>
        /// Maps a type name from the XML to a SqlDbType by exact, case-sensitive match. Anything
        /// else, including INT, Int, nvarchar, bit or a null string, falls back to VarChar. For
        /// example, "datetime" gives SqlDbType.DateTime, while "Int" gives VarChar, and the value
        /// is then sent as text.
        /// </summary>
        public SqlDbType obtenerTipocampoSQL(String tipoCampoSQL)
        {
            switch (tipoCampoSQL)
            {
                case "int": return SqlDbType.Int;
                case "varchar": return SqlDbType.VarChar;
                case "real": return SqlDbType.Real;
                case "date": return SqlDbType.Date;
                case "float": return SqlDbType.Float;
                case "char": return SqlDbType.Char;
                case "datetime": return SqlDbType.DateTime;
                case "xml": return SqlDbType.Xml;
                case "decimal": return SqlDbType.Decimal;
                case "image": return SqlDbType.Image;
                default: return SqlDbType.VarChar;
            }
        }

        /// <summary>
        /// Json.NET passes every name it writes through ResolvePropertyName, and its DataSet and
        /// DataTable converters send table and column names through the resolver too. With this
        /// resolver, {"Table":[{"IdElemento":1}]} is written as {"table":[{"idelemento":1}]}.
        /// </summary>
        public class LowercaseContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override string ResolvePropertyName(string propertyName)
            {
                return propertyName.ToLower();
            }
        }

    }
}
