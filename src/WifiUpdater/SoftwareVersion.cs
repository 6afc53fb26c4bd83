/*
 * Splits a firmware version string into a numeric main version and a beta number. Any parse
 * failure shows a message box and sets that part to zero. Main is read from the text up to two
 * characters after the first dot, and the comma or dot is handled under any culture. Beta is read
 * from the digits after "b" in the first space-separated token.
 */
using System;
using System.Windows.Forms;

namespace WifiUpdater
{
    public class SoftwareVersion
    {
        public string FullString = string.Empty;
        public double Main { get; private set; } = 1.69; //значение версии по умолчанию. 
        public UInt32 Beta { get; private set; } = 99; //99 для проверки версии в основной ветке

        public SoftwareVersion(string full)
        {
            FullString = full;

            // A null or empty string sets both parts to zero and shows no message.
            if(string.IsNullOrEmpty(FullString))
            {
                Main = 0;
                Beta = 0;
                return;
            }

            try
            {
                // For "1.69b05 x", the dot is at index 1, so the length is 4 and the text is
                // "1.69". If fewer than two characters follow the dot, Substring throws, and the
                // catch sets Main to 0.
                string main = FullString.Substring(0, FullString.IndexOf(".")+3);  
                Main = StringToDouble(main);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка при получении цифр из версии прошивки: " + ex.ToString()); 
                Main = 0;
            }
            try
            {
                if (FullString.IndexOf("b") != -1)
                {
                    string[] s = FullString.Split(' ');
                    // For "1.69b05 x", s[0] is "1.69b05" and the text after "b" is "05". After the
                    // zeros are trimmed this gives 5. A token of only zeros trims to "", which
                    // ToUInt32 rejects, so the catch sets Beta to 0.
                    string beta = s[0].Substring(s[0].IndexOf("b") + 1);
                    beta = beta.TrimStart('0');

                    Beta = Convert.ToUInt32(beta);

                }
                else Beta = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show("При получении бета-версии прошивки произошла ошибка: " + ex.ToString());
                Beta = 0;
            }
        }

        /// <summary>
        /// Every parse failure returns 0, so a bad string can't be told apart from "0".
        /// </summary>
        public static double StringToDouble(string s)
        {
            try
            {
                return double.Parse(ReplaceSeparator(s));
            }
            catch
            {
            }

            return 0;
        }

        //https://stackoverflow.com/questions/10119592/how-to-tryparse-for-decimal-with-comma-and-point
        public static string ReplaceSeparator(string input)
        {
            //Get Culture Info
            System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            //Get Decimal Separator
            string decimalSeparater = cultureInfo.NumberFormat.NumberDecimalSeparator;

            // Turns either separator into the current culture's separator so double.Parse reads
            // "1.69" and "1,69" the same way, whatever that separator is.
            switch (decimalSeparater)
            {
                case ".":
                    return input.Replace(',', '.');
                case ",":
                    return input.Replace('.', ',');
                default:
                    // For any other culture separator, both ',' and '.' are replaced with that
                    // separator.
                    return input.Replace(",", decimalSeparater).Replace(".", decimalSeparater);
            }
        }
    }
}
