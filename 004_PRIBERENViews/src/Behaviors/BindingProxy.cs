using System.Windows;

namespace PRIBEREN.Views.Behaviors
{
    // puts a copy of the Binding's DataContext into the Data property, 
    // so we can bind Command in a grand-parent context to a ContextMenu that is 
    // not in the VisualTree (of the grand-parent)
    // also see:  http://www.wpftutorial.net/DataBindingOverview.html
    public class BindingProxy : Freezable
    {
        #region Overrides of Freezable

        /// <summary>
        /// Freezable creates clones through this factory. It must return a BindingProxy so that
        /// clones keep the Data property.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion

        /// <summary>
        /// Defaults to null until a binding sets it.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }
}
