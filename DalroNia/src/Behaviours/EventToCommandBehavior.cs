/*
 * On attach, it looks up the event named EventName on the view by reflection, builds a delegate
 * from OnEvent, and subscribes it. Each time the event is raised, its args go to Command if
 * CanExecute allows. On detach, the same stored delegate is removed. EventName is read only in
 * OnAttachedTo, so it must be set before the behavior is attached.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalroNia.Behaviours
{
    /// <summary>
    /// Runs Command when the element raises the event named by EventName; the event args are the
    /// command's parameter.
    /// </summary>
    public class EventToCommandBehavior : BindableBehavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(View visualElement)
        {
            base.OnAttachedTo(visualElement);

            // An unknown event name throws, so attaching fails instead of silently doing nothing.
            _eventInfo = visualElement.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: can't find event '{EventName}'");
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // The delegate is bound to this instance and converted to the event's own handler
            // type. This works for handler types whose args derive from EventArgs, because OnEvent
            // takes (object, EventArgs).
            _handler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(visualElement, _handler);
        }

        protected override void OnDetachingFrom(View view)
        {
            // _eventInfo is null if attaching never succeeded. Removal uses the stored _handler,
            // because only that same delegate instance unsubscribes.
            _eventInfo?.RemoveEventHandler(view, _handler);
            base.OnDetachingFrom(view);
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            // The == true test treats a null Command as unable to run.
            if (Command?.CanExecute(eventArgs) == true)
            {
                Command.Execute(eventArgs);
            }
        }
    }
}
