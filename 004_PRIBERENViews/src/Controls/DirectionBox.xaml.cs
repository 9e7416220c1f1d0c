/*
 * Splits a signed distance into a magnitude (PositiveDistance) and a direction, where Default
 * means non-negative and Flipped means negative, and rebuilds the signed Distance when either part
 * changes. The three change callbacks write into one another's properties: setting Distance
 * updates PositiveDistance and SelectedDirection, and those in turn write Distance back. Checks
 * against the old value end the chain once nothing changes. Directions holds the items offered for
 * picking a direction and starts as the shared two-entry list.
 */
namespace PRIBEREN.Views.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using PRIBEREN.Model.Data.Units;
    using PRIBEREN.ViewModels.Core;

    /// <summary>
    /// Interaction logic for DirectionBox.xaml
    /// </summary>
    public partial class DirectionBox : UserControl
    {
        /// <summary>
        /// Built once and shared by every instance; each entry pairs a Direction with an icon path
        /// and a tooltip text.
        /// </summary>
        internal static List<ListGridItem> _DefaultDirections = new List<ListGridItem>()
        {
            new ListGridItem(Direction.Default, "../Resources/Selection/SelectFront.ico", Text.DB["PLT_DirectionBox_001", "Vorgabe"]),
            new ListGridItem(Direction.Flipped, "../Resources/Selection/SelectRear.ico", Text.DB["PLT_DirectionBox_002", "Umgekehrt"])
        };

        public static readonly DependencyProperty DistanceProperty = DependencyProperty.Register(
            nameof(Distance), typeof(object), typeof(DirectionBox), new PropertyMetadata(null, DistanceChanged));

        public static readonly DependencyProperty PositiveDistanceProperty = DependencyProperty.Register(
            nameof(PositiveDistance), typeof(object), typeof(DirectionBox), new PropertyMetadata(null, PositiveDistanceChanged));

        public static readonly DependencyProperty DirectionsProperty = DependencyProperty.Register(
            nameof(Directions), typeof(object), typeof(DirectionBox), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedDirectionProperty = DependencyProperty.Register(
            nameof(SelectedDirection), typeof(Direction), typeof(DirectionBox), new PropertyMetadata(Direction.Default, SelectedDirectionChanged));

        public DirectionBox()
        {
            Directions = _DefaultDirections;
            // The first entry is Direction.Default, so this matches the default registered for
            // SelectedDirectionProperty.
            SelectedDirection = (Direction)_DefaultDirections.First().EnumValue;
            InitializeComponent();
        }

        public object Distance
        {
            get { return GetValue(DistanceProperty); }
            set { SetValue(DistanceProperty, value); }
        }

        public object PositiveDistance
        {
            get { return GetValue(PositiveDistanceProperty); }
            set { SetValue(PositiveDistanceProperty, value); }
        }

        public object Directions
        {
            get { return GetValue(DirectionsProperty); }
            set { SetValue(DirectionsProperty, value); }
        }

        public Direction SelectedDirection
        {
            get { return (Direction)GetValue(SelectedDirectionProperty); }
            set { SetValue(SelectedDirectionProperty, value); }
        }

        /// <summary>
        /// Display item for one direction; IsEnabled is always true, and IsMarked is never
        /// assigned, so it is always false.
        /// </summary>
        internal class ListGridItem
        {
            public ListGridItem(System.Enum enumValue, string imageSource, string toolTipText)
            {
                EnumValue = enumValue;
                ImageSource = imageSource;
                ToolTipText = toolTipText;
            }

            public System.Enum EnumValue { get; }

            public bool IsEnabled { get; } = true;

            public string ImageSource { get; }

            public string ToolTipText { get; }

            public bool IsMarked { get; }
        }

        public enum Direction
        {
            Default,
            Flipped
        }

        /// <summary>
        /// Handles only Millimeter values and ignores any other type; for example, a Distance of -5
        /// gives a PositiveDistance of 5 and Flipped.
        /// </summary>
        private static void DistanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var directionBox = d as DirectionBox;
            if (directionBox != null && e.NewValue is Millimeter newValue)
            {
                // An unchanged value stops here, which ends the back-and-forth with
                // PositiveDistanceChanged.
                if (e.OldValue is Millimeter oldValue && oldValue.Value == newValue.Value)
                {
                    return;
                }

                // NaN is treated like a non-negative value, so it passes through unsigned with the
                // Default direction.
                if (double.IsNaN(newValue.Value) || newValue.Value >= 0)
                {
                    directionBox.PositiveDistance = newValue;
                    directionBox.SelectedDirection = Direction.Default;
                }
                else
                {
                    directionBox.PositiveDistance = newValue * -1;
                    directionBox.SelectedDirection = Direction.Flipped;
                }
            }
        }

        /// <summary>
        /// Gives the magnitude the sign of the current direction and writes it to Distance; for
        /// example, 4 with Flipped becomes -4, and -3 with Default becomes 3.
        /// </summary>
        private static void PositiveDistanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var directionBox = d as DirectionBox;
            if (directionBox != null && e.NewValue is Millimeter positiveDistance)
            {
                // NaN has no sign to apply, so it is passed to Distance as it is.
                if (double.IsNaN(positiveDistance.Value))
                {
                    directionBox.Distance = positiveDistance;
                }
                else
                {
                    if (e.OldValue is Millimeter oldValue && oldValue.Value == positiveDistance.Value)
                    {
                        return;
                    }

                    if (directionBox.SelectedDirection == Direction.Default)
                    {
                        if (positiveDistance.Value < 0)
                        {
                            positiveDistance *= -1;
                        }
                    }
                    else if (directionBox.SelectedDirection == Direction.Flipped)
                    {
                        if (positiveDistance.Value >= 0)
                        {
                            positiveDistance *= -1;
                        }
                    }

                    directionBox.Distance = positiveDistance;
                }
            }
        }

        /// <summary>
        /// Reads the new direction from the property rather than from the event arguments, and does
        /// nothing until PositiveDistance holds a Millimeter; for example, a magnitude of 5
        /// switched to Flipped sets Distance to -5.
        /// </summary>
        private static void SelectedDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DirectionBox directionBox && directionBox.PositiveDistance is Millimeter positiveDistance)
            {
                if (directionBox.SelectedDirection == Direction.Default)
                {
                    directionBox.Distance = positiveDistance;
                }
                else if (directionBox.SelectedDirection == Direction.Flipped)
                {
                    directionBox.Distance = positiveDistance * -1;
                }
            }
        }
    }
}
