using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Brarozo.LicenseUtils.CaliburnExtensions
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Caliburn.Core.Validation;

    /// <summary>
    /// The <see cref="IValidator"/> that validates properties marked with data annotation attributes.
    /// </summary>
    internal class ObjectValidator : IValidator
    {
        /// <summary>
        /// The default Caliburn validator used to provide validation.
        /// </summary>
        private readonly IValidator _validator = new DefaultValidator();

        /// <summary>
        /// Indicates whether the property should be validated or not.
        /// </summary>
        /// <param name="property">The <see cref="PropertyInfo"/> for which to validate the value.</param>
        /// <returns>True if the property should be validated; otherwise false.</returns>
        public bool ShouldValidate(PropertyInfo property)
        {
            // Only properties carrying at least one data annotation ValidationAttribute are
            // validated; attributes inherited from base members are included because the lookup
            // passes true.
            return property.GetCustomAttributes(true).OfType<Attribute>().Where(a => a is ValidationAttribute).Any();
        }

        /// <summary>
        /// Gets the errors.
        /// </summary>
        /// <param name="instance">The model.</param>
        /// <returns>An enumerator of errors.</returns>
        public IEnumerable<IError> Validate(object instance)
        {
            // Validation of the whole instance is delegated unchanged to the default Caliburn
            // validator, so this class only decides which properties qualify.
            return this._validator.Validate(instance);
        }

        /// <summary>
        /// Gets the errors for a specific property.
        /// </summary>
        /// <param name="instance">The model.</param>
        /// <param name="propertyName">A property name of the model.</param>
        /// <returns>An enumerator of errors.</returns>
        public IEnumerable<IError> Validate(object instance, string propertyName)
        {
            // Single-property validation is delegated the same way; an unknown property name is
            // handled by the default validator.
            return this._validator.Validate(instance, propertyName);
        }
    }
}
