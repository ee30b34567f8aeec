/*
 * A check on a value, with a message to show on failure.
 */
namespace DalroNia.Validations
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
