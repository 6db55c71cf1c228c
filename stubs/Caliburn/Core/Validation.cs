// Stand-in for Caliburn v1 (Caliburn.Core.Validation): model validation on DataAnnotations.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Caliburn.Core.Validation
{
    public interface IError
    {
        object Instance { get; }
        string Key { get; }
        string Message { get; }
    }

    public interface IValidator
    {
        bool ShouldValidate(PropertyInfo property);
        IEnumerable<IError> Validate(object instance);
        IEnumerable<IError> Validate(object instance, string propertyName);
    }

    public class Error : IError
    {
        public Error(object instance, string key, string message)
        {
            Instance = instance;
            Key = key;
            Message = message;
        }

        public object Instance { get; private set; }
        public string Key { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>Checks each property's ValidationAttributes against its current value.</summary>
    public class DefaultValidator : IValidator
    {
        public bool ShouldValidate(PropertyInfo property)
        {
            return property.GetCustomAttributes(typeof(ValidationAttribute), true).Length > 0;
        }

        public IEnumerable<IError> Validate(object instance)
        {
            return instance.GetType().GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0)
                .SelectMany(p => Validate(instance, p))
                .ToList();
        }

        public IEnumerable<IError> Validate(object instance, string propertyName)
        {
            var property = instance.GetType().GetProperty(propertyName);
            return property == null ? Enumerable.Empty<IError>() : Validate(instance, property).ToList();
        }

        private static IEnumerable<IError> Validate(object instance, PropertyInfo property)
        {
            var value = property.GetValue(instance, null);
            var context = new ValidationContext(instance, null, null) { MemberName = property.Name };
            foreach (ValidationAttribute attribute in property.GetCustomAttributes(typeof(ValidationAttribute), true))
            {
                var result = attribute.GetValidationResult(value, context);
                if (result != ValidationResult.Success)
                    yield return new Error(instance, property.Name, result.ErrorMessage);
            }
        }
    }
}
