// Stand-in for MvvmCross's view model layer (Cirrious.MvvmCross.ViewModels): the application
// and its start, navigation requests handed to the platform's dispatcher, property change
// notification on the main thread, bundles of saved state, and the loader that builds a view
// model, calls Init with the request's values, reloads saved state, then Start.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.CrossCore.IoC;

namespace Cirrious.MvvmCross.ViewModels
{
    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public abstract class MvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected IEnumerable<Type> CreatableTypes() => GetType().Assembly.CreatableTypes();

        protected void RegisterAppStart(IMvxAppStart appStart) => Mvx.RegisterSingleton(appStart);
    }

    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }

    public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, object parameterValues)
        {
            ViewModelType = viewModelType;
            ParameterValues = new MvxBundle();
            if (parameterValues != null)
                ParameterValues.Write(parameterValues);
        }

        public Type ViewModelType { get; private set; }
        public IMvxBundle ParameterValues { get; private set; }
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
        void Write(object toStore);
        T Read<T>() where T : new();
    }

    /// <summary>Keeps an object's public properties as strings, as MvvmCross does for navigation and saved state.</summary>
    public class MvxBundle : IMvxBundle
    {
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();

        public void Write(object toStore)
        {
            foreach (var property in toStore.GetType().GetProperties().Where(p => p.CanRead))
            {
                var value = property.GetValue(toStore);
                if (value != null)
                    Data[property.Name] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public T Read<T>() where T : new() => (T)Read(typeof(T));

        public object Read(Type type)
        {
            var result = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanWrite && Data.ContainsKey(p.Name)))
            {
                var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(result, Convert.ChangeType(Data[property.Name], propertyType, System.Globalization.CultureInfo.InvariantCulture));
            }
            return result;
        }
    }

    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
            => RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);

        protected void RaisePropertyChanged(string propertyName)
        {
            Action raise = () => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            IMvxMainThreadDispatcher dispatcher;
            if (Mvx.TryResolve(out dispatcher))
                dispatcher.RequestMainThreadAction(raise);
            else
                raise();
        }
    }

    public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        protected bool ShowViewModel<TViewModel>(object parameterValues = null)
            => Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(TViewModel), parameterValues));
    }

    public abstract class MvxViewModel : MvxNavigatingObject
    {
        public virtual void Start()
        {
        }

        protected virtual void SaveStateToBundle(IMvxBundle bundle)
        {
        }

        protected virtual void ReloadFromBundle(IMvxBundle state)
        {
        }
    }

    public class MvxViewModelLoader
    {
        /// <summary>Builds the view model through the container, calls Init(values), then Start.</summary>
        public MvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            var viewModel = (MvxViewModel)MvxSimpleIoCContainer.Instance.IocConstruct(request.ViewModelType);
            foreach (var init in request.ViewModelType.GetMethods().Where(m => m.Name == "Init" && m.GetParameters().Length == 1))
            {
                var bundle = (MvxBundle)request.ParameterValues;
                init.Invoke(viewModel, new[] { bundle.Read(init.GetParameters()[0].ParameterType) });
            }
            viewModel.Start();
            return viewModel;
        }
    }
}
