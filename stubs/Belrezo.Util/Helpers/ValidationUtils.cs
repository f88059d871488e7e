// Stand-in for Belrezo.Util.Helpers.ValidationUtils and CardType (maker's library, not served by any registry): only the members the client uses.
using System.Text;
using System.Text.RegularExpressions;

namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// Payment card brands told apart by their number prefix.
    /// </summary>
    public enum CardType
    {
        Unknown = 0,
        Amex,
        Discover,
        MasterCard,
        Visa
    }

    public static class ValidationUtils
    {
        private static readonly Regex _emailRegex = new Regex(
            @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// True when the text is a syntactically valid e-mail address (surrounding blanks ignored).
        /// </summary>
        public static bool ValidateEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }
            string value = email.Trim();
            return value.Length <= 254 && _emailRegex.IsMatch(value);
        }

        /// <summary>
        /// Trims a form value and checks it. A null value passes only when it is not required; an
        /// empty one fails when <paramref name="checkIfEmpty"/> is set; a comma fails when
        /// <paramref name="checkForCommas"/> is set; a value longer than
        /// <paramref name="maxSize"/> (when above 0) fails.
        /// </summary>
        public static bool ValidateStringParameter(ref string param, bool checkForNull, bool checkIfEmpty, bool checkForCommas, int maxSize)
        {
            if (param == null)
            {
                return !checkForNull;
            }

            param = param.Trim();
            if (checkIfEmpty && param.Length < 1)
            {
                return false;
            }
            if (maxSize > 0 && param.Length > maxSize)
            {
                return false;
            }
            if (checkForCommas && param.Contains(","))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Luhn check of a card number; spaces and dashes are ignored, any other non-digit fails.
        /// </summary>
        public static bool VerifyCardNumber(string cardNumber)
        {
            string digits = StripSeparators(cardNumber);
            if (digits == null || digits.Length < 12 || digits.Length > 19)
            {
                return false;
            }

            int sum = 0;
            bool doubleIt = false;
            for (int i = digits.Length - 1; i >= 0; i--)
            {
                char c = digits[i];
                if (c < '0' || c > '9')
                {
                    return false;
                }
                int d = c - '0';
                if (doubleIt)
                {
                    d *= 2;
                    if (d > 9)
                    {
                        d -= 9;
                    }
                }
                sum += d;
                doubleIt = !doubleIt;
            }
            return (sum % 10) == 0;
        }

        /// <summary>
        /// Card brand from the number's prefix: Amex 34/37, Discover 6011/622126-622925/644-649/65,
        /// MasterCard 51-55/2221-2720, Visa 4. Anything else gives Unknown.
        /// </summary>
        public static CardType DetermineCardType(string cardNumber)
        {
            string digits = StripSeparators(cardNumber);
            if (string.IsNullOrEmpty(digits))
            {
                return CardType.Unknown;
            }
            foreach (char c in digits)
            {
                if (c < '0' || c > '9')
                {
                    return CardType.Unknown;
                }
            }

            int p2 = Prefix(digits, 2);
            int p3 = Prefix(digits, 3);
            int p4 = Prefix(digits, 4);
            int p6 = Prefix(digits, 6);

            if (p2 == 34 || p2 == 37)
            {
                return CardType.Amex;
            }
            if (p4 == 6011 || p2 == 65 || (p3 >= 644 && p3 <= 649) || (p6 >= 622126 && p6 <= 622925))
            {
                return CardType.Discover;
            }
            if ((p2 >= 51 && p2 <= 55) || (p4 >= 2221 && p4 <= 2720))
            {
                return CardType.MasterCard;
            }
            if (digits[0] == '4')
            {
                return CardType.Visa;
            }
            return CardType.Unknown;
        }

        private static string StripSeparators(string value)
        {
            if (value == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c != ' ' && c != '-')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private static int Prefix(string digits, int length)
        {
            if (digits.Length < length)
            {
                return -1;
            }
            return int.Parse(digits.Substring(0, length));
        }
    }
}
