// Stand-in for System.Windows.Interactivity's Interaction.Behaviors attached property and its BehaviorCollection.
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Holds the behaviours of an object. Whatever is added is attached to the owning object;
    /// whatever is removed is detached.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private DependencyObject _AssociatedObject;

        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal void Attach(DependencyObject dependencyObject)
        {
            _AssociatedObject = dependencyObject;
            foreach (Behavior behavior in this)
                behavior.Attach(dependencyObject);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_AssociatedObject == null)
                return;

            if (e.OldItems != null)
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            if (e.NewItems != null)
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(_AssociatedObject);
            if (e.Action == NotifyCollectionChangedAction.Reset)
                foreach (Behavior behavior in this)
                    behavior.Attach(_AssociatedObject);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }

    /// <summary>
    /// Interaction.Behaviors: in XAML the collection is read through GetBehaviors and the
    /// behaviours are added to it.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }
    }
}
