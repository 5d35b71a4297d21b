/*
 * Decides whether an IPv4 address may use a product, given allow and deny lists of text entries.
 * CreateSet parses each entry into a range, a mask with wildcards, or one or more literal
 * addresses found through DNS, optionally tied to a product name. IsAllowed parses the tested
 * address once into four octets and asks each set whether it includes it; an empty allow list
 * admits everything not denied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Dorvara.Licensing.LicenseServer
{
	public static class IpAddressSet
	{
		#region Consts
		const string WildcardText               = "*";

		/// <summary>
		/// Stands for * in parsed octets; real octets are 0 to 255, so -1 cannot collide with one.
		/// </summary>
		const int Wildcard                      = -1;

		const string OptionalProductNamePattern = @"(?:\s+([\w\.]+))?";

		const string IpAddressPattern           = @"(\d{1,3})\." +
		                                          @"(\d{1,3})\." +
		                                          @"(\d{1,3})\." +
		                                          @"(\d{1,3})";

		const string SingleIpAddressPattern     = "^" + IpAddressPattern + "$";

		/// <summary>
		/// Groups 1 and 6 capture the low and high addresses, 2–5 and 7–10 their octets, and 11 the
		/// optional product name, so Groups.Count is 12.
		/// </summary>
		const string IpAddressRangeAndProductPattern = "^(" + IpAddressPattern + @")\s*\-\s*(" + IpAddressPattern + ")" + OptionalProductNamePattern + "$";

		const string MaskPattern                =     @"(\d{1,3}|\" + WildcardText + @")\." +
		                                              @"(\d{1,3}|\" + WildcardText + @")\." +
		                                              @"(\d{1,3}|\" + WildcardText + @")\." +
		                                              @"(\d{1,3}|\" + WildcardText + @")";

		const string MaskAndProductPattern      = "^" + MaskPattern + OptionalProductNamePattern + "$";
		#endregion
		#region Classes

		abstract class Set
		{
			public abstract bool   Includes(string ipAddress, int[] parts, string productName);

			public             string ProductName { get; set; }

			protected bool MatchesProductName(string productName)
			{
				// A set without a product name matches every product; otherwise the names must be
				// equal, case-sensitively.
				return string.IsNullOrEmpty(ProductName) || ProductName == productName;
			}
		}

		class SingleName : Set
		{
			public override bool Includes(string ipAddress, int[] parts, string productName)
			{
				return ipAddress == Address && MatchesProductName(productName);
			}
			
			public string Address { get; set; }
		}

		class Mask : Set
		{
			public          Mask(params int[] parts)   { Parts = parts; }
			public int[]          Parts { get; }

			public override bool Includes(string ipAddress, int[] parts, string productName)
			{
				return MatchesProductName(productName) &&
				       parts != null                   &&
				       Parts.Zip(parts, (expected, actual) => expected == Wildcard || expected == actual).All(b => b);
			}
		}

		class Range : Set
		{
			public int[] PartsLow { get; set; }
			public int[] PartsHigh { get; set; }

			public override bool Includes(string ipAddress, int[] parts, string productName)
			{
				return 
					MatchesProductName(productName) && 
					parts != null &&
					Number(PartsLow) <= Number(parts) &&
					Number(parts) <= Number(PartsHigh);
			}

			static long Number(int[] parts)
			{
				return parts.Aggregate(0L, (number, part) => number * 256 + part);
			}
		}

		#endregion

		public static bool IsAllowed(IEnumerable<string> textWhiteList, IEnumerable<string> textBlackList, string testIpAddress, string productName)
		{
			testIpAddress = testIpAddress.Trim();
			var parts = ParseIpAddress(testIpAddress, SingleIpAddressPattern, out _);

			var whiteList = textWhiteList.SelectMany(CreateSet).Where(s => s != null).ToArray();
			var blackList = textBlackList.SelectMany(CreateSet).Where(s => s != null).ToArray();

			// A null parts array, from tested text that is not a dotted quad, lets only literal
			// addresses match, by string equality.
			return(!whiteList.Any() || whiteList.Any(set => set.Includes(testIpAddress, parts, productName))) &&
			      !blackList.Any(set => set.Includes(testIpAddress, parts, productName));
		}

		static int[] ParseIpAddress(string text, string pattern, out string productName)
		{
			var match = Regex.Match(text, pattern);
			productName = null;
			if( !match.Success )
				return null;

			// Only the mask pattern has a fifth group; with the single-address pattern productName
			// stays null, and an unmatched optional group gives an empty string, which sets also
			// treat as any product.
			if (match.Groups.Count >= 6)
				productName = match.Groups[5].Value;

			var parts = new int[4];
			for (var i = 1; i <= 4; ++i)
				if ((match.Groups[i].Value) == WildcardText)
					parts[i-1] = Wildcard;
				else
				{
					var val = int.Parse(match.Groups[i].Value);
					// An octet of 256 or more rejects the whole address; the regex already limits
					// each octet to three digits.
					if (val >= 256)
						return null;
					parts[i-1] = val;
				}

			return parts;
		}

		static Set[] CreateSet(string text)
		{
			text                = text.Trim();

			var rangeMatcher    = Regex.Match(text, IpAddressRangeAndProductPattern);
			if (rangeMatcher.Success)
			{
				var partsLow = ParseIpAddress(rangeMatcher.Groups[1].Value, SingleIpAddressPattern, out _);
				var partsHigh = ParseIpAddress(rangeMatcher.Groups[6].Value, SingleIpAddressPattern, out _);
				if (partsLow == null || partsHigh == null)
					return new Set[0];

				// Group 11 always exists in this pattern and is empty when no product name
				// follows, so the range then applies to every product.
				return new Set[] { new Range { PartsLow = partsLow, PartsHigh = partsHigh, ProductName = (rangeMatcher.Groups.Count == 12) ? rangeMatcher.Groups[11].Value :  null } };
			}

			var maskParts       = ParseIpAddress(text, MaskAndProductPattern, out var productName);
			if (maskParts != null)
				return new Set[] { new Mask(maskParts) { ProductName = productName } };

			// Text that is neither a range nor a mask becomes one literal set per DNS address;
			// productName is null here because the failed mask parse reset it.
			IPHostEntry entry;

			try
			{
				entry         = Dns.GetHostEntry(text);
			}
			catch
			{
				// If the lookup throws, the text itself is kept as a literal address.
				return new Set[] { new SingleName { Address = text, ProductName = productName } };
			}

			return entry.AddressList.Select(ip => new SingleName { Address = ip.ToString(), ProductName = productName }).Cast<Set>().ToArray();
		}
	}
}
