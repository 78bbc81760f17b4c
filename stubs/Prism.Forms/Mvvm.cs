// Stand-in for Prism.Forms (written from the app's callers): BindableBase, DelegateCommand and the ViewModelLocator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Prism.Ioc;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Behaviors")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>Creates a view's view model through the container: an explicit registration, else FooPage -> &lt;root&gt;.ViewModels.FooPageViewModel.</summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
            propertyChanged: (b, o, n) => { if ((bool?)n == true) Autowire(b); });

        internal static readonly Dictionary<Type, Type> Registered = new Dictionary<Type, Type>();

        // The page whose view model is being built; INavigationService/IPageDialogService resolved meanwhile belong to it.
        [ThreadStatic] internal static Page WiringPage;

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        static void Autowire(BindableObject view)
        {
            var vmType = FindViewModelType(view.GetType());
            if (vmType == null || ContainerLocator.Container == null) return;
            var previous = WiringPage;
            WiringPage = view as Page;
            try { view.BindingContext = ContainerLocator.Container.Resolve(vmType); }
            finally { WiringPage = previous; }
        }

        static Type FindViewModelType(Type viewType)
        {
            if (Registered.TryGetValue(viewType, out var vm)) return vm;
            var ns = viewType.Namespace ?? "";
            var i = ns.IndexOf(".Views", StringComparison.Ordinal);
            var root = i >= 0 ? ns.Substring(0, i) : ns;
            // Prism's convention instead replaces ".Views." with ".ViewModels." and appends only
            // "Model" to a name ending in View, so MainView finds MainViewModel there but
            // MainViewViewModel here.
            return viewType.Assembly.GetType($"{root}.ViewModels.{viewType.Name}ViewModel")
                ?? (i >= 0 ? viewType.Assembly.GetType($"{root}.ViewModels{ns.Substring(i + 6)}.{viewType.Name}ViewModel") : null);
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action _execute;

        public DelegateCommand(Action executeMethod) => _execute = executeMethod;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Always true here, and CanExecuteChanged is never raised; Prism's DelegateCommand can
        /// take a canExecute function and raises the event through RaiseCanExecuteChanged.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        public void Execute() => _execute();

        void ICommand.Execute(object parameter) => _execute();
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;

        public DelegateCommand(Action<T> executeMethod) => _execute = executeMethod;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(T parameter) => _execute(parameter);

        void ICommand.Execute(object parameter) => _execute(parameter == null ? default : (T)parameter);
    }
}
