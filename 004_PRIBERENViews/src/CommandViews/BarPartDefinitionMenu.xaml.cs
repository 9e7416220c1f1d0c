/*
 * Code-behind for a menu control that holds no logic of its own. It exposes four command slots,
 * one shared command parameter and a text value as dependency properties, so a parent view can
 * bind them. The control only stores these values; nothing here invokes the commands. Every
 * command slot defaults to null and stays empty until something binds or sets it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIBEREN.Views.CommandViews
{
    public partial class BarPartDefinitionMenu : UserControl
    {
        /// <summary>
        /// One parameter shared by all four commands, typed object so any item can be passed; its
        /// default is null.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(BarPartDefinitionMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty DeleteCommandProperty = DependencyProperty.Register(
            "DeleteCommand", typeof(ICommand), typeof(BarPartDefinitionMenu), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty ChangePathCommandProperty = DependencyProperty.Register(
            "ChangePathCommand", typeof(ICommand), typeof(BarPartDefinitionMenu), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty TransformCommandProperty = DependencyProperty.Register(
            "TransformCommand", typeof(ICommand), typeof(BarPartDefinitionMenu), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty VariantAndThicknessCommandProperty = DependencyProperty.Register(
            "VariantAndThicknessCommand", typeof(ICommand), typeof(BarPartDefinitionMenu), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// String companion to VariantAndThicknessCommand; its default is null, not an empty
        /// string.
        /// </summary>
        public static readonly DependencyProperty VariantAndThicknessTextProperty = DependencyProperty.Register(
            "VariantAndThicknessText", typeof(string), typeof(BarPartDefinitionMenu), new PropertyMetadata(default(string)));
        
        public BarPartDefinitionMenu()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Returns the stored object without a cast, unlike the typed command properties below.
        /// </summary>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        
        public ICommand DeleteCommand
        {
            get => (ICommand)GetValue(DeleteCommandProperty);
            set => SetValue(DeleteCommandProperty, value);
        }

        public ICommand ChangePathCommand
        {
            get => (ICommand)GetValue(ChangePathCommandProperty);
            set => SetValue(ChangePathCommandProperty, value);
        }
        
        public ICommand TransformCommand
        {
            get => (ICommand)GetValue(TransformCommandProperty);
            set => SetValue(TransformCommandProperty, value);
        }

        public ICommand VariantAndThicknessCommand
        {
            get => (ICommand)GetValue(VariantAndThicknessCommandProperty);
            set => SetValue(VariantAndThicknessCommandProperty, value);
        }

        public string VariantAndThicknessText
        {
            // The cast passes null through, so an unset value reads as null rather than throwing.
            get => (string)GetValue(VariantAndThicknessTextProperty);
            set => SetValue(VariantAndThicknessTextProperty, value);
        }
    }
}
