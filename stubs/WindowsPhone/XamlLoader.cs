// Stand-in for Silverlight's XAML parser: builds a component's tree from the XAML embedded in the app,
// out of this stand-in's types, and wires its events to the component.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static XElement Read(Assembly assembly, string path)
        {
            using (Stream S = assembly.GetManifestResourceStream(path))
            {
                return S == null ? null : XElement.Load(S);
            }
        }

        internal static Type ClassOf(Assembly assembly, XElement root)
        {
            return assembly.GetType((string)root.Attribute(X + "Class"));
        }

        internal static void Load(object component, Uri uri)
        {
            string[] Parts = uri.OriginalString.TrimStart('/').Split(";component/");
            Fill(component, Read(Assembly.Load(Parts[0]), Parts[1]), component);
        }

        private static object Create(XElement e, object component)
        {
            string Ns = e.Name.NamespaceName;
            Assembly Stub = typeof(XamlLoader).Assembly;
            // Types come only from this stub's assembly, and a clr-namespace's assembly= part is
            // ignored, where Silverlight looks the type up in the named assembly.
            Type T = Ns.StartsWith("clr-namespace:")
                ? Stub.GetType(Ns.Substring(14).Split(';')[0] + "." + e.Name.LocalName)
                : Stub.GetType("System.Windows." + e.Name.LocalName) ?? Stub.GetType("System.Windows.Controls." + e.Name.LocalName);
            if (T == null)
                throw new XamlParseException("Unknown element " + e.Name);

            object O = Activator.CreateInstance(T);
            string Name = (string)e.Attribute(X + "Name");
            if (Name != null)
            {
                if (component is FrameworkElement C) C.NameScope[Name] = O;
                if (O is FrameworkElement F) F.Name = Name;
            }

            if (O is DataTemplate D)
                D.Content = e.Elements().FirstOrDefault();
            else
                Fill(O, e, component);
            return O;
        }

        private static void Fill(object o, XElement e, object component)
        {
            // Attached properties such as Grid.Row and attributes in other namespaces are ignored
            // rather than applied.
            foreach (XAttribute A in e.Attributes().Where(A => !A.IsNamespaceDeclaration && A.Name.Namespace == XNamespace.None && !A.Name.LocalName.Contains('.')))
            {
                EventInfo Event = o.GetType().GetEvent(A.Name.LocalName);
                if (Event != null)
                {
                    MethodInfo Handler = component.GetType().GetMethod(A.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (Handler == null)
                        throw new XamlParseException("No method " + A.Value + " on " + component.GetType() + " for " + A.Name.LocalName);
                    Event.AddEventHandler(o, Delegate.CreateDelegate(Event.EventHandlerType, component, Handler));
                    continue;
                }

                PropertyInfo P = o.GetType().GetProperty(A.Name.LocalName);
                // A missing or read-only property is skipped without error, where Silverlight's
                // parser throws XamlParseException.
                if (P == null || !P.CanWrite)
                    continue;
                object Value = A.Value;
                // Other markup extensions such as {Binding} leave the property unset, and values
                // of types other than strings, enums and primitives are skipped, where Silverlight
                // converts them.
                if (A.Value.StartsWith("{StaticResource "))
                    Value = Resource(component, A.Value.Substring(16).TrimEnd('}').Trim());
                else if (A.Value.StartsWith("{"))
                    continue;
                else if (P.PropertyType.IsEnum)
                    Value = Enum.Parse(P.PropertyType, A.Value);
                else if (P.PropertyType.IsPrimitive)
                    Value = Convert.ChangeType(A.Value, P.PropertyType, CultureInfo.InvariantCulture);
                else if (P.PropertyType != typeof(string) && P.PropertyType != typeof(object))
                    continue;
                if (Value != null && P.PropertyType.IsInstanceOfType(Value))
                    P.SetValue(o, Value);
            }

            foreach (XElement Child in e.Elements())
            {
                if (Child.Name.LocalName.Contains('.'))
                {
                    // Property element: Resources by key, lists item by item; others (Grid.RowDefinitions) skipped
                    object Target = o.GetType().GetProperty(Child.Name.LocalName.Split('.')[1])?.GetValue(o);
                    foreach (XElement Item in Child.Elements())
                    {
                        if (Target is IDictionary Dict)
                            Dict[(string)Item.Attribute(X + "Key") ?? (string)Item.Attribute(X + "Name")] = Create(Item, component);
                        else if (Target is IList List)
                            List.Add(Create(Item, component));
                    }
                }
                else if (o is Panel P)
                    P.Children.Add((FrameworkElement)Create(Child, component));
                else
                    o.GetType().GetProperty("Content").SetValue(o, Create(Child, component));
            }
        }

        // The page's resources, then the app's; a phone theme key is not held, and stays unset
        private static object Resource(object component, string key)
        {
            object Value = null;
            if (!(component is FrameworkElement F && F.Resources.TryGetValue(key, out Value)))
                Application.Current?.Resources.TryGetValue(key, out Value);
            return Value;
        }
    }
}
