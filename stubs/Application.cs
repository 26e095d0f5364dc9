// Stand-in for the WPF Application class (PresentationFramework, which Mono does not have): only
// Current and the resources that the host fills and TryFindResource reads.
using System.Collections;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public IDictionary Resources { get; } = new Hashtable();

        public Application()
        {
            Current = this;
        }

        public object TryFindResource(object key)
        {
            return Resources[key];
        }
    }
}
