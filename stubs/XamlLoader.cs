// Stands in for Silverlight's XAML parser behind Application.LoadComponent: reads the XAML that the
// markup compile (Xaml.targets) embedded, creates its elements, registers x:Name for FindName, sets
// plain attribute values and wires event attributes to the component's methods. A plain
// {Binding Path} is evaluated when the page's DataContext is set, and again when that DataContext
// raises PropertyChanged for the path's first property; other bindings, StaticResource and
// templates are skipped, not evaluated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace StandIn
{
    internal static class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] Templates = { "DataTemplate", "ItemsPanelTemplate", "ControlTemplate" };
        private static readonly string[] Presentation = { "System.Windows.Controls", "System.Windows", "System.Windows.Media" };

        internal static void Load(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            XElement root = Read(component.GetType().Assembly, path.Substring(path.IndexOf(";component/") + 11)).Root;
            var scope = new Dictionary<string, object>();
            if (component is FrameworkElement element)
            {
                element.NameScope = scope;
                element.Bindings = new List<Action>();
            }
            Fill(component, root, component, scope);
        }

        /// <summary>The page class of an embedded XAML path of the app, or null.</summary>
        internal static Type PageType(string path)
        {
            Assembly app = Application.Current.GetType().Assembly;
            XDocument doc = Read(app, path.TrimStart('/'));
            return doc == null ? null : app.GetType((string)doc.Root.Attribute(X + "Class"));
        }

        internal static void Wire(object target, EventInfo evt, string handler, object component)
        {
            MethodInfo method = component.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, component, method));
        }

        private static XDocument Read(Assembly assembly, string path)
        {
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                return stream == null ? null : XDocument.Load(stream);
            }
        }

        private static void Fill(object target, XElement element, object component, Dictionary<string, object> scope)
        {
            // An attribute with a dotted name, such as Grid.Row, is set on nothing in this stub,
            // unlike Silverlight, which applies attached and qualified properties.
            foreach (XAttribute a in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (a.Name == X + "Name")
                {
                    scope[a.Value] = target;
                    if (target is FrameworkElement named) named.Name = a.Value;
                }
                else if (a.Name.Namespace != X && !a.Name.LocalName.Contains('.') && !a.Value.StartsWith("{"))
                {
                    Set(target, a.Name.LocalName, a.Value, component);
                }
                else if (Regex.Match(a.Value, @"^\{Binding\s*([\w.]*)\}$") is Match binding && binding.Success && target is FrameworkElement bound && component is FrameworkElement page)
                {
                    string name = a.Name.LocalName, path = binding.Groups[1].Value;
                    INotifyPropertyChanged source = null;
                    PropertyChangedEventHandler changed = (sender, e) => { if (e.PropertyName == path.Split('.')[0]) Bind(bound, name, path); };
                    page.Bindings.Add(() =>
                    {
                        if (source != null) source.PropertyChanged -= changed;
                        source = bound.DataContext as INotifyPropertyChanged;
                        if (source != null) source.PropertyChanged += changed;
                        Bind(bound, name, path);
                    });
                }
            }
            FillChildren(target, element, component, scope);
        }

        private static void FillChildren(object target, XElement element, object component, Dictionary<string, object> scope)
        {
            foreach (XElement child in element.Elements().Where(e => !Templates.Contains(e.Name.LocalName)))
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    // A property element: its objects go into the property's dictionary or list.
                    PropertyInfo property = target.GetType().GetProperty(name.Substring(name.IndexOf('.') + 1));
                    object value = property?.GetValue(target);
                    foreach (XElement item in child.Elements().Where(e => !Templates.Contains(e.Name.LocalName)))
                    {
                        object created = Create(item, component, scope);
                        if (created == null) continue;
                        if (value is IDictionary dictionary) dictionary[(string)item.Attribute(X + "Key")] = created;
                        else if (value is IList list) list.Add(created);
                        else if (property != null && property.CanWrite) property.SetValue(target, created);
                    }
                    continue;
                }
                object obj = Create(child, component, scope);
                // Silverlight's parser instead fails with a XamlParseException on an element type
                // it cannot resolve.
                if (obj == null)
                {
                    // An element the stand-in does not have: its children go to the parent.
                    FillChildren(target, child, component, scope);
                    continue;
                }
                if (obj is FrameworkElement fe && target is FrameworkElement parent) fe.Parent = parent;
                switch (target)
                {
                    case Panel panel: panel.Children.Add((UIElement)obj); break;
                    case ItemsControl items: items.Items.Add(obj); break;
                    case ContentControl content: content.Content = obj; break;
                    case UserControl user: user.Content = (UIElement)obj; break;
                }
            }
        }

        private static object Create(XElement element, object component, Dictionary<string, object> scope)
        {
            string ns = element.Name.NamespaceName;
            string[] namespaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : Presentation;
            Type type = namespaces
                .SelectMany(n => new[] { component.GetType().Assembly, typeof(XamlLoader).Assembly }.Select(a => a.GetType(n + "." + element.Name.LocalName)))
                .FirstOrDefault(t => t != null);
            if (type == null) return null;
            object obj = Activator.CreateInstance(type);
            Fill(obj, element, component, scope);
            return obj;
        }

        /// <summary>Sets the property to the value at the path from the element's DataContext.</summary>
        private static void Bind(FrameworkElement target, string name, string path)
        {
            object value = target.DataContext;
            foreach (string step in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                value = value?.GetType().GetProperty(step)?.GetValue(value);
            }
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property != null && property.CanWrite && (value == null || property.PropertyType.IsInstanceOfType(value))) property.SetValue(target, value);
        }

        private static void Set(object target, string name, string value, object component)
        {
            EventInfo evt = target.GetType().GetEvent(name);
            if (evt != null)
            {
                Wire(target, evt, value, component);
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null || !property.CanWrite) return;
            // Only string, object, enum and primitive properties take a value in this stub;
            // Silverlight also converts text through type converters, for example into brushes,
            // thicknesses or URIs, which are left unset here.
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            try
            {
                if (type == typeof(string) || type == typeof(object)) property.SetValue(target, value);
                else if (type.IsEnum) property.SetValue(target, Enum.Parse(type, value, true));
                else if (type.IsPrimitive) property.SetValue(target, Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                // A value the stand-in cannot read is skipped, like an attribute it lacks.
            }
        }
    }
}
