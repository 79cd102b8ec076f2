/*
 * Rewrites a string so every character at or above 128 becomes a decimal numeric character
 * reference, so "é" gives "&#233;".
 */
using System.Text;

namespace _Apunte
{
    public class cUtilCaracteresEspeciales
    {
        public static string TraducirDentroDeCadena(string cadena, cComunArea cArea)
        {
            StringBuilder Sb = new StringBuilder();
            for (int i = 0; i < cadena.Length; i++)
            {
                if (cadena[i] < 128)
                {
                    Sb.Append(cadena[i]);
                }
                else if (char.IsSurrogatePair(cadena, i))
                {
                    // A surrogate pair yields one reference for its whole code point, so U+1F600
                    // gives "&#128512;", and i++ skips its low half.
                    Sb.Append("&#" + char.ConvertToUtf32(cadena, i) + ";");
                    i++;
                }
                else
                {
                    Sb.Append("&#" + (int)cadena[i] + ";");
                }
            }
            return Sb.ToString();
        }
    }
}
