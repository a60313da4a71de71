// Stand-in for the Prism.Forms package (no registry here serves it): EventToCommandBehavior, which runs a
// command when the element it is attached to raises the named event.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        /// <summary>
        /// Only these three properties exist here, while Prism's behavior also has
        /// CommandParameter, EventArgsConverter and EventArgsConverterParameter.
        /// </summary>
        public static readonly BindableProperty EventNameProperty = Create(nameof(EventName), typeof(string));
        public static readonly BindableProperty CommandProperty = Create(nameof(Command), typeof(ICommand));
        public static readonly BindableProperty EventArgsParameterPathProperty = Create(nameof(EventArgsParameterPath), typeof(string));

        static BindableProperty Create(string name, Type type) => BindableProperty.Create(name, type, typeof(EventToCommandBehavior));

        VisualElement _element;
        EventInfo _event;
        Delegate _handler;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public string EventArgsParameterPath { get => (string)GetValue(EventArgsParameterPathProperty); set => SetValue(EventArgsParameterPathProperty, value); }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _element = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
            _event = bindable.GetType().GetRuntimeEvent(EventName ?? "")
                ?? throw new ArgumentException($"EventToCommandBehavior: {bindable.GetType().Name} has no event \"{EventName}\"");
            var method = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, method);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            _event?.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            _event = null;
            _element = null;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        void OnElementBindingContextChanged(object sender, EventArgs e) => BindingContext = _element.BindingContext;

        void OnEvent(object sender, EventArgs args)
        {
            var command = Command;
            if (command == null)
                return;
            object parameter = null;
            if (!string.IsNullOrEmpty(EventArgsParameterPath))
            {
                parameter = args;
                foreach (var part in EventArgsParameterPath.Split('.'))
                    parameter = parameter?.GetType().GetRuntimeProperty(part)?.GetValue(parameter);
            }
            if (command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
