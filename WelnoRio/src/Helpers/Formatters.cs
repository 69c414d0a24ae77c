using System;

namespace WelnoRio.Helpers
{
    /// <summary>
    ///     Helper functions for spectrum processing and formatting
    /// </summary>
    public class Formatters
    {
        /// <summary>
        ///     Converts a double to a string of a certain number of significant digits
        /// </summary>
        /// <param name="value">Value to convert to a string</param>
        /// <param name="figures">Number of significant figures to use</param>
        /// <returns>Formatted String</returns>
        public static string ToStringWithSignificantFigures(double value, int figures)
        {
            // The value is scaled by 10 until its rounded integer has exactly `figures` digits,
            // then the decimal point is placed back. For example, 0.01234 with 3 figures scales to
            // 123 with decimalPosition 4 and gives "0.0123".
            if (figures <= 0)
                throw new ArgumentOutOfRangeException("figures");

            if (double.IsNaN(value) || double.IsInfinity(value))
                return value.ToString();

            // The string to return
            string result = "0";
            // Whether to add a negation to the final string, after all other formatting is applied
            bool negate = value < 0;
            // Value must be positive
            double target = Math.Abs(value);
            // The position of the decimal point. If negative, this is the number of 0s before the decimal and if positive, is the number of 0s after.
            int decimalPosition = 0;

            // No formatting required
            if (value == 0)
            {
                // For a zero value with figures > 1, this produces "0." followed by `figures`
                // zeros, one more than the significant figures.
                if (figures > 1)
                    result = "0." + "0".PadRight(figures, '0'); // Pad with 0s on the right
            }
            else
            {
                // Main algorithm. Continue until we break
                while (true)
                {
                    //  Grab the first figures digits
                    long target_int = (long) Math.Round(target);
                    string digits = target_int.ToString();

                    // If the number is greater than zero and the correct length, set that as the result string and break
                    if (target_int > 0 && digits.Length == figures)
                    {
                        result = digits;

                        if (decimalPosition >= 1)
                        {
                            // If it's more than 1 shift the decimal point
                            int decimals = result.Length - decimalPosition;
                            if (decimalPosition >= figures)
                            {
                                result = "0.".PadRight(decimalPosition - figures + 2, '0') + digits;
                                break;
                            }
                            else
                            {
                                result = digits.Substring(0, decimals) + "." + digits.Substring(decimals);
                                break;
                            }
                        }
                        else
                        {
                            // Otherwise pad the result with corresponding 0s
                            result = result.PadRight(-decimalPosition + figures, '0');
                            break;
                        }
                    }
                    else if (digits.Length > figures)
                    {
                        // Shift the decimal to the left to reduce the digits
                        target *= 0.1;
                        decimalPosition--;
                    }
                    else
                    {
                        // Shift the decimal to the right to increase the digits available
                        target *= 10;
                        decimalPosition++;
                    }
                }
            }

            // Apply the sign if we need to
            return negate ? "-" + result : result;
        }
    }
}
