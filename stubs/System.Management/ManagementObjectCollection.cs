// Stand-in for Windows WMI (System.Management): the rows that ManagementObjectSearcher.Get
// returns.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectCollection : IEnumerable
    {
        internal readonly List<ManagementObject> Rows = new List<ManagementObject>();

        public IEnumerator GetEnumerator() => Rows.GetEnumerator();
    }
}
