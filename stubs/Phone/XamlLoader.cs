// Stand-in for the Silverlight XAML parser behind Application.LoadComponent: it reads the XAML the
// app embeds and builds the element tree of the stand-in types. Attributes convert to the property
// type, event attributes hook the page's methods of that name, x:Name registers for FindName,
// attached properties are stored, {StaticResource} resolves or stays unset, {Binding Path} reads the
// item a template is copied for. Presentation-only members the stand-in lacks are left out.
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    internal static class XamlLoader
    {
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] DefaultNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging",
        };

        /// <summary>The assembly the application was built into.</summary>
        internal static Assembly AppAssembly { get { return Application.Current.GetType().Assembly; } }

        /// <summary>An embedded XAML file by its path in the app ("/Menu_Page.xaml"), or null.</summary>
        internal static XDocument Read(Assembly assembly, string path)
        {
            using (Stream s = assembly.GetManifestResourceStream(path.TrimStart('/')))
            {
                return s == null ? null : XDocument.Load(s);
            }
        }

        internal static void LoadComponent(object component, Uri uri)
        {
            // "/text2;component/Folder/Page.xaml"
            string[] parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            XDocument doc = Read(assembly, parts[1]);
            if (doc == null)
            {
                throw new IOException("Cannot locate resource '" + parts[1] + "'.");
            }
            FrameworkElement fe = component as FrameworkElement;
            if (fe != null)
            {
                fe.NameScope = new Collections.Generic.Dictionary<string, object>();
            }
            Apply(component, doc.Root, new Context { Root = component, Scope = fe?.NameScope ?? new Collections.Generic.Dictionary<string, object>() });
        }

        class Context
        {
            public object Root;
            public Collections.Generic.Dictionary<string, object> Scope;
            public object Item;
            public bool InTemplate;
        }

        internal static object Create(XElement el, object root, object item)
        {
            return Create(el, new Context { Root = root, Scope = new Collections.Generic.Dictionary<string, object>(), Item = item, InTemplate = true });
        }

        static object Create(XElement el, Context ctx)
        {
            Type type = Resolve(el.Name.NamespaceName, el.Name.LocalName, ctx);
            if (type == null)
            {
                throw new InvalidOperationException("Unknown XAML element " + el.Name);
            }
            if (type == typeof(DataTemplate))
            {
                return new DataTemplate { Content = el.Elements().First(), Owner = ctx.Root };
            }
            object obj = Activator.CreateInstance(type);
            Storyboard sb = obj as Storyboard;
            if (sb != null)
            {
                sb.Scope = ctx.Root as FrameworkElement;
            }
            Apply(obj, el, ctx);
            return obj;
        }

        static Type Resolve(string ns, string name, Context ctx)
        {
            string[] namespaces;
            if (ns == Presentation || ns == "")
            {
                namespaces = DefaultNamespaces;
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                // Anything after the first semicolon, such as an assembly= part, is dropped, and
                // the lookup below searches only this library and the root's assembly; Silverlight
                // loads the assembly that the namespace names.
                namespaces = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            }
            else
            {
                return null;
            }
            Assembly[] assemblies = { typeof(UIElement).Assembly, ctx.Root.GetType().Assembly };
            return (from n in namespaces from a in assemblies select a.GetType(n + "." + name)).FirstOrDefault(t => t != null);
        }

        static void Apply(object target, XElement el, Context ctx)
        {
            foreach (XAttribute attr in el.Attributes())
            {
                if (attr.IsNamespaceDeclaration)
                {
                    continue;
                }
                if (attr.Name.NamespaceName == XamlNs)
                {
                    if (attr.Name.LocalName == "Name")
                    {
                        ctx.Scope[attr.Value] = target;
                        if (target is FrameworkElement)
                        {
                            ((FrameworkElement)target).Name = attr.Value;
                        }
                    }
                    continue;
                }
                SetMember(target, attr.Name.NamespaceName, attr.Name.LocalName, attr.Value, ctx);
            }
            foreach (XElement child in el.Elements())
            {
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(target, Create(child, ctx));
                    continue;
                }
                Type owner = Resolve(child.Name.NamespaceName, local.Substring(0, dot), ctx);
                string member = local.Substring(dot + 1);
                if (owner == null || !owner.IsInstanceOfType(target))
                {
                    SetAttached(target, owner, local, member, child.Elements().Select(c => Create(c, ctx)).FirstOrDefault());
                }
                else if (target.GetType().GetProperty(member) != null)
                {
                    SetPropertyElement(target, member, child, child.Elements().Select(c => Create(c, ctx)).ToArray());
                }
            }
        }

        static void SetPropertyElement(object target, string member, XElement el, object[] values)
        {
            PropertyInfo p = target.GetType().GetProperty(member);
            object current = p.GetValue(target);
            ResourceDictionary resources = current as ResourceDictionary;
            if (resources != null)
            {
                int i = 0;
                foreach (XElement c in el.Elements())
                {
                    XAttribute key = c.Attribute(XName.Get("Name", XamlNs)) ?? c.Attribute(XName.Get("Key", XamlNs));
                    resources[key?.Value ?? i.ToString()] = values[i++];
                }
            }
            else if (current is IList && !p.PropertyType.IsAssignableFrom(values.FirstOrDefault()?.GetType() ?? typeof(void)))
            {
                foreach (object v in values)
                {
                    ((IList)current).Add(v);
                }
            }
            else
            {
                p.SetValue(target, values.FirstOrDefault());
            }
        }

        /// <summary>An attached property goes through its owner's static setter when it has one, else it is stored.</summary>
        static void SetAttached(object target, Type owner, string full, string member, object value)
        {
            MethodInfo setter = owner?.GetMethod("Set" + member, BindingFlags.Public | BindingFlags.Static);
            if (setter != null)
            {
                setter.Invoke(null, new[] { target, value });
            }
            else if (target is DependencyObject)
            {
                ((DependencyObject)target).Attached[full] = value;
            }
        }

        static void SetMember(object target, string ns, string member, string text, Context ctx)
        {
            int dot = member.IndexOf('.');
            if (dot > 0)
            {
                Type owner = Resolve(ns, member.Substring(0, dot), ctx);
                if (owner == null || !owner.IsInstanceOfType(target))
                {
                    // An attached property in attribute form is stored as its raw text, and the
                    // owner's static setter is never called; Silverlight converts the text and
                    // calls the owner's setter.
                    SetAttached(target, null, member, member.Substring(dot + 1), text);
                    return;
                }
                member = member.Substring(dot + 1);
            }
            EventInfo ev = target.GetType().GetEvent(member);
            if (ev != null)
            {
                MethodInfo handler = ctx.Root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (handler == null)
                {
                    throw new InvalidOperationException("No handler " + text + " for " + member + " in " + ctx.Root.GetType());
                }
                ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, ctx.Root, handler));
                return;
            }
            PropertyInfo p = target.GetType().GetProperty(member);
            if (p == null || !p.CanWrite)
            {
                if (ctx.Root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) != null)
                {
                    throw new InvalidOperationException("The stand-in has no event " + member + " on " + target.GetType());
                }
                // An unknown attribute that names no method of the root is dropped silently,
                // whereas Silverlight raises a XamlParseException.
                return;
            }
            if (text.StartsWith("{"))
            {
                string[] markup = text.Trim('{', '}').Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                string arg = markup.Length > 1 ? markup[1].Trim() : "";
                if (markup[0] == "StaticResource")
                {
                    object found;
                    FrameworkElement root = ctx.Root as FrameworkElement;
                    // Only the root element's and the application's resources are searched, and a
                    // missing key is skipped silently; Silverlight also looks in the resources of
                    // each enclosing element and raises a XamlParseException for an unknown key.
                    if ((root != null && root.Resources.TryGetValue(arg, out found)) || Application.Current.Resources.TryGetValue(arg, out found))
                    {
                        p.SetValue(target, found);
                    }
                }
                else if (markup[0] == "Binding" && ctx.InTemplate && ctx.Item != null)
                {
                    // A binding is resolved once, from a single property name on the template's
                    // item, and never updates; outside templates, or with a null item, it does
                    // nothing, whereas Silverlight keeps a live binding to the data context.
                    if (arg.StartsWith("Path="))
                    {
                        arg = arg.Substring(5);
                    }
                    object value = ctx.Item.GetType().GetProperty(arg)?.GetValue(ctx.Item);
                    p.SetValue(target, p.PropertyType == typeof(string) ? value?.ToString() : value);
                }
                return;
            }
            p.SetValue(target, Convert(text, p.PropertyType));
        }

        static void AddContent(object target, object child)
        {
            if (target is Panel) ((Panel)target).Children.Add((UIElement)child);
            else if (target is ItemsControl) ((ItemsControl)target).Items.Add(child);
            else if (target is ContentControl) ((ContentControl)target).Content = child;
            else if (target is UserControl) ((UserControl)target).Content = (UIElement)child;
            else if (target is Popup) ((Popup)target).Child = (UIElement)child;
            else if (target is Storyboard) ((Storyboard)target).Children.Add((Timeline)child);
            else if (target is ApplicationBar) ((ApplicationBar)target).Buttons.Add(child);
            else throw new InvalidOperationException(target.GetType() + " takes no content");
        }

        internal static object Convert(string text, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return Convert(text, underlying);
            }
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type == typeof(double)) return double.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (typeof(ImageSource).IsAssignableFrom(type)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush(ParseColor(text));
            double[] n = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(Thickness))
            {
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            throw new InvalidOperationException("Cannot convert '" + text + "' to " + type);
        }

        static Color ParseColor(string text)
        {
            if (!text.StartsWith("#"))
            {
                return (Color)typeof(Colors).GetProperty(text).GetValue(null);
            }
            uint v = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
            if (text.Length == 7)
            {
                v |= 0xFF000000;
            }
            return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }
    }
}
