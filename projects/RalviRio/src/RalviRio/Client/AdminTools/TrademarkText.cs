using System.Collections.Generic;
using System.Text;

namespace RalviRio.Client.AdminTools
{
    /// <summary>
    /// The trademark notice of the profiles page: the products the connectors name belong to their owners.
    /// </summary>
    internal static class TrademarkText
    {
        public static string BuildTrademarks()
        {
            var names = new SortedSet<string>();
            foreach (Connector connector in ConnectorRegistry.List)
                names.Add(connector.GetDisplayName());
            var sb = new StringBuilder();
            sb.AppendLine("The following names are trademarks or registered trademarks of their respective owners:");
            sb.AppendLine();
            foreach (string name in names)
                sb.AppendLine(name);
            return sb.ToString();
        }
    }
}
