// Stand-in of Silverlight's Application (System.Windows, System.Windows.Resources): the app object, its resources,
// the content embedded in the app assembly, and LoadComponent for the generated InitializeComponent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class StartupEventArgs : EventArgs { }

    public class Application
    {
        static Application current;
        ResourceDictionary resources = new ResourceDictionary();
        readonly List<object> lifetimeObjects = new List<object>();

        public Application() { current = this; }

        public static Application Current { get { return current; } }
        public ResourceDictionary Resources { get { return resources; } set { resources = value; } }
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get { return lifetimeObjects; } }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        /// <summary>
        /// No code in this stub raises Startup or Exit, unlike Silverlight, which raises them as
        /// the app starts and shuts down.
        /// </summary>
        public event StartupEventHandler Startup;
        public event EventHandler Exit;

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            if (UnhandledException != null) UnhandledException(this, e);
        }

        internal static Assembly AppAssembly { get { return current == null ? Assembly.GetEntryAssembly() : current.GetType().Assembly; } }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            int c = path.IndexOf(";component/", StringComparison.Ordinal);
            if (c >= 0) path = path.Substring(c + ";component/".Length);
            Xaml.XamlLoader.Load(component, component.GetType().Assembly, path);
        }

        // Content built into the app assembly: "/master.xml", "charts/jquery.js", "/torroFen;component/x.png".
        public static Resources.StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            // Only resources embedded in the assembly are looked up here, matched by name without
            // regard to case, and ContentType is always null. The phone also reads files built as
            // content into the app package.
            Stream s = OpenEmbedded(AppAssembly, uriResource.OriginalString);
            return s == null ? null : new Resources.StreamResourceInfo(s, null);
        }

        internal static Stream OpenEmbedded(Assembly asm, string path)
        {
            int c = path.IndexOf(";component/", StringComparison.Ordinal);
            if (c >= 0) path = path.Substring(c + ";component/".Length);
            path = path.Replace('\\', '/').TrimStart('/');
            int q = path.IndexOf('?');
            if (q >= 0) path = path.Substring(0, q);
            foreach (string name in asm.GetManifestResourceNames())
            {
                if (string.Equals(name, path, StringComparison.OrdinalIgnoreCase)) return asm.GetManifestResourceStream(name);
            }
            return null;
        }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}
