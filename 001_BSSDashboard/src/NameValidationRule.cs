/*
 * A WPF validation rule for a name field that allows only 2 to Max-1 ASCII letters, digits or
 * hyphens and reports the first failing check as a localized message.
 */
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Globalization;
using WDLocale ;

namespace BSSDashboard
{
    public class NameValidationRule : ValidationRule
    {
        /// <summary>
        /// Exclusive upper bound: with the default of 80, a 79-character name passes and an
        /// 80-character name fails.
        /// </summary>
        private int maxNameLength = 80;

        public NameValidationRule()
        {

        }

        public int Max
        {
          get {return maxNameLength;}
          set {maxNameLength = value;}
        }

        public ValidationResult ValidateName(string name)
        {
            string pattern = @"^([a-zA-Z0-9\-]+)$";
            int length = name.Length;
            /// Cant be blank
            if (0 == length)
            {
                return new ValidationResult(false, LocaleMgr.Instance.LookupString("REGISTRATIONTAB_MESSAGE_CANNOTBEBLANK"));
            }
            // The check order picks the message: "!" fails here on length, while "a!" passes both
            // length checks and fails on characters.
            if (1 == length)
            {
                return new ValidationResult(false, LocaleMgr.Instance.LookupString("REGISTRATIONTAB_MESSAGE_NAME_MINIMUMCHARCTERS"));
            }
            if (Max <= length)
            {
                return new ValidationResult(false, LocaleMgr.Instance.LookupString("REGISTRATIONTAB_MESSAGE_NAME_MAXIMUMCHARCTERS"));
            }
            Regex regex = new Regex(pattern);
            if (regex.IsMatch(name))
            {
                return new ValidationResult(true, null);
            }
            return new ValidationResult(false, LocaleMgr.Instance.LookupString("REGISTRATIONTAB_MESSAGE_NAME_ONLYCHARACTERSALLOWED"));
        }

        public override ValidationResult Validate(object value,
       CultureInfo cultureInfo)
        {
            {
                // The bound value has to be a non-null string for the cast and the Length read.
                return ValidateName((string)value);
            }

        }
    }
}
