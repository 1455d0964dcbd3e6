// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served here): a behavior attached to one element.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Freezable, so that bindings in a behavior declared in markup reach the host's DataContext.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        private DependencyObject _associatedObject;

        protected DependencyObject AssociatedObjectBase => _associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (_associatedObject == dependencyObject)
                return;
            _associatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (_associatedObject == null)
                return;
            OnDetaching();
            _associatedObject = null;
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
        protected T AssociatedObject => (T)AssociatedObjectBase;
    }
}
