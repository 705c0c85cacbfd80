// Stand-in for Android.Views.LayoutInflater and the app's compiled resources: the app's
// Resource class (found through its ResourceDesigner attribute) names each id, and a layout
// is built from the app's layout XML, copied beside the program under Resources/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Widget;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; private set; }
        public bool IsApplication { get; set; }
    }
}

namespace Android
{
    /// <summary>The framework's own resources that the app names.</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SelectDialogItem = 0x01090011;
        }
    }
}

namespace Android.Views
{
    public static class ResourceMap
    {
        private static Assembly _assembly;
        private static Dictionary<int, string> _names;
        private static Dictionary<string, int> _ids;

        private static void Load()
        {
            var assembly = AndroidHost.AppAssembly;
            if (_assembly == assembly)
                return;
            var designer = assembly.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
            var resource = assembly.GetType(designer.FullName);
            _names = new Dictionary<int, string>();
            _ids = new Dictionary<string, int>();
            foreach (var kind in resource.GetNestedTypes())
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetValue(null);
                    _names[id] = field.Name;
                    _ids[kind.Name + "/" + field.Name] = id;
                }
            _assembly = assembly;
        }

        public static string Name(int id)
        {
            Load();
            return _names.TryGetValue(id, out var name) ? name : null;
        }

        private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            { "id", "Id" }, { "+id", "Id" }, { "layout", "Layout" }, { "menu", "Menu" }, { "string", "String" },
            { "drawable", "Drawable" }, { "mipmap", "Mipmap" }, { "color", "Color" }, { "dimen", "Dimension" }, { "style", "Style" }
        };

        /// <summary>The id that a reference such as "@+id/title" or "@layout/toolbar" names.</summary>
        public static int IdOf(string reference)
        {
            Load();
            var parts = reference.TrimStart('@').Split('/');
            return _ids[Kinds[parts[0]] + "/" + parts[1]];
        }

        /// <summary>A layout or menu resource's XML.</summary>
        public static XDocument Xml(int id)
        {
            var name = Name(id);
            var folder = _ids.TryGetValue("Menu/" + name, out var menuId) && menuId == id ? "menu" : "layout";
            return XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", folder, name + ".xml"));
        }

        /// <summary>A "@string/name" reference's text from the values files; other text as it is.</summary>
        public static string Text(string value)
        {
            if (value == null || !value.StartsWith("@string/"))
                return value;
            return new Android.Content.Res.Resources().GetString(IdOf(value));
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            // The framework's item layouts are a single text view.
            var view = resource >> 24 == 1 ? new TextView(Context) : Build(ResourceMap.Xml(resource).Root);
            // When root is given but not attached to, it is ignored here; Android still uses it to
            // build the view's layout parameters.
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        internal static string Attr(XElement element, string localName)
            => element.Attributes().FirstOrDefault(a => a.Name.LocalName == localName)?.Value;

        private View Build(XElement element)
        {
            if (element.Name.LocalName == "include")
            {
                var included = Build(ResourceMap.Xml(ResourceMap.IdOf(Attr(element, "layout"))).Root);
                // Only the include's id is carried over here; Android can also apply the include's
                // layout attributes to the included root.
                if (Attr(element, "id") != null)
                    included.Id = ResourceMap.IdOf(Attr(element, "id"));
                return included;
            }

            // Android builds each view through its (Context, IAttributeSet) constructor with the
            // whole attribute set; here the Context constructor runs and only the attributes
            // handled below take effect.
            var view = (View)Activator.CreateInstance(ViewType(element.Name.LocalName), Context);
            foreach (var attribute in element.Attributes())
                view.LayoutAttributes[attribute.Name.LocalName] = attribute.Value;
            var a = view.LayoutAttributes;
            if (a.ContainsKey("id"))
                view.Id = ResourceMap.IdOf(a["id"]);
            if (a.ContainsKey("visibility"))
                view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), a["visibility"], true);
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(Attr(element, "layout_width")), Size(Attr(element, "layout_height")));
            if (view is TextView text)
            {
                text.Text = ResourceMap.Text(Attr(element, "text")) ?? text.Text;
                text.Hint = ResourceMap.Text(Attr(element, "hint"));
            }
            if (view is CompoundButton button && a.ContainsKey("checked"))
                button.Checked = a["checked"] == "true";
            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Build(child));
            return view;
        }

        private static int Size(string value)
        {
            switch (value)
            {
                case null:
                case "wrap_content": return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent": return ViewGroup.LayoutParams.MatchParent;
                default: return Android.Content.Res.Resources.Pixels(value);
            }
        }

        /// <summary>A plain name is an Android.Widget or Android.Views class; "Mvx." is MvvmCross's views; a dotted name is a class's [Register] name or full name.</summary>
        private static Type ViewType(string name)
        {
            lock (Types)
            {
                if (Types.TryGetValue(name, out var type))
                    return type;
                var fullName = name.StartsWith("Mvx.") ? "Cirrious.MvvmCross.Binding.Droid.Views." + name.Substring(4) : name;
                var candidates = AndroidHost.AppAssembly.GetTypes().Concat(typeof(View).Assembly.GetTypes());
                type = name.Contains('.')
                    ? candidates.FirstOrDefault(t => string.Equals(t.FullName, fullName, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(t.GetCustomAttribute<Android.Runtime.RegisterAttribute>()?.Name, fullName, StringComparison.OrdinalIgnoreCase))
                    : candidates.FirstOrDefault(t => t.FullName == "Android.Widget." + name || t.FullName == "Android.Views." + name);
                Types[name] = type ?? throw new InvalidOperationException("No view class for <" + name + ">");
                return type;
            }
        }
    }
}
