// Stand-in for System.Windows.Interactivity's Behavior/Behavior<T>: the base class of 004's behaviours.
using System;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Base of a behaviour: attached to one object at a time, it hooks that object in OnAttached
    /// and unhooks it in OnDetaching. A Freezable, so that bindings on its properties take the
    /// data context of the object it is attached to.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        private readonly Type _AssociatedType;
        private DependencyObject _AssociatedObject;

        internal Behavior(Type associatedType)
        {
            _AssociatedType = associatedType;
        }

        protected DependencyObject AssociatedObject
        {
            get { return _AssociatedObject; }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _AssociatedObject)
                return;
            if (_AssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another object.");
            if (dependencyObject != null && !_AssociatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException(GetType().Name + " can only be attached to " + _AssociatedType.Name + ".");

            _AssociatedObject = dependencyObject;
            if (dependencyObject != null)
                OnAttached();
        }

        public void Detach()
        {
            if (_AssociatedObject == null)
                return;
            OnDetaching();
            _AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
