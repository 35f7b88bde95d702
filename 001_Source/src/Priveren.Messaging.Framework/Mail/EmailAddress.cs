namespace Priveren.Messaging.Framework.Mail
{
	/// <summary>
	/// An email address as parsed from a header: display name, local part, host delimiter and domain.
	/// </summary>
	public class EmailAddress
	{
		/// <summary>
		/// Characters that make a display name need quotes (RFC 5322 specials, the dot excepted as the parser allows it).
		/// </summary>
		private static readonly char[] Specials = { '(', ')', '<', '>', '[', ']', ':', ';', '@', '\\', ',', '"' };

		private string displayName;
		private string localPart;
		private char hostDelimiter;
		private string domain;

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailAddress"/> class, filled by <see cref="SetValues"/>.
		/// </summary>
		public EmailAddress()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailAddress"/> class.
		/// </summary>
		/// <param name="displayName">The display name.</param>
		/// <param name="localPart">The local part.</param>
		/// <param name="hostDelimiter">The host delimiter, (char)0 when there is no domain.</param>
		/// <param name="domain">The domain.</param>
		public EmailAddress(string displayName, string localPart, char hostDelimiter, string domain)
		{
			// Null is passed for the parse-only arrays, which SetValues does not keep.
			SetValues(displayName, localPart, hostDelimiter, domain, null, null);
		}

		/// <summary>
		/// Sets the parsed values.
		/// </summary>
		/// <param name="displayName">The display name.</param>
		/// <param name="localPart">The local part.</param>
		/// <param name="hostDelimiter">The host delimiter used, (char)0 when there is no domain.</param>
		/// <param name="domain">The domain.</param>
		/// <param name="hostDelimiters">The host delimiters of the parse (not needed once parsed).</param>
		/// <param name="separatorCharacters">The separator characters of the parse (not needed once parsed).</param>
		public void SetValues(string displayName, string localPart, char hostDelimiter, string domain,
			char[] hostDelimiters, char[] separatorCharacters)
		{
			this.displayName = displayName;
			this.localPart = localPart;
			this.hostDelimiter = hostDelimiter;
			this.domain = domain;
		}

		/// <summary>
		/// Renders the address as display name &lt;local@domain&gt;, the name quoted when it holds specials,
		/// leaving out what was not parsed.
		/// </summary>
		/// <returns>The address, empty when nothing was parsed.</returns>
		public override string ToString()
		{
			// A host delimiter of (char)0 means no domain was parsed, so no delimiter is written;
			// "a", '@', "b" gives "a@b", and "a", (char)0, "" gives "a".
			string address = localPart + (hostDelimiter == (char)0 ? string.Empty : hostDelimiter.ToString()) + domain;
			if (string.IsNullOrEmpty(displayName))
			{
				return address;
			}

			string name = displayName;
			if (name.IndexOfAny(Specials) >= 0)
			{
				// Backslashes are escaped before quotes so the backslash added for a quote is not
				// doubled again; a"b becomes "a\"b" inside the quotes.
				name = "\"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			}

			// When only a display name was parsed, the name is returned without empty angle
			// brackets.
			if (address.Length == 0)
			{
				return name;
			}

			return name + " <" + address + ">";
		}
	}
}
