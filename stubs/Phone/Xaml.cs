// Stand-in for the phone's XAML parser: builds a page's (or App's) element tree from the .xaml that
// the build embedded, when InitializeComponent runs. It sets attributes, attached properties and
// property elements, hooks handlers on the page, records x:Name, and resolves {Binding} and
// {StaticResource}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces = { "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media", "System.Windows" };
        private static readonly ConditionalWeakTable<object, Dictionary<string, object>> names = new ConditionalWeakTable<object, Dictionary<string, object>>();

        /// <summary>The x:Name scope of a page or App.</summary>
        internal static Dictionary<string, object> Names(object root) { return names.GetOrCreateValue(root); }

        /// <summary>The embedded .xaml that a URI such as "/PhotoEditPage.xaml" names, or null.</summary>
        internal static XDocument Read(Assembly assembly, string uri)
        {
            // Only the file name after the last slash picks the resource here, whereas Silverlight
            // resolves the whole component path within its assembly.
            string file = uri.Split('?')[0];
            file = file.Substring(file.LastIndexOf('/') + 1);
            using (var stream = assembly.GetManifestResourceStream(file))
                return stream == null ? null : XDocument.Load(stream);
        }

        internal static void LoadComponent(object component, Uri uri)
        {
            XDocument doc = Read(component.GetType().Assembly, uri.OriginalString);
            new Builder { Root = component }.Fill(component, doc.Root);
        }

        internal static Type Resolve(XName name)
        {
            string ns = name.NamespaceName;
            // The assembly= part of a clr-namespace mapping is ignored and every loaded assembly
            // is searched, where the real XAML parser loads the named assembly; the presentation
            // namespace is tried against four fixed CLR namespaces, not the platform's own
            // mapping.
            IEnumerable<string> candidates = ns == Presentation
                ? PresentationNamespaces.Select(n => n + "." + name.LocalName)
                : new[] { ns.Substring(ns.IndexOf(':') + 1).Split(';')[0] + "." + name.LocalName };
            foreach (string full in candidates)
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(full);
                    if (type != null)
                        return type;
                }
            throw new InvalidOperationException("XAML names an unknown type: " + name);
        }

        private class Builder
        {
            internal object Root;

            private object Create(XElement element)
            {
                object created = Activator.CreateInstance(Resolve(element.Name));
                Fill(created, element);
                return created;
            }

            internal void Fill(object target, XElement element)
            {
                Type type = target.GetType();
                foreach (XAttribute attribute in element.Attributes())
                {
                    string local = attribute.Name.LocalName;
                    if (attribute.IsNamespaceDeclaration || (attribute.Name.NamespaceName == XamlNamespace && local != "Name"))
                        continue;
                    if (local == "Name")
                    {
                        Names(Root)[attribute.Value] = target;
                        if (target is FrameworkElement)
                            ((FrameworkElement)target).Name = attribute.Value;
                    }
                    else if (local.Contains('.'))
                    {
                        XNamespace ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                        SetAttached(target, ns + local.Split('.')[0], local.Split('.')[1], attribute.Value);
                    }
                    else if (type.GetEvent(local) != null)
                    {
                        EventInfo e = type.GetEvent(local);
                        MethodInfo handler = Root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, Root, handler));
                    }
                    else
                    {
                        SetProperty(target, type.GetProperty(local), attribute.Value);
                    }
                }
                foreach (XElement child in element.Elements())
                {
                    string[] parts = child.Name.LocalName.Split('.');
                    if (parts.Length == 2)
                    {
                        List<object> values = child.Elements().Select(Create).ToList();
                        PropertyInfo property = type.GetProperty(parts[1]);
                        if (property != null && Resolve(child.Name.Namespace + parts[0]).IsInstanceOfType(target))
                            Put(target, property, values);
                        else
                            SetAttachedValue(target, child.Name.Namespace + parts[0], parts[1], values[0]);
                    }
                    else
                    {
                        var content = type.GetCustomAttribute<ContentPropertyAttribute>(true);
                        Put(target, type.GetProperty(content.Name), new List<object> { Create(child) });
                    }
                }
            }

            /// <summary>Sets the property to the one value that fits it, else adds the values to its collection.</summary>
            private static void Put(object target, PropertyInfo property, List<object> values)
            {
                if (property.CanWrite && values.Count == 1 && property.PropertyType.IsInstanceOfType(values[0]))
                {
                    property.SetValue(target, values[0]);
                    return;
                }
                object collection = property.GetValue(target);
                MethodInfo add = collection.GetType().GetMethods().First(m => m.Name == "Add" && m.GetParameters().Length == 1);
                foreach (object value in values)
                    add.Invoke(collection, new[] { value });
            }

            private void SetProperty(object target, PropertyInfo property, string text)
            {
                if (text.StartsWith("{Binding"))
                {
                    // Only a bare path is read: Mode, Converter and other settings are not parsed
                    // and "Path=X" becomes a literal path, unlike Silverlight's Binding markup,
                    // and a type without an XxxProperty field gets a new dependency property
                    // registered on the spot, which the real parser never does.
                    string path = text.Substring(8).TrimEnd('}').Trim();
                    ((FrameworkElement)target).SetBinding(FindProperty(target.GetType(), property.Name)
                        ?? DependencyProperty.Register(property.Name, property.PropertyType, target.GetType(), null), new Binding(path));
                }
                else if (text.StartsWith("{StaticResource"))
                    property.SetValue(target, Application.Current.Resources[text.Substring(15).TrimEnd('}').Trim()]);
                else
                    property.SetValue(target, Convert(text, property.PropertyType));
            }

            private static DependencyProperty FindProperty(Type owner, string name)
            {
                FieldInfo field = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                return field == null ? null : (DependencyProperty)field.GetValue(null);
            }

            private static void SetAttached(object target, XName owner, string name, string text)
            {
                DependencyProperty dp = FindProperty(Resolve(owner), name);
                ((DependencyObject)target).SetValue(dp, Convert(text, dp.PropertyType));
            }

            private static void SetAttachedValue(object target, XName owner, string name, object value)
            {
                ((DependencyObject)target).SetValue(FindProperty(Resolve(owner), name), value);
            }
        }

        internal static object Convert(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type == typeof(double))
                return text == "Auto" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(int))
                return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(bool))
                return bool.Parse(text);
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Thickness))
            {
                double[] v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return v.Length == 1 ? new Thickness(v[0]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            if (typeof(Brush).IsAssignableFrom(type))
            {
                if (text.StartsWith("#"))
                {
                    // Only #RRGGBB and #AARRGGBB are read as XAML reads them; a short #RGB or
                    // #ARGB is not expanded here, unlike XAML.
                    uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber) | (text.Length == 7 ? 0xFF000000 : 0);
                    return new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
                }
                return new SolidColorBrush((Color)typeof(Colors).GetProperty(text).GetValue(null));
            }
            throw new NotSupportedException("XAML cannot set a " + type.Name + " from text");
        }
    }
}
