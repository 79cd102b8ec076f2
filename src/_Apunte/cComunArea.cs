/*
 * Loads one contract's profile variables at construction by running the wsInitSesion stored
 * procedure with @idContrato, and stores the first row as column-name/value strings, which
 * cUtilSustituirVariables reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace _Apunte
{
    public class cComunArea
    {
        public Dictionary<string, string> VariablesPerfil = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public cComunArea(int contrato, string cadCon)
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

            MyCmd.Parameters["@idContrato"].Value = contrato;

            SqlDataAdapter da = new SqlDataAdapter(MyCmd);
            DataSet ds = new DataSet();
            // Fill opens and closes the connection itself, so no explicit Open is needed.
            da.Fill(ds);

            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataColumn columna in ds.Tables[0].Columns)
                {
                    // Only row zero is read, and a result with no rows leaves the dictionary
                    // empty; a NULL cell becomes an empty string.
                    VariablesPerfil[columna.ColumnName] = ds.Tables[0].Rows[0][columna].ToString();
                }
            }
        }
    }
}
