// Stand-in of Silverlight's XAML reader (Application.LoadComponent, DataTemplate.LoadContent): builds the elements of an
// embedded .xaml by reflection, sets attribute values, hooks event attributes to the code-behind's methods, resolves
// {StaticResource} and {Binding Path}, and keeps the names for FindName.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows.Xaml
{
    internal class XamlLoader
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        // The CLR namespaces behind the default XAML namespace (and the phone's own, for the toolkit's mapped types).
        static readonly string[] PlatformNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Documents",
            "System.Windows.Input", "Microsoft.Phone.Controls", "Microsoft.Phone.Shell"
        };
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        object component;
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        readonly List<object> holders = new List<object>();   // resource holders, outermost first
        FrameworkElement scopeRoot;

        public static void Load(object component, Assembly asm, string path)
        {
            Stream s = Application.OpenEmbedded(asm, path);
            if (s == null) throw new IOException("No XAML resource '" + path + "'.");
            XElement root;
            using (s) root = XDocument.Load(s).Root;
            XamlLoader l = new XamlLoader { component = component, scopeRoot = component as FrameworkElement };
            l.Fill(component, root);
            if (l.scopeRoot != null)
            {
                l.scopeRoot.nameScope = l.names;
                ApplyBindings(l.scopeRoot);
            }
        }

        public static DependencyObject Instantiate(FrameworkTemplate template)
        {
            if (template.Content == null) return null;
            XamlLoader l = new XamlLoader { component = template.Loader.component };
            l.holders.AddRange(template.Loader.holders);
            object o = l.Create(template.Content);
            FrameworkElement fe = o as FrameworkElement;
            if (fe != null)
            {
                fe.nameScope = l.names;
                foreach (Timeline t in l.timelines) t.NameScope = fe;
            }
            return o as DependencyObject;
        }

        readonly List<Timeline> timelines = new List<Timeline>();

        object Create(XElement e)
        {
            Type t = ResolveType(e.Name);
            if (t == null) throw new InvalidOperationException("XAML: unknown element " + e.Name);
            if (typeof(FrameworkTemplate).IsAssignableFrom(t))
            {
                FrameworkTemplate ft = (FrameworkTemplate)Activator.CreateInstance(t);
                ft.Content = e.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains("."));
                ft.Loader = this;
                return ft;
            }
            // A value written as text: <Color x:Key="k">#FF000000</Color>, <system:Double>20</system:Double>.
            if (!e.HasElements && e.Value.Trim().Length > 0 && !typeof(DependencyObject).IsAssignableFrom(t) || t == typeof(FontFamily) || t == typeof(Color))
            {
                return ConvertValue(t, e.Value.Trim());
            }
            object o = Activator.CreateInstance(t);
            if (o is Timeline)
            {
                timelines.Add((Timeline)o);
                ((Timeline)o).NameScope = scopeRoot;
            }
            Fill(o, e);
            return o;
        }

        void Fill(object o, XElement e)
        {
            bool holds = o is FrameworkElement || o is Application;
            if (holds) holders.Add(o);
            try
            {
                // Resources first, so that the element's own attributes and children can use them.
                foreach (XElement pe in e.Elements().Where(c => c.Name.LocalName.EndsWith(".Resources")))
                {
                    ResourceDictionary rd = o is Application ? ((Application)o).Resources : ((FrameworkElement)o).Resources;
                    foreach (XElement r in pe.Elements())
                    {
                        object v = Create(r);
                        string key = (string)r.Attribute(X + "Key") ?? (string)r.Attribute(X + "Name");
                        // A style with no key is stored under its target type's full name, but
                        // this loader applies a style only through a Style attribute, unlike
                        // Silverlight, which applies such implicit styles to every element of that
                        // type.
                        if (key == null && v is Style) key = ((Style)v).TargetType.FullName;
                        rd[key] = v;
                    }
                }
                HashSet<string> given = new HashSet<string>(e.Attributes().Select(a => a.Name.LocalName));
                foreach (XAttribute a in e.Attributes()) SetAttribute(o, a, given);
                foreach (XNode n in e.Nodes())
                {
                    XElement c = n as XElement;
                    if (c == null)
                    {
                        XText txt = n as XText;
                        if (txt != null && txt.Value.Trim().Length > 0) SetText(o, txt.Value.Trim());
                        continue;
                    }
                    if (c.Name.LocalName.EndsWith(".Resources")) continue;
                    if (c.Name.LocalName.Contains(".")) SetPropertyElement(o, c);
                    else AddContent(o, Create(c));
                }
            }
            finally
            {
                if (holds) holders.RemoveAt(holders.Count - 1);
            }
        }

        void SetAttribute(object o, XAttribute a, HashSet<string> given)
        {
            if (a.IsNamespaceDeclaration) return;
            string local = a.Name.LocalName;
            if (a.Name.Namespace == X)
            {
                if (local == "Name") Register(o, a.Value);
                return;
            }
            if (a.Name.Namespace != XNamespace.None && !a.Name.NamespaceName.StartsWith("clr-namespace:")) return;
            if (local == "Name" && a.Name.Namespace == XNamespace.None) { Register(o, a.Value); return; }
            if (local.Contains("."))
            {
                SetAttached(o, a.Name.Namespace == XNamespace.None ? Presentation : a.Name.Namespace, local, a.Value);
                return;
            }
            Type t = o.GetType();
            EventInfo ev = t.GetEvent(local);
            if (ev != null) { Hook(o, ev, a.Value); return; }
            PropertyInfo p = Property(t, local);
            if (p == null)
            {
                // An attribute that names no property or event is skipped silently unless its
                // value names a handler on the code-behind; Silverlight's parser fails on an
                // unknown attribute.
                if (HandlerMethod(a.Value) != null) throw new InvalidOperationException("XAML: " + t.Name + " has no event " + local);
                return;
            }
            if (local == "Style")
            {
                Style st = (Style)Value(o, p, a.Value);
                p.SetValue(o, st);
                ApplyStyle(o, st, given);
                return;
            }
            SetValue(o, p, a.Value);
        }

        void SetValue(object o, PropertyInfo p, string text)
        {
            if (text.StartsWith("{Binding"))
            {
                FrameworkElement fe = o as FrameworkElement;
                if (fe == null) return;
                string path = text.Substring(8).TrimEnd('}').Trim();
                // Only the path is kept: settings after the first comma, such as Mode or
                // Converter, are dropped, and ApplyBindings reads the value once with no later
                // updates from the source, unlike Silverlight's Binding.
                path = path.Split(',')[0].Trim();
                if (path.StartsWith("Path=")) path = path.Substring(5);
                if (fe.bindings == null) fe.bindings = new List<KeyValuePair<PropertyInfo, string>>();
                fe.bindings.Add(new KeyValuePair<PropertyInfo, string>(p, path));
                return;
            }
            if (!p.CanWrite) return;
            p.SetValue(o, Value(o, p, text));
        }

        object Value(object o, PropertyInfo p, string text)
        {
            if (text.StartsWith("{StaticResource")) return ConvertValue(p.PropertyType, FindResource(text.Substring(15).TrimEnd('}').Trim()));
            if (text == "{x:Null}") return null;
            // Gives the element's own current value of that property; Silverlight takes it from
            // the matching property of the control the template is applied to.
            if (text.StartsWith("{TemplateBinding")) return p.GetValue(o);
            return ConvertValue(p.PropertyType, text);
        }

        object FindResource(string key)
        {
            for (int i = holders.Count - 1; i >= 0; i--)
            {
                ResourceDictionary rd = holders[i] is Application ? ((Application)holders[i]).Resources : ((FrameworkElement)holders[i]).Resources;
                if (rd.Contains(key)) return rd[key];
            }
            if (Application.Current != null && Application.Current.Resources.Contains(key)) return Application.Current.Resources[key];
            throw new InvalidOperationException("XAML: no resource '" + key + "'.");
        }

        static void ApplyStyle(object o, Style st, HashSet<string> given)
        {
            if (st == null) return;
            if (st.BasedOn != null) ApplyStyle(o, st.BasedOn, given);
            foreach (Setter s in st.Setters)
            {
                if (given.Contains(s.Property)) continue;
                PropertyInfo p = Property(o.GetType(), s.Property);
                if (p != null && p.CanWrite) p.SetValue(o, ConvertValue(p.PropertyType, s.Value));
            }
        }

        void Register(object o, string name)
        {
            FrameworkElement fe = o as FrameworkElement;
            if (fe != null) fe.Name = name;
            names[name] = o;
        }

        void SetAttached(object o, XNamespace ns, string local, string text)
        {
            int dot = local.IndexOf('.');
            Type owner = ResolveType(ns + local.Substring(0, dot));
            if (owner == null) return;
            MethodInfo set = owner.GetMethod("Set" + local.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
            if (set == null || set.GetParameters().Length != 2 || !set.GetParameters()[0].ParameterType.IsInstanceOfType(o)) return;
            Type vt = set.GetParameters()[1].ParameterType;
            object v = text.StartsWith("{StaticResource") ? ConvertValue(vt, FindResource(text.Substring(15).TrimEnd('}').Trim())) : ConvertValue(vt, text);
            set.Invoke(null, new[] { o, v });
        }

        void SetPropertyElement(object o, XElement c)
        {
            string local = c.Name.LocalName;
            int dot = local.IndexOf('.');
            string prop = local.Substring(dot + 1);
            PropertyInfo p = Property(o.GetType(), prop);
            if (p == null)
            {
                // An attached property written as an element: <Grid.Row>1</Grid.Row> is not used; owner setters only.
                Type owner = ResolveType(c.Name.Namespace + local.Substring(0, dot));
                MethodInfo set = owner == null ? null : owner.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static);
                if (set != null && c.HasElements) set.Invoke(null, new[] { o, Create(c.Elements().First()) });
                return;
            }
            object cur = p.GetValue(o);
            IList list = cur as IList;
            if (list != null && !(p.CanWrite && c.Elements().Count() == 1 && p.PropertyType.IsInstanceOfType(PeekType(c.Elements().First()))))
            {
                foreach (XElement item in c.Elements()) list.Add(Create(item));
                return;
            }
            if (!c.HasElements)
            {
                SetValue(o, p, c.Value.Trim());
                return;
            }
            p.SetValue(o, ConvertValue(p.PropertyType, Create(c.Elements().First())));
        }

        object PeekType(XElement e)
        {
            Type t = ResolveType(e.Name);
            return t != null && typeof(IList).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;
        }

        static void AddContent(object o, object child)
        {
            if (o is ResourceDictionary) return;
            if (o is Style && child is Setter) { ((Style)o).Setters.Add((Setter)child); return; }
            PropertyInfo p = ContentProperty(o.GetType());
            if (p == null) throw new InvalidOperationException("XAML: " + o.GetType().Name + " takes no content.");
            object cur = p.GetValue(o);
            if (cur is IList && !(child is IList)) ((IList)cur).Add(child);
            else p.SetValue(o, ConvertValue(p.PropertyType, child));
        }

        static void SetText(object o, string text)
        {
            TextBlock tb = o as TextBlock;
            if (tb != null) { tb.Inlines.Add(new Run { Text = text }); return; }
            PropertyInfo p = ContentProperty(o.GetType());
            if (p != null && (p.PropertyType == typeof(object) || p.PropertyType == typeof(string))) { p.SetValue(o, text); return; }
            p = Property(o.GetType(), "Text");
            if (p != null) p.SetValue(o, text);
        }

        static PropertyInfo ContentProperty(Type t)
        {
            ContentPropertyAttribute cp = t.GetCustomAttribute<ContentPropertyAttribute>(true);
            return cp == null ? null : Property(t, cp.Name);
        }

        // The most derived property of that name (a control may hide its base's property with "new").
        static PropertyInfo Property(Type t, string name)
        {
            for (Type b = t; b != null; b = b.BaseType)
            {
                PropertyInfo p = b.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        MethodInfo HandlerMethod(string name)
        {
            if (component == null || name.Length == 0 || !(char.IsLetter(name[0]) || name[0] == '_') || name.Contains(" ")) return null;
            for (Type t = component.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 2);
                if (m != null) return m;
            }
            return null;
        }

        void Hook(object o, EventInfo ev, string handler)
        {
            MethodInfo m = HandlerMethod(handler);
            if (m == null) throw new InvalidOperationException("XAML: no handler " + handler + " on " + component.GetType().Name);
            ev.AddEventHandler(o, Delegate.CreateDelegate(ev.EventHandlerType, component, m));
        }

        public static IEnumerable<FrameworkElement> Descendants(FrameworkElement root)
        {
            yield return root;
            foreach (object c in root.LogicalChildren().ToList())
            {
                FrameworkElement fe = c as FrameworkElement;
                if (fe == null) continue;
                foreach (FrameworkElement d in Descendants(fe)) yield return d;
            }
        }

        // {Binding Path} of each element below, against the element's DataContext.
        public static void ApplyBindings(FrameworkElement root)
        {
            foreach (FrameworkElement fe in Descendants(root))
            {
                if (fe.bindings == null) continue;
                object source = fe.DataContext;
                if (source == null) continue;
                foreach (KeyValuePair<PropertyInfo, string> b in fe.bindings)
                {
                    object v = source;
                    foreach (string step in b.Value.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (v == null) break;
                        PropertyInfo p = v.GetType().GetProperty(step);
                        FieldInfo f = p == null ? v.GetType().GetField(step) : null;
                        v = p != null ? p.GetValue(v) : f != null ? f.GetValue(v) : null;
                    }
                    if (b.Key.CanWrite) b.Key.SetValue(fe, ConvertValue(b.Key.PropertyType, v));
                }
            }
        }

        public static object ConvertValue(Type t, object v)
        {
            if (v == null) return t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;
            if (t.IsInstanceOfType(v)) return v;
            Type u = Nullable.GetUnderlyingType(t);
            if (u != null) return ConvertValue(u, v);
            if (t == typeof(string)) return Convert.ToString(v, Inv);
            if (v is Uri) return ConvertValue(t, ((Uri)v).OriginalString);
            if (v is Color && typeof(Brush).IsAssignableFrom(t)) return new SolidColorBrush((Color)v);
            string s = v as string;
            if (s == null)
            {
                if (t.IsEnum) return Enum.ToObject(t, v);
                if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(t)) return Convert.ChangeType(v, t, Inv);
                return ConvertValue(t, Convert.ToString(v, Inv));
            }
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(double)) return s == "Auto" ? double.NaN : double.Parse(s, Inv);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(s, t, Inv);
            double[] n = null;
            if (t == typeof(Thickness) || t == typeof(CornerRadius) || t == typeof(Point) || t == typeof(Rect))
                n = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, Inv)).ToArray();
            if (t == typeof(Thickness)) return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            // Only the first number is used, for all four corners; Silverlight also accepts four
            // comma-separated radii.
            if (t == typeof(CornerRadius)) return new CornerRadius(n[0]);
            if (t == typeof(Point)) return new Point(n[0], n[1]);
            if (t == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
            if (t == typeof(GridLength))
            {
                if (s == "Auto") return GridLength.Auto;
                if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), Inv), GridUnitType.Star);
                return new GridLength(double.Parse(s, Inv));
            }
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (t == typeof(Duration)) return s == "Automatic" || s == "Forever" ? new Duration() : new Duration(TimeSpan.Parse(s, Inv));
            if (t == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(s, Inv));
            // Takes a count such as "3x" or Forever; a duration form such as "0:0:5", which
            // Silverlight also accepts, goes to double.Parse and throws.
            if (t == typeof(RepeatBehavior)) return s == "Forever" ? RepeatBehavior.Forever : new RepeatBehavior(double.Parse(s.TrimEnd('x'), Inv));
            if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (t == typeof(PropertyPath)) return new PropertyPath(s);
            // The text is looked up only as a name in the platform namespaces; a prefixed name
            // such as "local:MyControl" is not resolved through its prefix, as Silverlight does.
            if (t == typeof(Type)) return ResolveType(Presentation + s);
            if (t == typeof(InputScope))
            {
                InputScope scope = new InputScope();
                scope.Names.Add(new InputScopeName { NameValue = (InputScopeNameValue)Enum.Parse(typeof(InputScopeNameValue), s) });
                return scope;
            }
            if (t == typeof(TextDecorationCollection)) return s == "Underline" ? TextDecorations.Underline : null;
            if (t == typeof(object)) return s;
            object m = MediaConvert.FromString(t, s);
            if (m != null) return m;
            throw new NotSupportedException("XAML: cannot make a " + t.Name + " of '" + s + "'.");
        }

        static Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            string key = ns + "|" + name.LocalName;
            Type found;
            lock (typeCache) if (typeCache.TryGetValue(key, out found)) return found;
            List<string> spaces = new List<string>();
            if (ns.StartsWith("clr-namespace:"))
            {
                // The ";assembly=" part is dropped and every loaded assembly is searched, so a
                // type is found only once its assembly is loaded and the first match wins;
                // Silverlight loads the named assembly.
                string clr = ns.Substring(14).Split(';')[0];
                spaces.Add(clr);
                if (clr.StartsWith("System") || clr.StartsWith("Microsoft.Phone")) spaces.AddRange(PlatformNamespaces);
            }
            else if (ns == Presentation.NamespaceName || ns.Length == 0) spaces.AddRange(PlatformNamespaces);
            foreach (string space in spaces)
            {
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    found = asm.GetType(space + "." + name.LocalName);
                    if (found != null) break;
                }
                if (found != null) break;
            }
            lock (typeCache) typeCache[key] = found;
            return found;
        }
    }
}
