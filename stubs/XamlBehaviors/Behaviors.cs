// Stand-in for the WPF behaviors library (Microsoft.Xaml.Behaviors, not served here): a behavior is attached
// to one element through the collection that Interaction.GetBehaviors keeps on it. Only what the program uses.
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior : DependencyObject
    {
        private readonly Type _AssociatedType;

        protected Behavior(Type associatedType) { _AssociatedType = associatedType; }

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject) return;
            if (AssociatedObject != null) throw new InvalidOperationException("The behavior is already attached to another element.");
            if (dependencyObject != null && !_AssociatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException("The behavior can't be attached to a " + dependencyObject.GetType().Name + ".");
            AssociatedObject = dependencyObject;
            if (dependencyObject != null) OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null) return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected new T AssociatedObject { get { return (T)base.AssociatedObject; } }
    }

    /// <summary>The behaviors of one element: adding attaches a behavior to it, removing detaches it.</summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject _Owner;

        internal BehaviorCollection(DependencyObject owner) { _Owner = owner; }

        protected override void InsertItem(int index, Behavior item) { base.InsertItem(index, item); item.Attach(_Owner); }

        protected override void RemoveItem(int index) { this[index].Detach(); base.RemoveItem(index); }

        protected override void SetItem(int index, Behavior item) { this[index].Detach(); base.SetItem(index, item); item.Attach(_Owner); }

        protected override void ClearItems() { foreach (Behavior item in this) item.Detach(); base.ClearItems(); }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
