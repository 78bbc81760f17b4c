// Stand-in for Prism.Forms (written from the app's callers): EventToCommandBehavior runs a command when the named event fires.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior),
            propertyChanged: (b, o, n) => { var t = (EventToCommandBehavior)b; t.Unhook(); t.Hook(); });
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsParameterPathProperty = BindableProperty.Create(nameof(EventArgsParameterPath), typeof(string), typeof(EventToCommandBehavior));

        VisualElement _element;
        EventInfo _event;
        Delegate _handler;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public IValueConverter EventArgsConverter { get => (IValueConverter)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }
        public string EventArgsParameterPath { get => (string)GetValue(EventArgsParameterPathProperty); set => SetValue(EventArgsParameterPathProperty, value); }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _element = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
            Hook();
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            Unhook();
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            _element = null;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        void OnElementBindingContextChanged(object sender, EventArgs e) => BindingContext = _element?.BindingContext;

        void Hook()
        {
            if (_element == null || string.IsNullOrEmpty(EventName)) return;
            _event = _element.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: no event '{EventName}' on {_element.GetType().Name}");
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, typeof(EventToCommandBehavior).GetMethod(nameof(OnEventRaised), BindingFlags.NonPublic | BindingFlags.Instance));
            _event.AddEventHandler(_element, _handler);
        }

        void Unhook()
        {
            if (_event != null && _element != null) _event.RemoveEventHandler(_element, _handler);
            _event = null;
            _handler = null;
        }

        void OnEventRaised(object sender, object eventArgs)
        {
            var command = Command;
            if (command == null) return;
            var parameter = CommandParameter;
            // The converter always gets null as its parameter here; Prism's behavior also has an
            // EventArgsConverterParameter property and passes it to the converter.
            if (parameter == null && EventArgsConverter != null)
                parameter = EventArgsConverter.Convert(eventArgs, typeof(object), null, CultureInfo.CurrentUICulture);
            else if (parameter == null && !string.IsNullOrEmpty(EventArgsParameterPath))
            {
                parameter = eventArgs;
                foreach (var name in EventArgsParameterPath.Split('.'))
                    parameter = parameter?.GetType().GetRuntimeProperty(name)?.GetValue(parameter);
            }
            else if (parameter == null)
                parameter = eventArgs;
            if (command.CanExecute(parameter)) command.Execute(parameter);
        }
    }
}
