/*
 * Wraps a bindable value with a list of validation rules. Validate runs every rule against the
 * current value, stores the messages of the rules that fail, and updates IsValid and IsNotValid
 * together. Setting Value does not validate, so callers must call Validate themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalroNia.ViewModels.Base;

namespace DalroNia.Validations
{
    public class ValidatableObject<T> : ExtendedBindableObject
    {
        readonly List<IValidationRule<T>> _validations;
        List<string> _errors;
        T _value;
        bool _isValid;

        public ValidatableObject()
        {
            // Starts valid with no errors until Validate first runs.
            _isValid = true;
            _errors = new List<string>();
            _validations = new List<IValidationRule<T>>();
        }

        public List<IValidationRule<T>> Validations => _validations;

        public List<string> Errors
        {
            get { return _errors; }
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }

        public T Value
        {
            get { return _value; }
            set
            {
                // When the current value is null, the new value is always stored and notified,
                // even if it is also null. Otherwise equality uses T.Equals.
                if (_value != null && _value.Equals(value))
                    return;
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        public bool IsNotValid => !IsValid;

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                if (_isValid == value)
                    return;
                _isValid = value;
                RaisePropertyChanged(() => IsValid);
                // IsNotValid is derived from IsValid, so bound views need both notifications.
                RaisePropertyChanged(() => IsNotValid);
            }
        }

        public bool Validate()
        {
            Errors.Clear();
            // Each rule whose Check returns false adds its message, in rule order. With no rules,
            // the list is empty and the object is valid.
            var errors = _validations.Where(v => !v.Check(Value)).Select(v => v.ValidationMessage);
            // Replacing the list, rather than filling the cleared one, raises the Errors change
            // notification.
            Errors = errors.ToList();
            IsValid = !Errors.Any();

            return this.IsValid;
        }
    }
}
