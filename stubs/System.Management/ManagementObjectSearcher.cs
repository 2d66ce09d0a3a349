// Stand-in for WMI's System.Management (Mono does not implement it): holds only what the AC30
// Scope calls, and answers Win32_NetworkAdapterConfiguration from this machine's own interfaces.
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Runs a WQL query of the form "SELECT ... FROM Win32_NetworkAdapterConfiguration
    /// [WHERE Property='value']". Every row holds all the properties the stand-in knows; the
    /// WHERE clause keeps the rows whose property reads as the value. A component, as WMI's own
    /// searcher is, so that its callers can dispose it.
    /// </summary>
    public class ManagementObjectSearcher : ComponentModel.Component
    {
        private static readonly Regex queryPattern = new Regex(
            @"^\s*SELECT\s+.+?\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<property>\w+)\s*=\s*'(?<value>[^']*)')?\s*$",
            RegexOptions.IgnoreCase);

        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match match = queryPattern.Match(queryString);
            if (!match.Success)
            {
                throw new ArgumentException("Unsupported query: " + queryString);
            }
            if (!string.Equals(match.Groups["class"].Value, NetworkAdapterConfiguration.ClassName, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("The WMI stand-in only knows " + NetworkAdapterConfiguration.ClassName);
            }

            var rows = NetworkAdapterConfiguration.GetRows();
            if (match.Groups["property"].Success)
            {
                string property = match.Groups["property"].Value;
                string value = match.Groups["value"].Value;
                rows = rows.Where(row => string.Equals(Convert.ToString(row[property]), value, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            return new ManagementObjectCollection(rows);
        }
    }
}
