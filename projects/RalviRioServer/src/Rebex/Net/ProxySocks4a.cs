/*
 * Selects the SOCKS 4A path of the shared SOCKS 4 logic by passing true to the base.
 */
namespace Rebex.Net
{
	internal class ProxySocks4a : ProxySocks4Base
	{
		public ProxySocks4a()
			: base(true)
		{
		}
	}
}
