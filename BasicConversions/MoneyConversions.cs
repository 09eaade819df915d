/*
 * Parses, rounds and formats decimal amounts held as text, using the separators and default
 * precision kept in ClsCulture. Text enters through PrepareText or the AddSeparator family, which
 * round with Round or RoundToMoney, group the integer digits with AddThousandsSeparator and pad
 * the fraction with AddZeros. The Change and Convert methods move between that display form and
 * the dot-decimal form used in SQL. ClsCulture's static fields are shared, mutable state read at
 * each call, so changing them changes every later result. Two rounding rules coexist: Round uses
 * Math.Round, whose default sends halves to the even digit, while RoundToMoney rounds halves away
 * from zero by hand.
 */
using System;

namespace BasicConversions
{
/// <summary>
/// The defaults give text such as 1.234,56; the code tells the two separators apart by character.
/// </summary>
public static class ClsCulture
    {
        public static char CDecimalsSeparator = ',';
        public static char CThousandsSeparator = '.';
        /// <summary>
        /// Number of fraction digits used by the overloads that take no iDecimalPlaces.
        /// </summary>
        public static int IDecimalPlaces = 2;
    }
public static class MoneyConversions
{
    /// <summary>
    /// Text ze znakiem '-' nie będzie poprawnym wzorcem
    /// Poleca się go dodać później, bez sprawdzania czy minus znajduje się na właściwym miejscu
    /// </summary>
    public static string PrepareText(string sText, int iDecimalPlaces, bool bMinusEnebled)
    {
        if (string.IsNullOrEmpty(sText))
        {
            return string.Empty;
        }
        //Usunięcie separatora tysiecy tam gdzie ma wystąpić separator znaku dziesiętnego
        if (sText.Contains(string.Empty + ClsCulture.CDecimalsSeparator) && sText.Contains(string.Empty + ClsCulture.CThousandsSeparator))
        {
            // Only when both separators appear are all thousands separators dropped, so '1.234,5'
            // becomes '1234,5'. A lone '.' stays and is then turned into the decimal separator, so
            // '1.234' is read as 1,234.
            sText = sText.Replace(string.Empty + ClsCulture.CThousandsSeparator, "");
        }
        //Zamiana innych znaków dziesiętnych na ustawione
        sText = sText.Replace(',', ClsCulture.CDecimalsSeparator).Replace('.', ClsCulture.CDecimalsSeparator);
        // The separator is escaped in the pattern, which needs at least one digit, so text without
        // digits yields no match and an empty result.
        string sPattern = "\\-?[0-9]*\\" + ClsCulture.CDecimalsSeparator + "?[0-9]+";
        if (!bMinusEnebled)
        {
            // Without the minus the pattern still matches the digits of '-5', giving '5'.
            sPattern = "[0-9]*\\" + ClsCulture.CDecimalsSeparator + "?[0-9]+";
        }
        // Whitespace is removed first so '1 234,5' matches as one number; only the first match is
        // used.
        System.Text.RegularExpressions.MatchCollection mResult = System.Text.RegularExpressions.Regex.Matches(System.Text.RegularExpressions.Regex.Replace(sText, "\\s+", ""), sPattern);
        if (mResult == null)
        {
            return string.Empty;
        }
        if (mResult.Count < 1)
        {
            return string.Empty;
        }
        // With defaults, '1.234,5' becomes '1234,5'. Round leaves it because it has one fraction
        // digit, grouping gives '1.234,5' and AddZeros gives '1.234,50'.
        return AddSeparator(mResult[0].Value, iDecimalPlaces);
    }

    /// <summary>
    /// Zmiana znaku ustawionego w cecha CDecimalsSeparator na '.', używanego do zapisu liczb w SQL'u
    /// </summary>
    /// <param name="sValue">Wartość zapisana w aktualnej kulturze systemu</param>
    /// <returns>Przykład: 22.254,25 => 22254.25</returns>
    public static string ChangeDecimalToSQL(string sValue)
    {
        if (string.IsNullOrWhiteSpace(sValue))
        {
            return sValue;
        }
        // A lone minus is treated as zero.
        if (sValue == "-")
        {
            return "0.00";
        }
        // Spaces and thousands separators go first, then the decimal separator becomes '.'.
        return sValue.Replace(" ", "").Replace(string.Empty + ClsCulture.CThousandsSeparator, "").Replace(ClsCulture.CDecimalsSeparator, '.');
    }

    /// <summary>
    /// Zmiana znaku '.' zapisanego w SQL'u na znak ustawiony w systemie jako ClsCulture.CDecimalsSeparator
    /// </summary>
    public static string ChangeSQLToDecimal(string sValue)
    {
        if (string.IsNullOrWhiteSpace(sValue))
        {
            return sValue;
        }
        if (sValue == "-")
        {
            // The zero text uses a literal ',' whatever ClsCulture holds.
            return "0,00";
        }
        // No grouping is added; AddThousandsSeparator does that.
        return sValue.Replace('.', ClsCulture.CDecimalsSeparator);
    }

    /// <summary>
    /// Zamiana znaków separatora tysięcy na pusty znak, przdać pola muszą mieć walidację na liczby dziesiętne tylko.
    /// </summary>
    /// <param name="sValue">Przykłąd: 10.000,00</param>
    /// <returns>Przykład: 10000,00</returns>
    public static string ChangeValueToDecimal(string sValue)
    {
        if (string.IsNullOrWhiteSpace(sValue))
        {
            return sValue;
        }
        if (sValue == "-")
        {
            return "0,00";
        }
        // The decimal separator is kept, so the result is still in display form, not SQL form.
        return sValue.Replace(string.Empty + ClsCulture.CThousandsSeparator, "").Replace(" ", "");
    }

    /// <summary>
    /// Blank text and a lone minus give zero. Other text is stripped of grouping and passed to
    /// Convert.ToDecimal, which parses with the current thread culture. The result is therefore
    /// right only when that culture's decimal separator equals ClsCulture.CDecimalsSeparator.
    /// Non-numeric text throws FormatException.
    /// </summary>
    public static decimal ConvertToDecimal(string sValue)
    {
        if (string.IsNullOrWhiteSpace(sValue))
        {
            return decimal.Zero;
        }
        if (sValue == "-")
        {
            return decimal.Zero;
        }
        return Convert.ToDecimal(ChangeValueToDecimal(sValue));
    }

    /// <summary>
    /// Rounds through Round, so halves go to the even digit, then parses the rounded text back.
    /// </summary>
    public static decimal RoundToDecimal(string sValue, int iDecimalPlaces)
    {
        if (string.IsNullOrWhiteSpace(sValue))
        {
            return decimal.Zero;
        }
        if (sValue == "-")
        {
            return decimal.Zero;
        }
        return Convert.ToDecimal(Round(ChangeValueToDecimal(sValue), iDecimalPlaces));
    }

    /// <summary>
    /// Parses first, then applies the half-away-from-zero rule of RoundToMoney(decimal, int).
    /// </summary>
    public static decimal RoundToMoney(string sValue, int iDecimalPlaces)
    {
        if (string.IsNullOrWhiteSpace(sValue))
        {
            return decimal.Zero;
        }
        if (sValue == "-")
        {
            return decimal.Zero;
        }
        return RoundToMoney(ConvertToDecimal(sValue), iDecimalPlaces);
    }

    /// <summary>
    /// These short overloads fill in ClsCulture.IDecimalPlaces, read at call time.
    /// </summary>
    public static decimal RoundToMoney(decimal dValue)
    {
        return MoneyConversions.RoundToMoney(dValue, ClsCulture.IDecimalPlaces);
    }

    public static decimal RoundToDecimal(string sValue)
    {
        return MoneyConversions.RoundToDecimal(sValue, ClsCulture.IDecimalPlaces);
    }

    public static decimal RoundToMoney(string sValue)
    {
        return MoneyConversions.RoundToMoney(sValue, ClsCulture.IDecimalPlaces);
    }

    public static decimal RoundToDecimal(decimal dValue, int iDecimalPlaces)
    {
        // Round returns text, which Convert.ToDecimal parses back with the current culture.
        return Convert.ToDecimal(Round(dValue, iDecimalPlaces));
    }

    public static decimal RoundToDecimal(decimal dValue)
    {
        return MoneyConversions.RoundToDecimal(dValue, ClsCulture.IDecimalPlaces);
    }

    /// <summary>
    /// Usuwanie ostatnich zer w powiedzi kwoty
    /// </summary>
    public static string TrimZiros(string sWartosc)
    {
        if (string.IsNullOrEmpty(sWartosc))
        {
            return sWartosc;
        }
        if (!sWartosc.Contains(string.Empty + ClsCulture.CDecimalsSeparator))
        {
            return sWartosc;
        }
        // A whole-zero fraction is cut together with its separator, so '12,00' becomes '12'; the
        // suffix is a literal ','.
        if (sWartosc.EndsWith(",00"))
        {
            return sWartosc.Substring(0, sWartosc.Length - 3);
        }
        // Otherwise a single trailing zero is removed in one pass, so '12,50' becomes '12,5' and
        // '12,500' becomes '12,50'.
        if (sWartosc.EndsWith("0"))
        {
            return sWartosc.Substring(0, sWartosc.Length - 1);
        }
        return sWartosc;
    }

    /// <summary>
    /// Gives the same text as ChangeDecimalToSQL for ordinary input, but blank text and a lone
    /// minus give an empty string.
    /// </summary>
    public static string ConvertToSQL(string sValue)
    {
        if (string.IsNullOrWhiteSpace(sValue))
        {
            return string.Empty;
        }
        if (sValue == "-")
        {
            return string.Empty;
        }
        return ChangeValueToDecimal(sValue).Replace(ClsCulture.CDecimalsSeparator, '.');
    }

    /// <summary>
    /// Turns '.' back into the decimal separator without regrouping; blank text and '-' give an
    /// empty string.
    /// </summary>
    public static string ConvertFromSQL(string sValue)
    {
        if (string.IsNullOrWhiteSpace(sValue))
        {
            return string.Empty;
        }

        if (sValue == "-")
        {
            return string.Empty;
        }
        return sValue.Replace('.', ClsCulture.CDecimalsSeparator);
    }

    /// <summary>
    /// Dodaje separator do wartości, jeżeli w wartości brak jest przecinka, zostanie dodany.
    /// </summary>
    public static string AddSeparator(string sValue, int iDecimalPlaces, ref bool bTextChange)
    {
        bool bChange = false, bChange2 = false;
        // Rounding runs first so that AddZeros pads the already shortened fraction; grouping
        // touches only the integer part.
        string sRes = AddZeros(MoneyConversions.AddThousandsSeparator(MoneyConversions.Round(sValue, iDecimalPlaces, ref bChange)), iDecimalPlaces, ref bChange2);
        // Grouping never counts as a change; only rounding or appended zeros set bTextChange.
        bTextChange = bChange | bChange2;
        return sRes;
    }

    public static string AddSeparatorMoney(string sValue, int iDecimalPlaces, ref bool bTextChange)
    {
        bool bChange = false, bChange2 = false;
        // Same pipeline as AddSeparator, but halves are rounded away from zero instead of to even.
        string sRes = AddZeros(MoneyConversions.AddThousandsSeparator(MoneyConversions.RoundToMoney(sValue, iDecimalPlaces, ref bChange)), iDecimalPlaces, ref bChange2);
        bTextChange = bChange | bChange2;
        return sRes;
    }

    public static string AddSeparator(string sValue, int iDecimalPlaces)
    {
        bool b = false;
        return MoneyConversions.AddSeparator(sValue, iDecimalPlaces, ref b);
    }

    public static string AddSeparator(string sValue)
    {
        bool bChange = false;
        return MoneyConversions.AddSeparator(sValue, ClsCulture.IDecimalPlaces, ref bChange);
    }

    public static string AddSeparator(decimal dValue)
    {
        // dValue.ToString() follows the current culture, and the later steps count its decimal
        // point only if it equals ClsCulture.CDecimalsSeparator.
        return MoneyConversions.AddSeparator(dValue.ToString());
    }

    public static string AddSeparatorMoney(string sValue, int iDecimalPlaces)
    {
        bool b = false;
        return MoneyConversions.AddSeparatorMoney(sValue, iDecimalPlaces, ref b);
    }

    public static string AddSeparatorMoney(params string[] sValue)
    {
        bool b = false;
        decimal sum = 0;
        foreach (var item in sValue)
        {
            // Each item goes through ConvertToDecimal, so blank items and a lone minus add zero.
            // With no items at all, the sum 0 formats as '0,00' under the defaults.
            sum += ConvertToDecimal(item);
        }
         
        return MoneyConversions.AddSeparatorMoney(sum.ToString(), ClsCulture.IDecimalPlaces, ref b);
    }

    public static string AddSeparatorMoney(decimal dValue)
    {
        return MoneyConversions.AddSeparatorMoney(dValue.ToString());
    }

    public static string AddSeparator(decimal dValue, int iDecimalPlaces)
    {
        return MoneyConversions.AddSeparator(dValue.ToString(), iDecimalPlaces);
    }

    public static string Round(string sValue, int iDecimalPlaces, ref bool bTextChange)
    {
        if (string.IsNullOrEmpty(sValue))
        {
            // Empty input returns at once and leaves bTextChange untouched.
            return sValue;
        }
        bTextChange = false;
        string sTMPValue = sValue;
        // Counts the characters after the last decimal separator. With none, LastIndexOf gives -1
        // and the count is the whole length, so '12345' at two places also passes through
        // Math.Round and sets bTextChange.
        if (sTMPValue.Length - 1 - sTMPValue.LastIndexOf(ClsCulture.CDecimalsSeparator) > iDecimalPlaces)
        {
            // Math.Round without a MidpointRounding argument rounds halves to even; ToString
            // writes the result in the current culture.
            sTMPValue = Math.Round(MoneyConversions.ConvertToDecimal(sTMPValue), iDecimalPlaces).ToString();
            bTextChange = true;
        }
        return sTMPValue;
    }

    public static string RoundToMoney(string sValue, int iDecimalPlaces, ref bool bTextChange)
    {
        if (string.IsNullOrEmpty(sValue))
        {
            return sValue;
        }
        bTextChange = false;
        string sTMPValue = sValue;
        // Uses the same digit-count test as Round; only the rounding rule differs.
        if (sTMPValue.Length - 1 - sTMPValue.LastIndexOf(ClsCulture.CDecimalsSeparator) > iDecimalPlaces)
        {
            sTMPValue = RoundToMoney(MoneyConversions.ConvertToDecimal(sTMPValue), iDecimalPlaces).ToString();
            bTextChange = true;
        }
        return sTMPValue;
    }

    public static decimal RoundToMoney(decimal dValue, int iDecimalPlaces)
    {
        
        // The value is written in the current culture and split on a literal ','. If that text has
        // no ',', the value is returned unrounded.
        string value = dValue.ToString();
        string finals;

        //Check for contains ","
        if (value.IndexOf(',') > -1)
        {
            string[] s = value.Split(',');
            string beforeSeparator = s[0];
            string afterSeparator = s[1];

            //Number is big with "," beyond iDecimalPlaces 
            if (afterSeparator.Length > iDecimalPlaces)
            {
                // s2 keeps the first iDecimalPlaces fraction digits and the next digit decides the
                // rounding. For example, -2,345 at two places gives -2,35, away from zero.
                string s2 = afterSeparator.Substring(0, iDecimalPlaces);

                //Check 5 after "," if previous not lost, rounding by .5
                if (int.Parse(afterSeparator.Substring(iDecimalPlaces, 1)) >= 5)
                    s2 = Convert.ToString(int.Parse("0" + s2) + 1).PadLeft(iDecimalPlaces, '0');

                // The '0' prefix lets int.Parse accept an empty s2 when iDecimalPlaces is 0.
                // Reaching 10^iDecimalPlaces means the fraction overflowed: 1,996 gives s2 '100',
                // which is not below 100.
                if (int.Parse("0" + s2) < Math.Pow(10, iDecimalPlaces))
                {
                    finals = beforeSeparator + "," + s2;
                }
                else
                {
                    //Carry over to the integer part, away from zero, and pad with zeros
                    bool bChange = false;
                    // The carry moves the integer part one unit away from zero, then AddZeros pads
                    // it. So 1,996 gives '2,00', and -0,996 gives '-1,00' because StartsWith still
                    // sees the sign that int.Parse("-0") loses.
                    finals = AddZeros(Convert.ToString(int.Parse(beforeSeparator) + (beforeSeparator.StartsWith("-") ? -1 : 1)), iDecimalPlaces, ref bChange);
                }
                // Convert.ToDecimal reads finals with the current culture, the same one that
                // produced value.
                return Convert.ToDecimal(finals);

            }
            else
            {

                // Already within iDecimalPlaces, so no rounding is needed.
                return dValue;
            }
        }
        else
        {

            return dValue;
        }
    }

    /// <summary>
    /// These overloads discard bTextChange and, where iDecimalPlaces is absent, take it from
    /// ClsCulture.
    /// </summary>
    public static string Round(string sValue, int iDecimalPlaces)
    {
        bool bChange = false;
        return MoneyConversions.Round(sValue, iDecimalPlaces, ref bChange);
    }

    public static string Round(string sValue)
    {
        bool bChange = false;
        return MoneyConversions.Round(sValue, ClsCulture.IDecimalPlaces, ref bChange);
    }

    public static string Round(decimal dValue)
    {
        bool bChange = false;
        return MoneyConversions.Round(dValue.ToString(), ClsCulture.IDecimalPlaces, ref bChange);
    }

    public static string Round(decimal dValue, int iDecimalPlaces)
    {
        bool bChange = false;
        return MoneyConversions.Round(dValue.ToString(), iDecimalPlaces, ref bChange);
    }

    public static string ToInt(decimal dValue)
    {
        // The cast drops the fraction toward zero, so 2,9 gives '2' and -2,9 gives '-2'. Values
        // outside the int range throw OverflowException.
        return Convert.ToString((int)dValue);
    }

    public static int ToInt(string sValue)
    {
        if (string.IsNullOrEmpty(sValue))
        {
            return 0;
        }
        else
        {
            // Grouping and spaces are removed but the decimal separator stays. So '1.234' gives
            // 1234, while '12,5' makes int.Parse throw FormatException.
            return int.Parse(MoneyConversions.ChangeValueToDecimal(sValue));
        }
    }

    public static decimal DRound(decimal dValue)
    {
        bool bChange = false;
        // Rounds halves to even through Round, then parses the result back with ConvertToDecimal.
        return MoneyConversions.ConvertToDecimal(MoneyConversions.Round(dValue.ToString(), ClsCulture.IDecimalPlaces, ref bChange));
    }

    public static decimal DRound(string sValue)
    {
        bool bChange = false;
        return MoneyConversions.ConvertToDecimal(MoneyConversions.Round(sValue, ClsCulture.IDecimalPlaces, ref bChange));
    }

    public static string AddZeros(string sValue, int iDecimalPlaces, ref bool bTextChange)
    {
        // bTextChange reports whether a separator or any zero was appended.
        bTextChange = false;
        string sTMPValue = sValue;
        if (!string.IsNullOrWhiteSpace(sValue))
        {
            // A missing separator is appended first, so '12' becomes '12,' and then '12,00'. With
            // iDecimalPlaces 0 the bare trailing separator remains.
            if (sTMPValue.LastIndexOf(ClsCulture.CDecimalsSeparator) == -1)
            {
                sTMPValue += Convert.ToString(ClsCulture.CDecimalsSeparator);
                bTextChange = true;
            }
            if (sTMPValue.Length - 1 - sTMPValue.LastIndexOf(ClsCulture.CDecimalsSeparator) < iDecimalPlaces)
            {
                // Zeros are only added, never removed; a longer fraction is left as it is.
                while (sTMPValue.Length - 1 - sTMPValue.LastIndexOf(ClsCulture.CDecimalsSeparator) < iDecimalPlaces)
                {
                    sTMPValue += "0";
                    if (bTextChange == false)
                    {
                        bTextChange = true;
                    }
                }
            }
        }
        else
        {
            // Blank input always gets a two-digit zero appended, whatever iDecimalPlaces is. A
            // null concatenates as empty, giving '0,00' under the defaults.
            sTMPValue = sTMPValue + "0" + Convert.ToString(ClsCulture.CDecimalsSeparator) + "00";
            bTextChange = true;
        }
        return sTMPValue;
    }

    public static string AddZeros(string sValue, ref bool bTextChange)
    {
        return MoneyConversions.AddZeros(sValue, ClsCulture.IDecimalPlaces, ref bTextChange);
    }

    public static string AddZeros(string sValue)
    {
        bool bTextChange = false;
        return MoneyConversions.AddZeros(sValue, ClsCulture.IDecimalPlaces, ref bTextChange);
    }

    /// <summary>
    /// Dodaje separator tysięcy i wyśrodkowuje przecinek
    /// </summary>
    public static string AddThousandsSeparator(string sValue, bool bIsFokus)
    {
        // A leading minus is removed before grouping and put back at the end, so '-' alone is
        // returned unchanged.
        bool bMinus = false;
        string sTMPValue = sValue;
        if (!string.IsNullOrEmpty(sTMPValue))
        {
            if (sValue[0] == '-')
            {
                bMinus = true;
                sTMPValue = sTMPValue.Substring(1);
            }
        }
        //Deklaracje
        string sFractionPart = "";
        string sIntegerPart = "";
        if (string.IsNullOrWhiteSpace(sTMPValue))
        {
            return sValue;
        }

        int i = sTMPValue.Length - 1;

        //Znalezienie i wpisanie liczb po przecinku
        if (sTMPValue.IndexOf(ClsCulture.CDecimalsSeparator) != -1)
        {
            // Collects the fraction from the end back to and including the separator; the fraction
            // is never grouped.
            while (sTMPValue[i] != ClsCulture.CDecimalsSeparator)
            {
                sFractionPart = Convert.ToString(sTMPValue[i]) + sFractionPart;
                i--;
            }
            sFractionPart = Convert.ToString(sTMPValue[i]) + sFractionPart;
            i--;
        }

        //Wstawianie separatora tysięcy i wpisanie liczby
        int iThousands = 0;
        // iThousands counts characters walking leftwards, and every fourth digit gets a separator
        // written after it. So '1234567' gives '1.234.567'.
        for (int k = i; k >= 0; k--)
        {
            iThousands++;
            if (sTMPValue[k] != ClsCulture.CThousandsSeparator)
            {
                if (iThousands == 4)
                {
                    //Zwykły dodawanie separatora tysięcy
                    sIntegerPart = Convert.ToString(sTMPValue[k]) + ClsCulture.CThousandsSeparator + sIntegerPart;
                    if (bIsFokus == false)
                    {
                        // Resetting to 1 counts the digit just written as the first of the next
                        // group. With bIsFokus the reset to 0 delays the next separator by one
                        // character, so '1234567' gives '1234.567'.
                        iThousands = 1;
                    }
                    else
                    {
                        iThousands = 0;
                    }
                }
                else
                {
                    sIntegerPart = Convert.ToString(sTMPValue[k]) + sIntegerPart;
                }
            }
            else
            {
                // An existing thousands separator is kept only where a new one would fall, so
                // '1.234' stays as it is. Elsewhere it is dropped, but it still advances
                // iThousands.
                if (iThousands == 4)
                {
                    sIntegerPart = Convert.ToString(sTMPValue[k]) + sIntegerPart;
                    iThousands = 0;
                }
            }
        }
        if (bMinus == false)
        {
            return sIntegerPart + sFractionPart; //wpisanie reszty liczby za wstawkami
        }
        else
        {
            return "-" + sIntegerPart + sFractionPart; //wpisanie reszty liczby za wstawkami
        }
    }

    public static string AddThousandsSeparator(string sValue)
    {
        return MoneyConversions.AddThousandsSeparator(sValue, false);
    }

    /// <summary>
    /// Sprawdza czy wartość przekazana w tekście jest wartością decimal
    /// </summary>
    public static bool IsDecimal(string sValue)
    {
        decimal d;
        // decimal.TryParse uses the current culture and its default number style, which accepts
        // that culture's grouping; ClsCulture is not consulted.
        return decimal.TryParse(sValue, out d);
    }

    public static string RoundToInt(string sValue)
    {
        // Rounding to zero places goes through Math.Round with halves to even, and any separator
        // left in the text is then cut off along with what follows it.
        string sRes = Round(sValue, 0);
        if (sRes.IndexOf(ClsCulture.CDecimalsSeparator) != -1)
        {
            sRes = sRes.Substring(0, sRes.IndexOf(ClsCulture.CDecimalsSeparator));
        }
        return sRes;
    }
}
}
