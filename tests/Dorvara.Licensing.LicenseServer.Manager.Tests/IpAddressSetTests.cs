/*
 * Checks IpAddressSet.IsAllowed(whiteList, blackList, address, product). An empty white list
 * admits any address. A white-list entry can be a mask with "*" parts, or a range "first - last"
 * with an optional product name. A black-list hit refuses an address the white list admits.
 */
using Xunit;

namespace Dorvara.Licensing.LicenseServer.Manager.Tests
{
	public class IpAddressSetTests
	{
		private static readonly string[] None = new string[0];

		[Fact]
		public void EmptyWhiteListAllows()
		{
			Assert.True(IpAddressSet.IsAllowed(None, None, "10.1.1.5", "proj.a"));
		}

		[Fact]
		public void MaskMatchesWildcardParts()
		{
			Assert.True(IpAddressSet.IsAllowed(new[] { "10.1.*.*" }, None, "10.1.2.3", "proj.a"));
			Assert.False(IpAddressSet.IsAllowed(new[] { "10.1.*.*" }, None, "10.2.2.3", "proj.a"));
		}

		[Fact]
		public void RangeMatchesAddressesWithinAndItsProductOnly()
		{
			Assert.True(IpAddressSet.IsAllowed(new[] { "10.0.0.1 - 10.0.0.9" }, None, "10.0.0.5", "proj.b"));
			Assert.False(IpAddressSet.IsAllowed(new[] { "10.0.0.1 - 10.0.0.9" }, None, "10.0.0.10", "proj.b"));
			Assert.True(IpAddressSet.IsAllowed(new[] { "10.0.5.0 - 10.1.2.255" }, None, "10.0.9.1", "proj.b"));
			// The dash may have no spaces around it, and the trailing name limits the range to
			// proj.a.
			Assert.True(IpAddressSet.IsAllowed(new[] { "10.0.0.1-10.0.0.9 proj.a" }, None, "10.0.0.5", "proj.a"));
			Assert.False(IpAddressSet.IsAllowed(new[] { "10.0.0.1-10.0.0.9 proj.a" }, None, "10.0.0.5", "proj.b"));
		}

		[Fact]
		public void BlackListWins()
		{
			Assert.False(IpAddressSet.IsAllowed(new[] { "10.*.*.*" }, new[] { "10.0.0.5" }, "10.0.0.5", "proj.a"));
			Assert.True(IpAddressSet.IsAllowed(new[] { "10.*.*.*" }, new[] { "10.0.0.5" }, "10.0.0.6", "proj.a"));
		}
	}
}
