// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served here): the behaviors of one element.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        public DependencyObject AssociatedObject { get; private set; }

        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Attaching to a second element just moves the collection here, whereas the package throws
        /// InvalidOperationException while another element hosts it.
        /// </summary>
        internal void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            foreach (Behavior behavior in this)
                behavior.Attach(dependencyObject);
        }

        internal void Detach()
        {
            foreach (Behavior behavior in this)
                behavior.Detach();
            AssociatedObject = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            if (e.NewItems != null && AssociatedObject != null)
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(AssociatedObject);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }
}
