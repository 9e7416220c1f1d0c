/*
 * Holds document display settings in one shared instance created by the static constructor, and
 * raises change notification for each property. Setting Precision or AnglePrecision regenerates
 * the matching format string as "0." followed by that many '#' characters, so a precision of 3
 * gives "0.###". Setting a format string directly does not change the precision. GetNumberFormat
 * picks a format for a single value and widens the decimals for tiny positive values so they do
 * not round to zero.
 */
using DalreLor;

using System;
using System.Drawing;
using Color = System.Drawing.Color;

namespace PRIBEREN.ViewModels.Core
{
    public class DocumentSettingsVM : BaseVM
    {
        static DocumentSettingsVM()
        {
            Instance = new DocumentSettingsVM();
        }

        private int _Precision;
        private string _DecimalStringFormat = "0.##";
        private lUnit _Unit;
        private bool _IsUnitImperial;
        private lFormat _Format;
        private Color _BackgroundColor;
        private int _AnglePrecision = 2;
        private string _AngleStringFormat = "0.##";
        private AngleUnit _AngleUnit;

        /// <summary>
        /// Private, so Instance is the only object that exists. The defaults are precision 2
        /// ("0.##"), meters, the General format and a white background. Angle precision 2 comes
        /// from the field initializer, IsUnitImperial is false, and the angle unit keeps its
        /// default value.
        /// </summary>
        private DocumentSettingsVM()
        {
            _Precision = 2;
            _Unit = lUnit.Meter;
            _DecimalStringFormat = "0." + new string('#', _Precision);
            _Format = lFormat.General;
            _BackgroundColor = Color.White;
        }

        public static DocumentSettingsVM Instance { get; }

        public int Precision
        {
            get => _Precision;
            set
            {
                if (_Precision != value)
                {
                    _Precision = value;
                    // A negative precision makes the string constructor throw
                    // ArgumentOutOfRangeException after _Precision has already been stored.
                    // DecimalStringFormat is notified before Precision.
                    DecimalStringFormat = "0." + new string('#', _Precision);
                    NotifyPropertyChanged("Precision");
                }
            }
        }

        public string DecimalStringFormat
        {
            get => _DecimalStringFormat;
            set
            {
                if (_DecimalStringFormat != value)
                {
                    _DecimalStringFormat = value;
                    NotifyPropertyChanged("DecimalStringFormat");
                }
            }
        }

        public lUnit Unit
        {
            get => _Unit;
            set
            {
                if (_Unit != value)
                {
                    _Unit = value;
                    NotifyPropertyChanged("Unit");
                }
            }
        }

        public bool IsUnitImperial
        {
            get => _IsUnitImperial;
            set
            {
                if (_IsUnitImperial != value)
                {
                    _IsUnitImperial = value;
                    NotifyPropertyChanged("IsUnitImperial");
                }
            }
        }

        public lFormat Format
        {
            get => _Format;
            set
            {
                if(_Format != value)
                {
                    _Format = value;
                    NotifyPropertyChanged("Format");
                }
            }
        }

        public Color BackgroundColor
        {
            get => _BackgroundColor;
            set
            {
                if (_BackgroundColor != value)
                {
                    _BackgroundColor = value;
                    NotifyPropertyChanged("BackgroundColor");
                }
            }
        }

        public int AnglePrecision
        {
            get => _AnglePrecision;
            set
            {
                if (_AnglePrecision != value)
                {
                    _AnglePrecision = value;
                    // Follows the same rule as Precision, so an AnglePrecision of 1 gives "0.#".
                    AngleStringFormat = "0." + new string('#', _AnglePrecision);
                    NotifyPropertyChanged("AnglePrecision");
                }
            }
        }

        public string AngleStringFormat
        {
            get => _AngleStringFormat;
            set
            {
                if (_AngleStringFormat != value)
                {
                    _AngleStringFormat = value;
                    NotifyPropertyChanged("AngleStringFormat");
                }
            }
        }
        public AngleUnit AngleUnit
        {
            get => _AngleUnit;
            set
            {
                if (_AngleUnit != value)
                {
                    _AngleUnit = value;
                    NotifyPropertyChanged("AngleUnit");
                }
            }
        }

        public static string GetNumberFormat(double valueAsDouble)
        {
            // Only values strictly between 0 and 0.01 get extra decimals. Zero, negative values
            // and anything of 0.01 or more use two decimals.
            if(valueAsDouble > 0 && valueAsDouble < 0.01)
            {
                int count = 3;
                // Counts up from 3 until the value is no longer below 10^-count, so the first
                // significant digit is kept. For example, 0.0004 is below 10^-3, so count becomes
                // 4. It is not below 10^-4, so the loop stops and returns "0.####". A value of
                // 0.005 stops at 3 and gives "0.###".
                for(; valueAsDouble < Math.Pow(10, -count); count++)
                {

                }
                return "0." + new string('#', count);
            }
            else
            {
                return "0.##";
            }
        }
    }
}
