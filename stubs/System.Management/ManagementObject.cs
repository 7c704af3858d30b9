// Stand-in for Windows WMI (System.Management): one row of a query's answer.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject
    {
        internal readonly Dictionary<string, object> Properties =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        // A property that the query did not select throws KeyNotFoundException.
        public object this[string propertyName] => Properties[propertyName];
    }
}
