/*
 * Replaces every #name# in a string, ignoring case, with that profile variable's value; the lambda
 * keeps $ sequences in the values literal.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace _Apunte
{
    public class cUtilSustituirVariables
    {
        public static string SustituirVariables_Perfil(cComunArea cArea, string cadena)
        {
            foreach (KeyValuePair<string, string> variable in cArea.VariablesPerfil)
            {
                cadena = Regex.Replace(cadena, "#" + Regex.Escape(variable.Key) + "#", m => variable.Value, RegexOptions.IgnoreCase);
            }
            return cadena;
        }
    }
}
