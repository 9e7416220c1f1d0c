using System.Drawing;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PRIBEREN.Views.Extensions;

/// <summary>
/// Walks of the visual tree and small conversions used by the views and their behaviours.
/// </summary>
public static class VisualExtensions
{
    /// <summary>
    /// The nearest ancestor of type T, or null. Content elements (a Run in a TextBlock) have no
    /// visual parent, so their logical parent is taken.
    /// </summary>
    public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
    {
        DependencyObject parent = GetParent(child);
        while (parent != null && !(parent is T))
        {
            parent = GetParent(parent);
        }

        return parent as T;
    }

    /// <summary>
    /// The first descendant of type T, depth first, or null.
    /// </summary>
    public static T GetVisualChild<T>(this DependencyObject parent) where T : DependencyObject
    {
        if (parent == null)
        {
            return null;
        }

        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            T found = child as T ?? child.GetVisualChild<T>();
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// A new binding with the settings of the one on the property, so that it can be changed and
    /// set again; null when the property is not bound.
    /// </summary>
    public static Binding CopyBinding(this FrameworkElement element, DependencyProperty property)
    {
        Binding existing = BindingOperations.GetBinding(element, property);
        if (existing == null)
        {
            return null;
        }

        var copy = new Binding
        {
            Path = existing.Path,
            Mode = existing.Mode,
            UpdateSourceTrigger = existing.UpdateSourceTrigger,
            Converter = existing.Converter,
            ConverterParameter = existing.ConverterParameter,
            ConverterCulture = existing.ConverterCulture,
            StringFormat = existing.StringFormat,
            FallbackValue = existing.FallbackValue,
            TargetNullValue = existing.TargetNullValue,
            NotifyOnValidationError = existing.NotifyOnValidationError,
            ValidatesOnDataErrors = existing.ValidatesOnDataErrors,
            ValidatesOnExceptions = existing.ValidatesOnExceptions
        };
        if (existing.ElementName != null)
        {
            copy.ElementName = existing.ElementName;
        }
        else if (existing.RelativeSource != null)
        {
            copy.RelativeSource = existing.RelativeSource;
        }
        else if (existing.Source != null)
        {
            copy.Source = existing.Source;
        }

        foreach (var rule in existing.ValidationRules)
        {
            copy.ValidationRules.Add(rule);
        }

        return copy;
    }

    /// <summary>
    /// A frozen WPF image of the icon; null for null.
    /// </summary>
    public static ImageSource ToImageSource(this Icon icon)
    {
        if (icon == null)
        {
            return null;
        }

        BitmapSource image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        image.Freeze();
        return image;
    }

    private static DependencyObject GetParent(DependencyObject child)
    {
        if (child == null)
        {
            return null;
        }

        if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
        {
            return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
        }

        return LogicalTreeHelper.GetParent(child);
    }
}
