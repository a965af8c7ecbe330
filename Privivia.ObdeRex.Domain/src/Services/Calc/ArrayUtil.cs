/*
 * Builds one string from an array by formatting each element with a composite format item and
 * joining the results with ", ", with no separator after the last element; an empty array gives an
 * empty string.
 */
using System.Text;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    //! Utility class for adding helper methods to out arrays.
    public static class ArrayUtil
    {
        /// <summary> Generates a string with of all elements of a array.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="format">Inner array element format.</param>
        /// <returns>String with elements of array separated by commas.</returns>
        public static string ToString<T>(T[] array, string format = "")
        {
            var stringBuilder = new StringBuilder();
            // The format is appended after the placeholder index, so ":F2" yields "{0:F2}" and
            // {1.234, 5.6} prints as "1.23, 5.60" under an English culture; the default empty
            // format yields plain "{0}".
            string printFormat = "{0" + format + "}";
            
            for (int i = 0; i < array.Length; i++)
            {
                if (i < array.Length - 1)
                {
                    stringBuilder.AppendFormat(printFormat + ", ", array[i]);
                }
                else
                {
                    stringBuilder.AppendFormat(printFormat, array[i]);
                }
            }

            return stringBuilder.ToString();
        }
    }
}
