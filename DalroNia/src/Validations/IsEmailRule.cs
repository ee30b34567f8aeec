using System.Text.RegularExpressions;

namespace DalroNia.Validations
{
    /// <summary>
    /// Passes when the value, as text, looks like an e-mail address: name@domain.tld.
    /// </summary>
    public class IsEmailRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value != null && Regex.IsMatch(value.ToString().Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
