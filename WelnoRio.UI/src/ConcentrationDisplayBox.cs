/*
 * Shows a concentration, given as a plain fraction, in a read-only text box as a rounded number
 * with a parts-per unit (ppth, ppm, ppb or ppt). Each SetValue overload passes its inputs through
 * GetResultStringArray, which moves the exponent to a multiple of three and maps it to a unit. The
 * deviation overload then rescales the deviation to the value's exponent so both share one unit.
 * The three-argument overload also appends a maximum on a second line.
 */
using System;
using System.Windows.Forms;

namespace WelnoRio.UI
{
    public class ConcentrationDisplayBox : TextBox
    {
        public ConcentrationDisplayBox()
        {
            this.ReadOnly = true;
            this.Multiline = true;
        }

        /// <summary>
        /// Negative values are clamped to zero, and zero shows as "ND" with no unit; for example
        /// 0.0000123 shows as "12 ppm".
        /// </summary>
        public void SetValue(double val)
        {
            if (val < 0)
                val = 0;

            this.Multiline = false;
            var res = GetResultStringArray(val);
            this.Text = res[0] + " " + res[1];
        }

        /// <summary>
        /// The unit comes from val alone and dev is forced to that exponent, so 0.0000123 with
        /// 0.0000021 shows "12±2 ppm". A NaN deviation becomes zero and shows as "ND", while a
        /// negative one is not clamped and yields "ERROR".
        /// </summary>
        public void SetValue(double val, double dev)
        {
            this.Multiline = false;

            if (val < 0)
                val = 0;

            if (double.IsNaN(dev))
                dev = 0;

            string resV = GetResultValue(val);
            string resU = GetResultUnits(val);
            string resD = GetResultStringArray(dev, UnitToExponent(resU))[0];

            this.Text = resV + "±" + resD + " " + resU;
        }


        public void SetValue(double val, double dev, double max)
        {
            SetValue(val, dev);

            // Set after the inner call, which turns Multiline off, so the second line displays.
            this.Multiline = true;

            string resV = GetResultValue(max);
            string resU = GetResultUnits(max);

            this.Text = this.Text + Environment.NewLine + resV + " " + resU;
        }

        /// <summary>
        /// 99 means choose the exponent automatically; any other value must be a multiple of three,
        /// which UnitToExponent always returns.
        /// </summary>
        private string[] GetResultStringArray(double nValue, int nDesiredExponent = 99)
        {
            string[] resultStr = { "", "ppm" };

            if (nDesiredExponent % 3 != 0)
                return new string[] { "ERROR", "STRFORMAT" };

            if (nValue < 0)
                return new string[] { "ERROR", "STRFORMAT" };

            string[] splitstr = nValue.ToString("E").Split('E');
            string baselineval = splitstr[0];
            string exponent = splitstr[1];

            int power = Int32.Parse(exponent);
            float unrounded = float.Parse(baselineval);

            // Auto mode lowers the exponent to the next multiple of three, scaling the mantissa to
            // between 1 and 1000: 4.56E-004 becomes 456 at -6.
            if (nDesiredExponent == 99)
                while (power % 3 != 0)
                {
                    power--;
                    unrounded *= 10;
                }
            else if (power > nDesiredExponent)
                while (power != nDesiredExponent)
                {
                    power--;
                    unrounded *= 10;
                }
            else if (power < nDesiredExponent)
                while (power != nDesiredExponent)
                {
                    power++;
                    unrounded /= 10;
                }

            // Three-digit mantissas keep two significant digits: 456 becomes 45.6, then 46, then
            // 460.
            if (unrounded >= 100)
            {
                unrounded /= 10;
                unrounded = (float)Math.Round(unrounded);
                unrounded *= 10;
                resultStr[0] = unrounded.ToString("0");
            }
            else if (unrounded >= 10)
            {
                resultStr[0] = unrounded.ToString("0");
            }
            else
            {
                resultStr[0] = unrounded.ToString("0");
            }

            resultStr[1] = ExponentToUnit(power);

            // Checked after scaling, so only an exact zero shows as ND; a small nonzero deviation
            // rescaled to a larger unit, such as 0.4, shows as "0".
            if (unrounded == 0)
            {
                resultStr[0] = "ND";
                resultStr[1] = "";
            }


            return resultStr;
        }

        private string GetResultUnits(double nValue)
        {
            return GetResultStringArray(nValue)[1];
        }

        private string GetResultValue(double nValue)
        {
            return GetResultStringArray(nValue)[0];
        }

        /// <summary>
        /// Other exponents, such as the 0 or 3 of values of 1 or more, give an empty unit;
        /// UnitToExponent maps the same four back and returns 0 otherwise.
        /// </summary>
        private string ExponentToUnit(int nExponent)
        {
            if (nExponent == -3)
                return "ppth";
            else if (nExponent == -6)
                return "ppm";
            else if (nExponent == -9)
                return "ppb";
            else if (nExponent == -12)
                return "ppt";
            else
                return "";
        }

        private int UnitToExponent(string strUnit)
        {
            if (strUnit == "ppth")
                return -3;
            else if (strUnit == "ppm")
                return -6;
            else if (strUnit == "ppb")
                return -9;
            else if (strUnit == "ppt")
                return -12;
            else
                return 0;
        }
    }
}
