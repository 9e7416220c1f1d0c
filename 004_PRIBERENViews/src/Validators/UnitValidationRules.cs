/*
 * Two binding validation rules check typed length and angle text with the same Parse methods their
 * converters use, so any text they accept is text the converters can write back. They then apply
 * the optional sign and zero limits and return localized messages.
 */
using System.Globalization;
using System.Windows.Controls;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Views.Converters;

namespace PRIBEREN.Views.Validators
{
    /// <summary>
    /// Accepts text that LengthToStringConverter can read as a length, within the sign limits.
    /// </summary>
    public class UnitOfLengthValidationRule : ValidationRule
    {
        /// <summary>
        /// The step sets where in the binding's update the rule runs; the flag makes it also run
        /// when the source updates the target.
        /// </summary>
        public UnitOfLengthValidationRule(ValidationStep validationStep, bool validatesOnTargetUpdated)
            : base(validationStep, validatesOnTargetUpdated)
        {
        }

        public bool IsNegativeValueValid { get; set; } = true;

        public bool IsZeroValueValid { get; set; } = true;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = value as string;
            // The text shown for several differing values is left as it is.
            if (text == Text.Different)
            {
                return ValidationResult.ValidResult;
            }

            // This is the same parse as LengthToStringConverter.ConvertBack, so a rejection here
            // matches the case where that converter leaves the source unchanged.
            double? millimeters = LengthToStringConverter.Parse(text);
            if (millimeters == null)
            {
                return new ValidationResult(false, Text.DB["PLT_UnitOfLengthValidationRule_001", "Keine gültige Länge"]);
            }

            // Millimeters is not null here, so the comparison checks the value; negative zero is
            // not below zero and passes.
            if (!IsNegativeValueValid && millimeters < 0)
            {
                return new ValidationResult(false, Text.DB["PLT_UnitOfLengthValidationRule_002", "Der Wert darf nicht negativ sein"]);
            }

            // The test is exact equality: 0.0001 mm passes, and only a value of exactly zero
            // fails.
            if (!IsZeroValueValid && millimeters == 0)
            {
                return new ValidationResult(false, Text.DB["PLT_UnitOfLengthValidationRule_003", "Der Wert darf nicht null sein"]);
            }

            return ValidationResult.ValidResult;
        }
    }

    /// <summary>
    /// Accepts text that AngleToStringConverter can read as an angle, within the sign limit.
    /// </summary>
    public class UnitOfAngleValidationRule : ValidationRule
    {
        public UnitOfAngleValidationRule(ValidationStep validationStep, bool validatesOnTargetUpdated)
            : base(validationStep, validatesOnTargetUpdated)
        {
        }

        public bool IsNegativeValueValid { get; set; } = true;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = value as string;
            if (text == Text.Different)
            {
                return ValidationResult.ValidResult;
            }

            // Angles have no zero limit; only the sign is checked after a successful parse.
            double? degrees = AngleToStringConverter.Parse(text);
            if (degrees == null)
            {
                return new ValidationResult(false, Text.DB["PLT_UnitOfAngleValidationRule_001", "Kein gültiger Winkel"]);
            }

            if (!IsNegativeValueValid && degrees < 0)
            {
                return new ValidationResult(false, Text.DB["PLT_UnitOfAngleValidationRule_002", "Der Wert darf nicht negativ sein"]);
            }

            return ValidationResult.ValidResult;
        }
    }
}
