/*
 * Helpers for parsing and trimming strings. The two parsers convert a string to an integer and
 * return a caller-supplied default when the conversion throws. StrWordTrunc cuts a message to a
 * maximum length, backs up to the last separator so no word is split, and reports how many
 * characters were dropped.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Symbol.Barcode;


namespace BC_Utilities
{
    class BcUtilities
    {
        /// <summary>
        /// Any exception from the conversion, such as non-numeric text or a value outside the Int32
        /// range, is swallowed and pDefault is returned.
        /// </summary>
        public int StrToInt32Def(string pStrToConv, int pDefault)
        {
            try
            {
                return System.Convert.ToInt32(pStrToConv);
            }
            catch
            {
                return pDefault;
            }
        }

        /// <summary>
        /// Same fallback for Int16: "40000" overflows the short range, so pDefault comes back.
        /// </summary>
        public short StrToInt16Def(string pStrToConv, short pDefault)
        {
            try
            {
                return System.Convert.ToInt16(pStrToConv);
            }
            catch
            {
                return pDefault;
            }
        }


        public static string StrWordTrunc(string pMessage, int pMaxCount, out int pLastCopyIdx)
        {
            string TruncString;

            if (pMessage.Length > pMaxCount)
            {
                TruncString = pMessage.Substring(0, pMaxCount);
                // Drops one trailing character at a time until the cut ends on a space, comma,
                // period, parenthesis, hyphen or carriage return. With "hello world foo" and
                // pMaxCount 8, "hello wo" shrinks to "hello " (length 6). With no separator in the
                // cut, the loop empties the string.
                while (!TruncString.Equals(string.Empty) && (TruncString[TruncString.Length - 1] != ' '
                                                             && TruncString[TruncString.Length - 1] != Convert.ToChar(" ")
                                                             && TruncString[TruncString.Length - 1] != ','
                                                             && TruncString[TruncString.Length - 1] != '.'
                                                             && TruncString[TruncString.Length - 1] != '('
                                                             && TruncString[TruncString.Length - 1] != '-'
                                                             && TruncString[TruncString.Length - 1] != ')'
                                                             && TruncString[TruncString.Length - 1] != '\r'))
                    TruncString = TruncString.Substring(0, TruncString.Length - 1);

                // This is a count of characters left out, not a position: 15 - 6 = 9 in the
                // example above. An empty cut yields the full message length.
                pLastCopyIdx = pMessage.Length - TruncString.Length;
                return TruncString;
            }

            // The message already fits, so nothing is dropped.
            pLastCopyIdx = 0;
            return pMessage;
        }
    }
}
