/*
 * A WPF validation rule for an email text field that returns a failure carrying a localized
 * message, or success. Checks run in order: blank, then too long, then format.
 */
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Globalization;
using WDLocale ;

namespace BSSDashboard
{
    public class EmailValidationRule : ValidationRule
    {
        /// <summary>
        /// Exclusive upper bound: with the default of 80, lengths 1 to 79 pass the length checks
        /// and 80 fails.
        /// </summary>
        private int max = 80;

        public EmailValidationRule()
        {
        }
        public int Max
        {
            get { return max; }
            set { max = value; }
        }

        public ValidationResult ValidateEmail(string email)
        {
            int length = email.Length;
            /// Cant be blank
            if (0 == length)
            {
                return new ValidationResult(false, LocaleMgr.Instance.LookupString("REGISTRATIONTAB_MESSAGE_CANNOTBEBLANK"));
            }
            if (Max <= length)
            {
                return new ValidationResult(false, LocaleMgr.Instance.LookupString("REGISTRATIONTAB_MESSAGE_EMAIL_MAXIMUMCHARCTERS"));
            }

            // Accepts letters, digits, underscore, hyphen and dot before the @. After it comes
            // either a bracketed three-number dotted prefix or one or more dot-terminated labels,
            // and then a final 2 to 4 letters or 1 to 3 digits with an optional closing bracket.
            string EmailPattern = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" + @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" + @".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";

            Regex regex = new Regex(EmailPattern);
            if (regex.IsMatch(email))
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, LocaleMgr.Instance.LookupString("REGISTRATIONTAB_MESSAGE_INVALIDEMAILFORMAT"));
        }

        /// <summary>
        /// The bound value has to be a non-null string, because it is cast and then its Length is
        /// read.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return ValidateEmail((string)value);
        }
    }
}
