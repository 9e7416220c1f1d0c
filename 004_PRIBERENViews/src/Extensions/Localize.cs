/*
 * Markup extension that, in XAML, resolves to the Text.DB entry for Key, passing Default alongside
 * it.
 */
using PRIBEREN.ViewModels.Core;
using System;
using System.Windows.Markup;

namespace PRIBEREN.Views.Extensions;

public class Localize : MarkupExtension
{
    public Localize()
    { }

    public string Key { get; set; }

    public string Default { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
        => Text.DB[this.Key, this.Default];
}
