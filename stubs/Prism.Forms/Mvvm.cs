// Stand-in for the Prism.Core/Prism.Forms packages (no registry here serves them): BindableBase, the
// view-model locator and the "http://prismlibrary.com" XAML namespace, written from the app's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Behaviors")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false,
            propertyChanged: (b, o, n) => { if ((bool)n && b is Element e) Autowire(e); });

        public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

        // DrameNex.Views.X -> DrameNex.ViewModels.XViewModel (XView -> XViewModel), from the view's assembly.
        internal static void Autowire(Element view)
        {
            var type = view.GetType();
            var name = type.FullName.Replace(".Views.", ".ViewModels.") + (type.Name.EndsWith("View") ? "Model" : "ViewModel");
            var vmType = type.Assembly.GetType(name);
            if (vmType == null)
                return;
            var ctor = vmType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderByDescending(c => c.GetParameters().Length).First();
            // Only these two services can be passed, and any other parameter throws
            // NotSupportedException, while Prism resolves every constructor parameter from its
            // container, including types the app registers.
            var args = ctor.GetParameters().Select<ParameterInfo, object>(p =>
                p.ParameterType == typeof(INavigationService) ? new PageNavigationService(view)
                : p.ParameterType == typeof(IPageDialogService) ? PageDialogService.Instance
                : throw new NotSupportedException($"{name}: cannot supply a {p.ParameterType.Name}")).ToArray();
            object viewModel;
            try
            {
                viewModel = ctor.Invoke(args);
            }
            catch (TargetInvocationException e)
            {
                // Views swallow InitializeComponent failures, so say it here before it is lost.
                Console.Error.WriteLine($"Prism: creating {name} failed: {e.InnerException}");
                ExceptionDispatchInfo.Throw(e.InnerException);
                throw;
            }
            view.BindingContext = viewModel;
        }
    }
}
