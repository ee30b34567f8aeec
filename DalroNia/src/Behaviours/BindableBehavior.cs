/*
 * Behavior base that keeps its own BindingContext equal to that of the element it is attached to,
 * so bindings declared on the behavior resolve against the element's data. Attaching copies the
 * element's current context and subscribes to its changes, and detaching removes that
 * subscription.
 */
using System;
using Xamarin.Forms;

namespace DalroNia.Behaviours
{
    public class BindableBehavior<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T visualElement)
        {
            base.OnAttachedTo(visualElement);

            AssociatedObject = visualElement;

            // A null element context leaves the behavior's context as it is until the element gets
            // one.
            if (visualElement.BindingContext != null)
            {
                BindingContext = visualElement.BindingContext;
            }

            visualElement.BindingContextChanged += OnBindingContextChanged;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnDetachingFrom(T view)
        {
            view.BindingContextChanged -= OnBindingContextChanged;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
