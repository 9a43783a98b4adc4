/*
 * Rounds a double by inspecting its text form, and converts "HH:MM:SS" time strings to and from a
 * packed integer. The packed value keeps hours in the top byte (times 16777216), minutes in the
 * next (times 65536) and seconds in the next (times 256). Unpacking returns only hours and
 * minutes.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace AlbeVio
{
    public partial class Data : IData
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double RoundToNearest(double number, int digits)
        {
            double results = 0;

            string temp = Convert.ToString(number);

            // Rounding happens only when the text has a current-culture currency decimal separator
            // followed by more than digits characters; otherwise the number comes back unchanged.
            if (temp.Length - (temp.LastIndexOf(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator) + 1) > digits
                && temp.LastIndexOf(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator) != -1)
            {

                int i = temp.LastIndexOf(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);
                // c is the value cut after digits decimals. For 2.345 with 2 digits, c is 2.34 and
                // the next digit is 5, so the result is 2.34 + 0.01.
                double c = (double)Convert.ToDecimal(temp.Substring(0, i + digits + 1));
                string last = temp.Substring(i + digits + 1, 1);
                int ch = Convert.ToInt32(last);

                // Only a next digit of exactly 5 is bumped by hand here, away from zero. Other
                // cases are left to Math.Round.
                if (ch == 5)
                    results = c + System.Math.Sign(number) * (1.0 / System.Math.Pow(10, digits));
                else
                    results = System.Math.Round(number, digits);
            }
            else
                results = number;

            return results;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int TimeCalc(string ftime)
        {
            try
            {
                // For "12:30:45" this gives 12*16777216 + 30*65536 + 45*256. A short, null or
                // non-numeric input ends in the catch and returns -1.
                return Convert.ToInt32(ftime.Substring(0, 2)) * 16777216 +
                    Convert.ToInt32(ftime.Substring(3, 2)) * 65536 +
                    Convert.ToInt32(ftime.Substring(6, 2)) * 256;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string TimeCalc(int Ftime)
        {
            string timeval;
            try
            {
                // Seconds are discarded and no zero padding is added, so the packed form of
                // "09:05:00" comes back as "9:5".
                int Hour = Ftime / (16777216); Ftime = Ftime % (16777216);
                int Minute = Ftime / (65536);
                timeval = Hour.ToString() + ":" + Minute.ToString();
            }
            catch (Exception)
            {
                timeval = "";
            }

            return timeval;
        }

        #region Variables

        private partial class trType
        {
            public byte GRPCODE;
            public byte TRCODE;
            public byte FicheForIOCODE;
            public byte LineForIOCODE;
            public byte ClflineTrcode;
            public byte Sign;
            public byte RetCostType;
        }

        #endregion Variables

    }
}
