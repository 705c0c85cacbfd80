// Stand-in for MvvmCross's binding (Cirrious.MvvmCross.Binding.*): a binding joins a view's
// property or event to a path on the data context ("Name", "Note.Text", "Json['id']"),
// follows the path's property changes, and writes Text, Checked and SelectedItem back. Layouts
// bind through MvxBind ("Text Name; Click SaveCommand; Visible Flag, Converter=X,
// ConverterParameter=Y", or a converter called as "Click X('literal', .)"), code through
// CreateBindingSet's fluent API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Android.Content;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Binding.Binders;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Cirrious.MvvmCross.Binding.Binders
{
    public interface IMvxValueConverterRegistry
    {
        void AddOrOverwrite(string name, IMvxValueConverter converter);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterRegistry
    {
        private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        public void AddOrOverwrite(string name, IMvxValueConverter converter) => _converters[name] = converter;

        public IMvxValueConverter Find(string name)
            => _converters.TryGetValue(name, out var converter) ? converter : throw new InvalidOperationException("No value converter named " + name);
    }

    /// <summary>MvvmCross's CommandParameter converter: a command that runs the bound one with the parameter.</summary>
    public class MvxCommandParameterValueConverter : MvxValueConverter<ICommand, ICommand>
    {
        protected override ICommand Convert(ICommand value, Type targetType, object parameter, CultureInfo culture)
            => value == null ? null : new Cirrious.MvvmCross.ViewModels.MvxCommand(() => value.Execute(parameter), () => value.CanExecute(parameter));
    }
}

namespace Cirrious.MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        void RegisterBinding(MvxBinding binding);
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<MvxBinding> _bindings = new List<MvxBinding>();
        private object _dataContext;

        public MvxBindingContext(object dataContext = null)
        {
            _dataContext = dataContext;
        }

        /// <summary>A new data context rebinds every binding made in this context.</summary>
        public object DataContext
        {
            get { return _dataContext; }
            set
            {
                _dataContext = value;
                foreach (var binding in _bindings.ToList())
                    binding.SetDataContext(value);
            }
        }

        public void RegisterBinding(MvxBinding binding)
        {
            _bindings.Add(binding);
            binding.SetDataContext(_dataContext);
        }
    }

    /// <summary>One binding between a target (a view or any object) and a path on the data context.</summary>
    public class MvxBinding
    {
        private readonly object _target;
        private readonly string _targetProperty;
        private readonly string _path;
        private readonly IMvxValueConverter _converter;
        private readonly object _parameter;
        private readonly List<Action> _unsubscribe = new List<Action>();
        private object _dataContext;
        private EventHandler _click;
        private bool _updatingTarget;

        public MvxBinding(object target, string targetProperty, string path, IMvxValueConverter converter, object parameter)
        {
            _target = target;
            _targetProperty = targetProperty;
            _path = path ?? ".";
            _converter = converter;
            _parameter = parameter;
            ListenToTarget();
        }

        /// <summary>A quoted path is a literal value rather than a path.</summary>
        public static bool IsLiteral(string path) => path.StartsWith("'") && path.EndsWith("'");

        public void SetDataContext(object dataContext)
        {
            _unsubscribe.ForEach(u => u());
            _unsubscribe.Clear();
            _dataContext = dataContext;
            if (dataContext != null && !IsLiteral(_path))
                Subscribe(dataContext, 0);
            UpdateTarget();
        }

        private static IList<string> Steps(string path)
            => path == "." ? new string[0] : Regex.Matches(path, @"\[[^\]]*\]|[^.\[]+").Cast<Match>().Select(m => m.Value).ToList();

        private static string StepName(string step) => step.StartsWith("[") ? "Item[]" : step;

        /// <summary>Follows each object on the path that announces its changes.</summary>
        private void Subscribe(object source, int index)
        {
            var steps = Steps(_path);
            if (index >= steps.Count || source == null)
                return;
            if (source is INotifyPropertyChanged notifying)
            {
                PropertyChangedEventHandler handler = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == StepName(steps[index]))
                        Android.App.AndroidHost.RunOnMainThread(() => SetDataContext(_dataContext));
                };
                notifying.PropertyChanged += handler;
                _unsubscribe.Add(() => notifying.PropertyChanged -= handler);
            }
            Subscribe(Step(source, steps[index]), index + 1);
        }

        private static object Step(object source, string step)
        {
            if (source == null)
                return null;
            if (!step.StartsWith("["))
                return source.GetType().GetProperty(step)?.GetValue(source);
            var key = step.Substring(1, step.Length - 2).Trim('\'');
            if (source is IList list && int.TryParse(key, out var position))
                return position < list.Count ? list[position] : null;
            return source.GetType().GetProperty("Item", new[] { typeof(string) }).GetValue(source, new object[] { key });
        }

        private object SourceValue()
        {
            if (IsLiteral(_path))
                return _path.Trim('\'');
            return Steps(_path).Aggregate(_dataContext, Step);
        }

        private void UpdateTarget()
        {
            var value = SourceValue();
            // The converter receives object as the target type here, while MvvmCross passes the
            // target property's type.
            if (_converter != null)
                value = _converter.Convert(value, typeof(object), Parameter, CultureInfo.CurrentCulture);
            _updatingTarget = true;
            try
            {
                SetTarget(value);
            }
            finally
            {
                _updatingTarget = false;
            }
        }

        private void SetTarget(object value)
        {
            var view = _target as View;
            switch (_targetProperty)
            {
                case "Click":
                    var command = value as ICommand;
                    if (_click != null)
                        view.Click -= _click;
                    _click = (s, e) =>
                    {
                        if (command != null && command.CanExecute(null))
                            command.Execute(null);
                    };
                    view.Click += _click;
                    return;
                case "Visible":
                    view.Visibility = value is bool visible && visible ? ViewStates.Visible : ViewStates.Gone;
                    return;
                case "Text" when _target is TextView text:
                    text.Text = value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
                    return;
                case "Checked" when _target is CompoundButton button:
                    button.Checked = value is bool isChecked && isChecked;
                    return;
            }
            var property = _target.GetType().GetProperty(_targetProperty);
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(_target, value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.CurrentCulture));
        }

        /// <summary>Text, Checked and SelectedItem write what the user changes back to the path.</summary>
        private void ListenToTarget()
        {
            if (_targetProperty == "Text" && _target is TextView text)
                text.TextChanged += (s, e) => UpdateSource(text.Text);
            else if (_targetProperty == "Checked" && _target is CompoundButton button)
                button.CheckedChange += (s, e) => UpdateSource(e.IsChecked);
            else if (_targetProperty == "SelectedItem" && _target is MvxSpinner spinner)
                spinner.SelectedItemChanged += (s, e) => UpdateSource(spinner.SelectedItem);
        }

        /// <summary>
        /// Values go back to the path without the converter's ConvertBack, which MvvmCross applies
        /// in two-way bindings.
        /// </summary>
        private void UpdateSource(object value)
        {
            if (_updatingTarget || _dataContext == null || IsLiteral(_path))
                return;
            var steps = Steps(_path);
            var parent = steps.Take(steps.Count - 1).Aggregate(_dataContext, Step);
            var last = steps.Last();
            if (parent == null)
                return;
            if (last.StartsWith("["))
            {
                var key = last.Substring(1, last.Length - 2).Trim('\'');
                parent.GetType().GetProperty("Item", new[] { typeof(string) }).SetValue(parent, value, new object[] { key });
            }
            else
            {
                var property = parent.GetType().GetProperty(last);
                if (property?.CanWrite == true)
                    property.SetValue(parent, value == null || property.PropertyType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, property.PropertyType, CultureInfo.CurrentCulture));
            }
        }

        /// <summary>A layout's MvxBind text as bindings on the view.</summary>
        public static IEnumerable<MvxBinding> Parse(object target, string description)
        {
            foreach (var part in description.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var space = part.IndexOf(' ');
                var targetProperty = part.Substring(0, space);
                var rest = part.Substring(space + 1).Trim();
                var call = Regex.Match(rest, @"^(\w+)\((.*),(.*)\)$");
                if (call.Success)
                {
                    yield return new MvxBinding(target, targetProperty, call.Groups[2].Value.Trim(), Converter(call.Groups[1].Value),
                        new MvxPathParameter(call.Groups[3].Value.Trim()));
                    continue;
                }
                var items = rest.Split(',').Select(i => i.Trim()).ToList();
                string converter = null, parameter = null;
                foreach (var item in items.Skip(1))
                {
                    var pair = item.Split(new[] { '=' }, 2);
                    if (pair[0] == "Converter")
                        converter = pair[1];
                    else if (pair[0] == "ConverterParameter")
                        parameter = pair[1].Trim('\'');
                }
                yield return new MvxBinding(target, targetProperty, items[0], converter == null ? null : Converter(converter), parameter);
            }
        }

        internal static IMvxValueConverter Converter(string name) => ((MvxValueConverterRegistry)Mvx.Resolve<IMvxValueConverterRegistry>()).Find(name);

        /// <summary>A converter parameter that is a path on the data context ("." for the data context itself).</summary>
        internal class MvxPathParameter
        {
            public MvxPathParameter(string path)
            {
                Path = path;
            }

            public string Path { get; private set; }
        }

        private object Parameter => _parameter is MvxPathParameter p
            ? (IsLiteral(p.Path) ? p.Path.Trim('\'') : Steps(p.Path).Aggregate(_dataContext, Step))
            : _parameter;
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this TOwner owner)
            where TOwner : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TOwner, TSource>(owner);
    }

    public class MvxFluentBindingDescriptionSet<TOwner, TSource> where TOwner : class, IMvxBindingContextOwner
    {
        private readonly TOwner _owner;
        private readonly List<Func<MvxBinding>> _descriptions = new List<Func<MvxBinding>>();

        public MvxFluentBindingDescriptionSet(TOwner owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target)
        {
            var description = new MvxFluentBindingDescription<TTarget, TSource>(target);
            _descriptions.Add(description.Create);
            return description;
        }

        public void Apply()
        {
            foreach (var description in _descriptions)
                _owner.BindingContext.RegisterBinding(description());
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource>
    {
        private readonly TTarget _target;
        private string _targetProperty;
        private string _path;
        private string _converter;
        private object _parameter;

        public MvxFluentBindingDescription(TTarget target)
        {
            _target = target;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetProperty)
        {
            _targetProperty = targetProperty;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
            => For(Path(targetProperty.Body));

        public MvxFluentBindingDescription<TTarget, TSource> To(string path)
        {
            _path = path;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> path) => To(Path(path.Body));

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter)
        {
            _converter = converterName;
            _parameter = converterParameter;
            return this;
        }

        /// <summary>
        /// Without For, the target property stays null and the binding throws when it first sets
        /// the target. MvvmCross instead uses the view's default binding property, such as Text for
        /// a TextView.
        /// </summary>
        internal MvxBinding Create()
            => new MvxBinding(_target, _targetProperty, _path, _converter == null ? null : MvxBinding.Converter(_converter), _parameter);

        /// <summary>vm => vm.A.B gives "A.B"; vm => vm.Json[key] gives "Json['value of key']".</summary>
        private static string Path(Expression expression)
        {
            switch (expression)
            {
                case UnaryExpression unary:
                    return Path(unary.Operand);
                case MemberExpression member when member.Expression is ParameterExpression:
                    return member.Member.Name;
                case MemberExpression member:
                    return Path(member.Expression) + "." + member.Member.Name;
                case MethodCallExpression call when call.Method.Name == "get_Item":
                    var key = Expression.Lambda(call.Arguments[0]).Compile().DynamicInvoke();
                    return Path(call.Object) + "['" + key + "']";
                default:
                    throw new NotSupportedException("Cannot bind to " + expression);
            }
        }
    }
}
