/*
 * Highlights one character range of a TextBlock by painting text backgrounds from an attached
 * Range of type ISelectionRange. Every change of Range first repaints the whole text with the
 * normal background. Then, if the range is non-null and both ends are non-negative, it paints the
 * selected span. Colors come from the range when they are set and otherwise from fixed fallbacks,
 * with the selection fallback chosen by DarkSkin.
 */
using System;
using System.Windows;

using System.Windows.Documents;
using System.Windows.Media;
using DalreLor;
using Color = System.Windows.Media.Color;
using PRIBEREN.ViewModels.CommandVMs.Interfaces;

//      this is to highlight text in TextBlock

namespace PRIBEREN.Views.Behaviors
{
    public static class HighlightTextBlockBehavior
    {
        #region RANGE

        public static ISelectionRange GetRange(DependencyObject obj)
        {
            return (ISelectionRange)obj.GetValue(RangeProperty);
        }

        public static void SetRange(DependencyObject obj, ISelectionRange value)
        {
            obj.SetValue(RangeProperty, value);
        }

        private static readonly DependencyProperty RangeProperty = DependencyProperty.RegisterAttached(
            "Range", typeof(ISelectionRange), typeof(HighlightTextBlockBehavior),
            new PropertyMetadata(null, OnRangeChanged));

        #endregion


        /// <summary>
        /// Runs only for TextBlock targets; any other element with the property set is left
        /// untouched.
        /// </summary>
        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textblock = d as System.Windows.Controls.TextBlock;
            if (textblock == null)
            {
                return;
            }

            var newRange = GetRange(d);
            
            // Fully transparent unless the range supplies a NormalBackground; a Color equal to
            // default(Color) counts as not supplied.
            var normalBackground = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            if (newRange != null)
            {
                if (newRange.NormalBackground != default(Color))
                {
                    normalBackground = new SolidColorBrush(newRange.NormalBackground);
                }
            }

            // Because this reset comes before the early returns, setting Range to null or to a
            // negative Start or End removes the previous highlight.
            var tr = new TextRange(textblock.ContentStart, textblock.ContentEnd);
            tr.ApplyPropertyValue(TextElement.BackgroundProperty, normalBackground);

            if (newRange == null)
            {
                return;
            }

            if (newRange.Start < 0 || newRange.End < 0)
            {
                return;
            }

            try
            {
                Brush selectionBackground = new SolidColorBrush(newRange.DarkSkin ? Color.FromArgb(255, 254, 252, 200) :
                                                                                   Color.FromArgb(255, 208, 247, 255) );
                if (newRange != null)
                {
                    if (newRange.SelectionBackground != default(Color))
                    {
                        selectionBackground = new SolidColorBrush(newRange.SelectionBackground);
                    }
                }

                // a TextRange includes the first and last characters
                var start = textblock.ContentStart.GetPositionAtOffset(newRange.Start + 1);
                // Offsets count symbols from ContentStart, so Start 2 and End 5 give offsets 3 and
                // 6; if either lies past the content, GetPositionAtOffset returns null and nothing
                // is painted.
                var end = textblock.ContentStart.GetPositionAtOffset(newRange.End + 1);

                if (start != null && end != null)
                {
                    var tr2 = new TextRange(start, end);
                    tr2.ApplyPropertyValue(TextElement.BackgroundProperty, selectionBackground);
                }
            }
            catch(Exception ex)
            {
                // Exceptions while painting are logged and not rethrown, so they do not propagate
                // out of the property change.
                ExceptionLogger.logException(ex);
            }
        }

    }
}
