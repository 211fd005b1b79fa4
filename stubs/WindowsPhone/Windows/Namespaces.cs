// Stand-in of Silverlight namespaces that the app's files name in using lines only (System.Windows.Ink, .Interop,
// .Automation, .Automation.Peers): one plain type each, so that the namespaces exist.
namespace System.Windows.Ink
{
    public class Stroke { }
}

namespace System.Windows.Interop
{
    public class SilverlightHost { }
}

namespace System.Windows.Automation
{
    public static class AutomationProperties { }
}

namespace System.Windows.Automation.Peers
{
    public class AutomationPeer { }
}
