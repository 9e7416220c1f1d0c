/*
 * Names the numeric checks a value can require, with None meaning no check.
 */
using System.Windows.Controls;

namespace PRIBEREN.Views.Validators
{
    public enum NumberValidationRules
    {
        None,
        GreaterThanZero,
        NotNegative,
        NotZero
    };
}
