using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Priveren.Messaging.Framework.TransferEncoding;

namespace Priveren.Messaging.Framework.Mail
{
	public static class EmailParser
	{
		#region Address Parsing
		/// <summary>
		/// Parses the specified address list with a more complete implementation than in the past.
		/// This supports all quoting rules and format rules as described in RFC 5322.
		/// This function does not accept multiple addresses without delimiting with commas.
		/// </summary>
		/// <param name="addressList">The email address list.</param>
		/// <param name="tryParse">Whether to try to parse.</param>
		/// <param name="separatorCharacters">The excluded chars.</param>
		/// <param name="hostDelimiters">The host delimiters.</param>
		/// <returns>The email address list.</returns>
		public static EmailAddressCollection ParseAddressList(string addressList, bool tryParse, 
			char[] separatorCharacters, char[] hostDelimiters)
		{
			if (addressList == null)
			{
				if (tryParse)
				{
					return null;
				}
				
				throw new ArgumentNullException("addressList");
			}

			EmailAddressCollection emailAddresses = new EmailAddressCollection();

			// The list is parsed from its end. Each call stops on the separator before its
			// address, and the loop's i-- steps over it.
			for (int i = addressList.Length - 1; i >= 0; i--)
			{
				EmailAddress parsedAddress = ParseFullAddress(addressList, ref i, true, tryParse, separatorCharacters, hostDelimiters);
				if (parsedAddress == null)
				{
					// Reached only with tryParse, because otherwise failures throw. One bad entry
					// discards the whole list.
					return null;
				}

				if (!string.IsNullOrEmpty(parsedAddress.ToString()))
				{
					// Inserting at 0 restores source order, since addresses are found last to
					// first. Entries whose string form is empty are dropped.
					emailAddresses.Insert(0, parsedAddress);
				}
			}

			return emailAddresses;
		}

		/// <summary>
		/// Parses the full email "From:" name and the email address.
		/// </summary>
		/// <param name="email">
		/// The email address.
		/// </param>
		/// <param name="tryParse">
		/// if set to <c>true</c> [try parse].
		/// </param>
		/// <returns>
		/// The email address.
		/// </returns>
		public static EmailAddress ParseFullAddress(string email, bool tryParse, char[] hostDelimiters)
		{
			if (email == null)
			{
				if (tryParse)
				{
					return null;
				}

				throw new ArgumentNullException("email");
			}

			// Set the index to the last index of the from line as we are parsing in reverse.
			int index = email.Length - 1;
			// Passing false for multiple addresses, with no separators, means the whole string
			// must be one address. The display name reads to the start, and nothing may be left
			// before it.
			return ParseFullAddress(email, ref index, false, tryParse, null, hostDelimiters);
		}

		/// <summary>
		/// Parses the email part.
		/// all quoting like in the parts is included as the address might need to be relayed back.
		/// So this is a parser which adheres to the RFC5322 and adheres also to what the SMTP server returns.
		/// </summary>
		/// <param name="email">The email address.</param>
		/// <param name="currentIndex">Index of the current character.</param>
		/// <param name="tryParse">
		/// if set to <c>true</c> [try parse].
		/// </param>
		/// <param name="hostDelimiters">The host delimiters.</param>
		/// <param name="localPart">The local part.</param>
		/// <param name="hostDelimiterUsed">The host delimiter used.</param>
		/// <param name="domainPart">The domain part.</param>
		public static void ParseEmailPart(string email, ref int currentIndex, bool tryParse, 
			char[] hostDelimiters, out string localPart, out char hostDelimiterUsed, out string domainPart)
		{
			// Set the output parameters to the defaults.
			localPart = null;
			// Out parameters must be assigned on every path, including the early tryParse returns
			// below.
			hostDelimiterUsed = (char)0;
			domainPart = null;

			// Read backwards until we read all white space and/or optional characters.
			ReverseReadCfws(email, ref currentIndex);

			// Check if the whole thing is empty which is allowed.			
			if (currentIndex < 0)
			{
				// The parse was not successful, so return the error.
				if (tryParse)
				{
					// With tryParse, an empty or all-white-space input leaves the outputs at null,
					// 0 and null.
					return;
				}

				ThrowFormatException();
			}

			// Verify if there is potential separator character read.
			// We do this to afterwards detect if the email is enclosed
			// in double quotes "" i.e. "Bob@place.com".
			if (email[currentIndex] == ';')
			{
				// Move back one character (we know ';' is one character so we dont need to loop to account for optional CFWS/QP).
				currentIndex--;
			}

			// Read backwards until we read all white space and/or optional characters.
			ReverseReadCfws(email, ref currentIndex);

			// Read the end grouping character if any.
			bool isEnclosedInLessAndGreaterThan = false;
			if (email[currentIndex] == '>')
			{
				isEnclosedInLessAndGreaterThan = true;
				currentIndex--;
			}

			// Read backwards until we read all white space and/or optional characters.
			ReverseReadCfws(email, ref currentIndex);

			// First check if there is a less than character and forget parsing the rest if this is the case.
			if (isEnclosedInLessAndGreaterThan && email[currentIndex] == '<')
			{
				// "<>" is an empty address. Both parts are empty strings, not null, and the index
				// ends before the '<'.
				domainPart = string.Empty;
				localPart = string.Empty;

				currentIndex--;
				return;
			}

			// Keep a pointer to where we are currently, for resetting if something is wrong.
			int domainPointer = currentIndex;

			// Try to read the host/domain part.
			domainPart = ParseDomainPart(email, ref currentIndex, true, hostDelimiters);

			hostDelimiterUsed = (char)0;
			// Contains must not get a null list, so hostDelimiters is required by this method.
			if (currentIndex < 0)
			{
				// Nothing to parse, so none is the domain.
				domainPart = string.Empty;
				// Rewinding lets the same text be read again as the local part.
				currentIndex = domainPointer;
			}
			else if (Contains(email[currentIndex], hostDelimiters))
			{
				// We found a valid host.
				hostDelimiterUsed = email[currentIndex];
				currentIndex--;
			}
			else
			{
				// There is no host.
				domainPart = string.Empty;
				// The text just read had no host delimiter before it, so it is not a domain. For
				// <bob> the local part is bob and the domain is empty.
				currentIndex = domainPointer;
			}
			
			// Parse the local (i.e. the @local to the host).
			localPart = ParseLocalPart(email, ref currentIndex, tryParse, hostDelimiters);
			
			// An empty local part fails even when a domain was found. With tryParse all outputs
			// return to null, so the caller never sees a partial address.
			if (string.IsNullOrEmpty(localPart))
			{
				if (tryParse)
				{
					localPart = null;
					hostDelimiterUsed = (char)0;
					domainPart = null;
					return;
				}

				ThrowFormatException();
			}

			// Read backwards until we read all white space and/or optional characters.
			ReverseReadCfws(email, ref currentIndex);

			// When a '>' ended the address, a '<' must come before the local part. The index is
			// left just before it.
			if (isEnclosedInLessAndGreaterThan)
			{
				// The character before has to be a less than "<" character.
				if (email[currentIndex] != '<')
				{
					// The parse was not successful, so return the error.
					if (tryParse)
					{
						localPart = null;
						hostDelimiterUsed = (char)0;
						domainPart = null;
						return;
					}

					ThrowFormatException();
					return;
				}
				
				currentIndex--;
				// We dont have to check for optional chars because we just need to detect the start
				// at the first character
			}
		}

		/// <summary>
		/// Parses the full email "From:" name and the email address in reverse.
		/// CFWS characters, QP characters and white space are removed when parsing.
		/// This also removes things in comments "()".
		/// </summary>
		/// <param name="email">The string to parse.</param>
		/// <param name="currentIndex">Index of the current character.</param>
		/// <param name="expectMultipleAddresses">If set to <c>true</c> it expects the last address as being multiple addresses.</param>
		/// <param name="tryParse">If set to <c>true</c> it will try to parse the email address and return the errors.</param>
		/// <param name="separatorCharacters">The separator characters.</param>
		/// <param name="hostDelimiters">The host delimiters.</param>
		/// <returns>
		/// The email address.
		/// </returns>
		private static EmailAddress ParseFullAddress(string email, ref int currentIndex, 
			bool expectMultipleAddresses, bool tryParse, char[] separatorCharacters, char[] hostDelimiters)
		{
			// Below are the variables that are set from the parse of the email address part.
			string localPart = String.Empty;
			char hostDelimiterUsed = (char)0;
			string domainPart = String.Empty;

			// Values ParseEmailPart wrote before throwing stay in these variables, because out
			// parameters alias them. Display name parsing then resumes from wherever the index was
			// left, so a name-only entry such as "Bob Smith" still gives an address.
			try
			{
				ParseEmailPart(email, ref currentIndex, tryParse, hostDelimiters, out localPart, out hostDelimiterUsed, out domainPart);
			}
			catch
			{
				// The email address i.e. email@local was not found but there could still be a name.
				// i.e. "Bob Smith" and details are omitted. This could also throw because the email
				// address was not found.
			}

			// Read the displayed part of the email from now on if we are not at the end.
			// Test this with an encoded display name followed by a second address in the To: field.
			string displayName = ParseDisplayName(email, ref currentIndex, tryParse, separatorCharacters);

			// Check if we expect multiple addresses, this is for finding fully formatted header.
			// Some email addresses delimit multiple addresses with a space which is wrong, commas should be used.
			if (currentIndex >= 0)
			{
				// Characters left before the name are allowed only when several addresses are
				// expected and the character is a separator. The separator is left for the
				// caller's loop to step over.
				if (!expectMultipleAddresses || !Contains(email[currentIndex], separatorCharacters))
				{
					if (tryParse)
					{
						return null;
					}

					ThrowFormatException();
				}
			}

			// Save the address.
			EmailAddress emailAddress = new EmailAddress();
			emailAddress.SetValues(displayName, localPart, hostDelimiterUsed, domainPart, hostDelimiters, separatorCharacters);
			return emailAddress;
		}

		/// <summary>
		/// Parses the email display name.
		/// </summary>
		/// <param name="email">The string.</param>
		/// <param name="currentIndex">Index of the current character in the string.</param>
		/// <param name="tryParse">If set to <c>true</c> try to parse it and don't throw exceptions.</param>
		/// <param name="excludedChars">The excluded chars.</param>
		/// <returns>The part of the string in the current index (goes in reverse).</returns>
		public static string ParseDisplayName(string email, ref int currentIndex, bool tryParse, char[] excludedChars)
		{
			// The list of "pieces" of the display name.
			List<string> nameList = new List<string>();

			// Loop until we no longer have anything to read.
			while (currentIndex > -1)
			{
				// Keep a pointer of where the index was at the beginning when we first entered.
				int originalIndex = currentIndex;

				// Read past the cfws white space and characters.
				ReverseReadCfws(email, ref currentIndex);

				// If the index is negative nothing is there.
				if (currentIndex < 0)
				{
					break;
				}
				
				// If there was white space, then the char would have moved.
				if (currentIndex < originalIndex)
				{
					// Any skipped white space or comment becomes a single space piece. The final
					// Trim drops those at either end.
					nameList.Add(" ");
				}

				// Check the value of the current char.
				char ch = email[currentIndex];
				if (ch == '"')
				{
					// Is a quoted string, parse it.
					string quoted = ParseQuotedString(email, ref currentIndex, true);

					nameList.Add(quoted);
				}
				else if (ch == '.')
				{
					// A single dot is always allowed in the name.
					nameList.Add(ch.ToString());
					currentIndex--;
				}
				else
				{
					// Regular name, loop until we detect a quote or dot (or any other spacing character.
					originalIndex = currentIndex;
					// ReadAtomReverse stops only at an excluded character or the start of the
					// string, so spaces, quotes and dots to the left go into this piece. With a
					// null list, as from the public ParseFullAddress, it reads to the start.
					ReadAtomReverse(email, ref currentIndex, tryParse, excludedChars);

					// Nothing was read.
					if (currentIndex >= originalIndex || originalIndex < -1)
					{
						// An unchanged index means the current character is a separator. The name
						// ends there, and the caller checks that character.
						break;
					}

					nameList.Add(email.Substring(currentIndex + 1, originalIndex - currentIndex));
				}
			}

			// Join the list in the opposite direction, and trim it.
			nameList.Reverse();
			// The pieces were gathered right to left, which is why the list is reversed before
			// joining.
			return string.Join(string.Empty, nameList.ToArray()).Trim();
		}

		/// <summary>
		/// Parses the email local part in reverse, removes comments and white space.
		/// Quoted parts are included (i.e. "abc d9"@gmail.com included the entire thing).
		/// </summary>
		/// <param name="email">The string.</param>
		/// <param name="currentIndex">The current index in the string.</param>
		/// <param name="tryParse">
		/// if set to <c>true</c> [try parse].
		/// </param>
		/// <param name="excludedChars">The excluded chars.</param>
		/// <returns>
		/// The email part.
		/// </returns>
		public static string ParseLocalPart(string email, ref int currentIndex, bool tryParse, char[] excludedChars)
		{
			// Read past the optional tokens (white space and comments).
			ReverseReadCfwsStrict(email, ref currentIndex, tryParse);

			// Check if the entire thing was optional, this allows empty strings.
			if (currentIndex < 0)
			{
				return string.Empty;
			}

			// Check for a quote.
			if (email[currentIndex] == '"')
			{
				// Regular quote.
				return ParseQuotedStringStrict(email, ref currentIndex, false, tryParse);
			}

			// Is not a quoted string read every character until a space.
			return ParseDotAtom(email, ref currentIndex, tryParse, excludedChars);
		}

		/// <summary>
		/// Goes in reverse and reads the quoted string. Removes CFWS and QP characters.
		/// </summary>
		/// <param name="email">The string.</param>
		/// <param name="currentIndex">The current index in the string.</param>	
		/// <param name="tryParse">If set to <c>true</c> this never throws an exception.</param>
		/// <returns>The string that is read, empty when nothing is read.</returns>
		private static string ParseQuotedString(string email, ref int currentIndex, bool tryParse)
		{
			// Read past all the white space and comments.
			ReverseReadCfws(email, ref currentIndex);

			// Read the start quote if there is one, some parts that are not in a set of quoted string do not have them
			// for example: " test " <email@local>
			if (currentIndex >= 0 && email[currentIndex] == '"')
			{
				currentIndex--;
			}

			int start = -1;
			StringBuilder result = new StringBuilder(256);

			// Loop until something is not valid.
			while (currentIndex >= 0)
			{
				// Save the location before the fws is read.
				int fwsStart = currentIndex;

				// Read past the white space.
				ReverseReadFws(email, ref currentIndex);

				if (currentIndex < 0)
				{
					break;
				}

				if (currentIndex < fwsStart)
				{
					if (start > -1)
					{
						// start holds the rightmost index of a pending run of plain characters.
						// Because the scan runs backwards, the run begins just after the white
						// space. A run of white space of any length becomes one space, so " test "
						// keeps one space at each end.
						result.Insert(0, email.Substring(fwsStart + 1, start - fwsStart));						
						start = -1;
					}

					result.Insert(0, ' ');
				}

				// Read the character.
				char ch = email[currentIndex];
				if (ch == '"')
				{
					// We are at a quote, check for the escape character.
					if (!IsCharQuoted(email, currentIndex))
					{
						// Not a escaped quote so we are now done with the quote sringw.
						break;
					}

					// Skip the escaped quotes.
					if (start > -1)
					{
						result.Insert(0, email.Substring(currentIndex + 1, start - currentIndex));
						start = -1;
					}
					result.Insert(0, ch);
					// An escaped quote or character is added without its backslash, and the index
					// steps over both.
					currentIndex -= 2;
				}
				else if (IsCharQuoted(email, currentIndex))
				{
					// This is quoted character "\a", add the a.
					if (start > -1)
					{
						result.Insert(0, email.Substring(currentIndex + 1, start - currentIndex));
						start = -1;
					}
					result.Insert(0, ch);
					currentIndex -= 2;
				}
				else
				{
					// A regular character.
					if (start == -1)
					{
						start = currentIndex;
					}
					currentIndex--;
				}
			}

			if (start > -1)
			{
				if (currentIndex >= 0)
				{
					if (email[currentIndex] == '"')
					{
						// Now we are past the quote and move back one.
						string temp = email.Substring(currentIndex + 1, start - currentIndex);
						result.Insert(0, temp);
						currentIndex--;
					}
					else
					{
						string temp = email.Substring(currentIndex + 1, start - currentIndex+1);
						result.Insert(0, temp);
						
					}
				}
				else
				{
					string temp = email.Substring(0, start + 1);
					result.Insert(0, temp);
				}
			}
			
			// Return the string which was read.
			return result.ToString();
		}

		/// <summary>
		/// Parses the a "quoted" string in a more strict manner obeying the email RFC 5322.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="currentIndex">Index of the current.</param>
		/// <param name="allowHighOrderChars">if set to <c>true</c> allow high order chars.</param>
		/// <param name="tryParse">if set to <c>true</c> to try to parse this and ignore errors.</param>
		/// <returns>
		/// The parsed part of the string, a empty string if something else is here.
		/// </returns>
		private static string ParseQuotedStringStrict(string email, ref int currentIndex, bool allowHighOrderChars, bool tryParse)
		{
			// Read past all the white space and comments.
			ReverseReadCfwsStrict(email, ref currentIndex, tryParse);

			// Read the start quote if there is one, some parts that are not in a set of quoted string do not have them
			// for example: " test " <email@local>
			if (currentIndex >= 0 && email[currentIndex] == '"')
			{
				currentIndex--;
			}
			else
			{
				// This is a quote and requires a start quote, for non strict it is optional.
				if (tryParse)
				{
					// A failed strict read sets the index to -2 rather than -1, so callers can
					// tell failure apart from reaching the start of the string, which leaves -1.
					// The domain literal, dot-atom and strict CFWS readers use the same marker.
					currentIndex = -2;
					return null;
				}

				ThrowFormatException();
			}

			int start = -1;
			// The result keeps its surrounding quotes: it starts as "" and the content is inserted
			// at index 1. Because start is set once and never reset, the content is copied as one
			// span, so escapes and inner white space are kept verbatim.
			StringBuilder result = new StringBuilder("\"\"", 256);

			// Loop until something is not valid.
			while (currentIndex >= 0)
			{
				// Read past the white space.
				ReverseReadFws(email, ref currentIndex);
				if (currentIndex < 0)
				{
					break;
				}

				// Read the character.
				char ch = email[currentIndex];

				// Only parse it if it is a 7 bit char, otherwise we are done with the match.
				if (!allowHighOrderChars && ch > 127)
				{
					break;
				}

				if (IsCharQuoted(email, currentIndex))
				{
					// This is a escaped character.
					if (start == -1)
					{
						start = currentIndex;
					}
					currentIndex -= 2;
				}
				else if (IsQTextChar(ch, allowHighOrderChars))
				{
					// A simple character.
					if (start == -1)
					{
						start = currentIndex;
					}
					currentIndex--;
				}
				else
				{
					// Stop at the first unmatched character.
					break;
				}
			}

			// Add whatever is left.
			if (start > -1)
			{
				string temp = email.Substring(currentIndex + 1, start - currentIndex);
				result.Insert(1, temp);
			}

			// Read the end quote.
			if (currentIndex >= 0 && email[currentIndex] == '"')
			{
				currentIndex--;
				ReverseReadCfwsStrict(email, ref currentIndex, tryParse);
			}
			else
			{
				// This is a quote and requires a end quote, for non strict it is optional.
				if (tryParse)
				{
					currentIndex = -2;
					return null;
				}

				ThrowFormatException();
			}

			// Return the string which was read.
			return result.ToString();
		}

		/// <summary>
		/// Determines if the character matches a qtext char.
		/// </summary>
		/// <param name="character">The character.</param>
		/// <param name="allowHighOrderChars">If set to <c>true</c> allow high order chars.</param>
		/// <returns>True if it is a qtext char.</returns>
		private static bool IsQTextChar(char character, bool allowHighOrderChars)
		{
			// Range(2): %d1-8 ; HT, no LF
			if (character >= 1 && character <= 8)
			{
				return true;
			}

			// Range(3): %d11-12 ; %x0B, %x0C, no CR
			if (character == 11 || character == 12)
			{
				return true;
			}

			// Range(4): %d14-31 ; No CR, so can start at 14
			if (character >= 14 && character <= 31)
			{
				return true;
			}

			// Range(5): %d33     ; !
			if (character == 33)
			{
				return true;
			}

			// Range(6): %d35-91  ; #-[, no '\' and no ']'
			if (character >= 35 && character <= 91)
			{
				return true;
			}

			// Range(7): %d93-127 ; ]-DEL, no '['
			if (character >= 93 && character <= 127)
			{
				return true;
			}
			
			// Non strict
			if (allowHighOrderChars && character > 127)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Parses the email domain part.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="currentIndex">The current index.</param>
		/// <param name="tryParse">if set to <c>true</c> [try parse].</param>
		/// <param name="excludedChars">The excluded chars.</param>
		/// <returns>The email domain part or string.Empty if nothing is found.</returns>
		public static string ParseDomainPart(string email, ref int currentIndex, bool tryParse, char[] excludedChars)
		{
			// Read past the optional tokens (white space and comments).
			ReverseReadCfwsStrict(email, ref currentIndex, tryParse);

			// Check if the entire thing was optional, this allows empty strings.
			if (currentIndex < 0)
			{
				return string.Empty;
			}

			// Check for a domain literal
			if (email[currentIndex] == ']')
			{
				// Regular quote.
				return ParseDomainLiteral(email, ref currentIndex, tryParse, excludedChars);
			}

			// Is not a quoted string read every character until a space.
			return ParseDotAtom(email, ref currentIndex, tryParse, excludedChars);
		}		

		/// <summary>
		/// Parses the email domain literal.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="currentIndex">The current index.</param>
		/// <param name="tryParse">if set to <c>true</c> [try parse].</param>
		/// <returns>The contents of the domain literal in reverse read. String.Empty if nothing was read or negative if nothing was found and this is not strict.</returns>
		private static string ParseDomainLiteral(string email, ref int currentIndex, bool tryParse, char[] excludedChars)
		{
			// Read past the optional tokens (white space and comments).
			ReverseReadCfwsStrict(email, ref currentIndex, tryParse);

			// Read the start quote if there is one, some parts that are not in a set of quoted string do not have them
			// for example: " test " <email@local>
			if (currentIndex >= 0 && email[currentIndex] == ']')
			{
				currentIndex--;
			}
			else
			{
				// This is a quote and requires a start quote, for non strict it is optional.
				if (tryParse)
				{
					currentIndex = -2;
					return null;
				}

				ThrowFormatException();
			}

			int start = -1;
			// The result starts as the two brackets and each chunk is inserted at index 1. Chunks
			// read later lie further left in the text, so this keeps text order. White space is
			// dropped by flushing the pending chunk without it. For [1.2 .3] the chunks are ".3"
			// and then "1.2", giving [1.2.3]. Escaped characters keep their backslash.
			StringBuilder result = new StringBuilder("[]", 256);

			// Loop until something is not valid.
			while (currentIndex >= 0)
			{
				// Save the location before the fws is read.
				int fwsStart = currentIndex;
				
				// Read past the white space.
				ReverseReadFws(email, ref currentIndex);

				// If white space was read add it now.
				if (currentIndex < fwsStart && start > -1)
				{
					// Add the white space.
					string temp = email.Substring(fwsStart + 1, start - fwsStart);
					result.Insert(1, temp);
					start = -1;
				}

				if (currentIndex < 0)
				{
					break;
				}

				// Read the character.
				char ch = email[currentIndex];

				// Domain literals have to be 7 bit ascii characters, also stop at the first "["
				if (ch > 127)
				{
					break;
				}

				if (IsCharQuoted(email, currentIndex))
				{
					// They are quoted and therefore saved.
					if (start == -1)
					{
						start = currentIndex;
					}
					currentIndex -= 2;
				}
				else if (IsDTextChar(ch, excludedChars))
				{
					// A simple character.
					if (start == -1)
					{
						start = currentIndex;
					}
					currentIndex--;
				}
				else
				{
					// Stop at the first unmatched character.
					break;
				}

				// White space isnt saved, instead it just saved the last 
				// value without the white space. Store the current index.
				fwsStart = currentIndex;
				
				// Read past the white space.
				ReverseReadFws(email, ref currentIndex);

				// If white space was read add it now.
				if (currentIndex < fwsStart && start > -1)
				{
					// Add the part read before the white space.
					string temp = email.Substring(fwsStart + 1, start - fwsStart);
					result.Insert(1, temp);
					start = -1;
				}
			}

			// Clear out the just leftovers.
			if (start > -1)
			{				
				string temp = email.Substring(currentIndex + 1, start - currentIndex);
				result.Insert(1, temp);
			}

			// Read the end quote.
			if (currentIndex >= 0 && email[currentIndex] == '[')
			{
				currentIndex--;
				ReverseReadCfwsStrict(email, ref currentIndex, tryParse);
			}
			else
			{
				// This is a quote and requires a end quote, for non strict it is optional.
				if (tryParse)
				{
					currentIndex = -2;
					return null;
				}

				ThrowFormatException();
			}

			// Return the string which was read.
			return result.ToString();
		}

		/// <summary>
		/// Determines if the character matches a dtext char.
		/// </summary>
		/// <param name="character">The character.</param>
		/// <param name="excludedChars">The excluded chars.</param>
		/// <returns>True if it is a dtext char.</returns>
		private static bool IsDTextChar(char character, char[] excludedChars)
		{
			// Range(2): %d1-8 ; HT, no LF
			if (character >= 1 && character <= 8)
			{
				return true;
			}

			// Range(3): %d11-12 ; %x0B, %x0C, no CR
			if (character == 11 || character == 12)
			{
				return true;
			}

			// Range(4): %d14-31 ; No CR, so can start at 14
			if (character >= 14 && character <= 31)
			{
				return true;
			}

			// Range(5): %d33-90  ; !-Z
			// The above means any valid ASCII character except "[", "]", and "\"; so after 33, is a range 94 - 127.
			if (character >= 33 && character <= 90)
			{
				return true;
			}

			// Range(6): %d94-127 ; ^-DEL
			if (character >= 94 && character <= 127)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Parses the dot atom.
		/// </summary>
		/// <param name="email">The string.</param>
		/// <param name="currentIndex">The current index in the string.</param>
		/// <param name="tryParse">if set to <c>true</c>Try to parse the string, dont throw exceptions.</param>
		/// <param name="excludedChars">The excluded chars.</param>
		/// <returns>The part that matched, empty if there is nothing there.</returns>
		private static string ParseDotAtom(string email, ref int currentIndex, bool tryParse, char[] excludedChars)
		{
			// Read past the CFWS
			ReverseReadCfwsStrict(email, ref currentIndex, tryParse);

			// If this is empty, thats fine and return a empty string.
			if (currentIndex < 0)
			{
				return string.Empty;
			}

			// Dot atoms can never be empty.
			if (email[currentIndex] == '.')
			{
				// Failure, can't start with a dot.
				if (tryParse)
				{
					currentIndex = -2;
					return null;
				}

				ThrowFormatException();
			}

			StringBuilder result = new StringBuilder(256);

			// Loop until something doesnt match.
			while (currentIndex >= 0)
			{
				// Read past the CFWS
				ReverseReadCfwsStrict(email, ref currentIndex, tryParse);

				// A dot directly here means an empty atom.
				if (email[currentIndex] == '.')
				{
					// Failure, can't start with a dot.
					if (tryParse)
					{
						currentIndex = -2;
						return null;
					}

					ThrowFormatException();
				}

				// First read until a separator.
				int originalIndex = currentIndex;
				// The atom ends at the first non-atom character, such as a host delimiter, '<' or
				// white space. An empty read adds nothing and, with no dot before it, ends the
				// loop.
				ReadAtomReverseStrict(email, ref currentIndex, tryParse, excludedChars, false);

				// -1 means the atom ran to the start of the string and still gives a Substring
				// start of 0. Anything lower is the failure marker and must not reach Substring.
				if (currentIndex >= -1)
				{
					// Now we are past the dot so we actually read the amount we want.
					string temp = email.Substring(currentIndex + 1, originalIndex - currentIndex);					
					result.Insert(0, temp);
				}

				// Read past the CFWS
				ReverseReadCfwsStrict(email, ref currentIndex, tryParse);

				// Now we need to see another separator present, separated by a dot
				if (currentIndex >= 0 && email[currentIndex] == '.')
				{
					result.Insert(0, '.');
					currentIndex--;
				}
				else
				{
					// We are done, nothing is left, this cannot end in a separator or white space Re: 55.1.5
					ReverseReadCfwsStrict(email, ref currentIndex, tryParse);

					break;
				}
			}

			// If the first char is a dot then this was improperly formatted.
			if (result.Length > 0 && result[0] == '.')
			{
				// Failure, can't start with a dot.
				if (tryParse)
				{
					currentIndex = -2;
					return null;
				}

				ThrowFormatException();
			}

			return result.ToString();
		}

		/// <summary>
		/// Read atom characters in reverse.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="currentIndex">Index of the current.</param>
		/// <param name="tryParse">if set to <c>true</c> [try parse].</param>
		/// <param name="excludedChars">The excluded chars.</param>
		private static void ReadAtomReverse(string email, ref int currentIndex, bool tryParse, char[] excludedChars)
		{
			while (currentIndex >= 0)
			{
				char ch = email[currentIndex];
				if (excludedChars != null && Contains(ch, excludedChars))
				{
					break;
				}

				currentIndex--;
			}
		}

		/// <summary>
		/// Read atom characters in a strict manner.
		/// </summary>
		/// <param name="email">The email address.</param>
		/// <param name="currentIndex">The c current index.</param>
		/// <param name="tryParse">if set to <c>true</c> [try parse].</param>
		/// <param name="excludedChars">The excluded chars.</param>
		/// <param name="allowHighOrderChars">if set to <c>true</c> [allow high order chars].</param>
		private static void ReadAtomReverseStrict(string email, ref int currentIndex, bool tryParse, char[] excludedChars, bool allowHighOrderChars)
		{
			while (currentIndex >= 0)
			{
				// See below description
				char ch = email[currentIndex];
				if (!IsAtomChar(ch, excludedChars, allowHighOrderChars))
				{
					// No longer an atom character.
					break;
				}

				currentIndex--;
			}
		}

		/// <summary>
		/// Determines if this character matches an atom character according to the RFC 5322 specification.
		/// </summary>
		/// <param name="character">The character.</param>
		/// <param name="excludedChars">The excluded chars.</param>
		/// <param name="allowHighOrderChars">if set to <c>true</c> [allow high order chars].</param>
		/// <returns>True if it matched, otherwise false.</returns>
		private static bool IsAtomChar(char character, char[] excludedChars, bool allowHighOrderChars)
		{
			// First check the excluded chars list.
			if (excludedChars != null && Contains(character, excludedChars))
			{
				// The excluded list is checked first so that a host delimiter that is otherwise an
				// atom character, such as '%', still ends the atom.
				return false;
			}

			// Check for alphanumeric character.
			if (character >= 'A' && character <= 'Z' || character >= 'a' && character <= 'z')
			{
				return true;
			}

			// Digit.
			if (character >= '0' && character <= '9')
			{
				return true;
			}
			
			// Non strict
			if (allowHighOrderChars && character > 127)
			{
				return true;
			}

			// Check for special characters
			switch (character)
			{
				// "!" / "#" / "$" / "%" / "&" / "'" / "*"
				case '!':
				case '#':
				case '$':
				case '%':
				case '&':
				case '\'':
				case '*':

				// "+" / "-" / "/" / "=" / "?" / "^" / "_"
				case '+':
				case '-':
				case '/':
				case '=':
				case '?':
				case '^':
				case '_':

				// "~" / "`" / "{" / "|" / "}"
				case '`':
				case '{':
				case '|':
				case '}':
				case '~':
					return true;

				// Something else.
				default:
					return false;
			}
		}

		/// <summary>
		/// Determines whether the specified email is quoted.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="index">The index.</param>
		/// <returns>
		/// True if it is quoted, otherwise false.
		/// </returns>
		private static bool IsCharQuoted(string email, int index)
		{
			int count = 0;

			while (--index > 0 && email[index] == '\\')
				count++;

			// An odd run of backslashes directly before the index escapes the character. In a\"
			// the quote has one backslash before it and is escaped. In a\\" it has two and is not.
			return count != 0 && count % 2 != 0;
		}

		/// <summary>
		/// Reverse reads white space.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="currentIndex">The current index.</param>
		private static void ReverseReadCfws(string email, ref int currentIndex)
		{
			ReverseReadFws(email, ref currentIndex);
			int commentCount = 0;

			while (currentIndex >= 0)
			{
				char ch = email[currentIndex];

				bool quoted = IsCharQuoted(email, currentIndex);

				// Reading backwards, ')' opens a comment and '(' closes it, and commentCount
				// tracks nesting. Escaped parentheses do not count. Inside a comment an escaped
				// character is skipped together with its backslash.
				if (!quoted && ch == ')')
				{
					// Start read in reverse.
					commentCount++;
					currentIndex--;
				}
				else if (!quoted && ch == '(')
				{
					// End read in reverse.
					commentCount--;

					currentIndex--;
				}
				else
				{
					// Outside any comment, the first other character ends the skip. This form does
					// not report unbalanced parentheses.
					if (commentCount <= 0)
					{
						break;
					}

					// We are in a comment, skip everything until we are at the end so we dont count ( used as a comment or ).
					if (quoted)
					{
						currentIndex -= 2;
					}
					else
					{
						currentIndex--;
					}
				}

				// Read past white space.
				ReverseReadFws(email, ref currentIndex);
			}

			// Read past white space.
			ReverseReadFws(email, ref currentIndex);
		}

		/// <summary>
		/// Reverse reads white space/comments according to the RFC.
		/// </summary>
		/// <param name="email">The email address.</param>
		/// <param name="currentIndex">The c current index.</param>
		/// <param name="tryParse">if set to <c>true</c> [try parse].</param>
		private static void ReverseReadCfwsStrict(string email, ref int currentIndex, bool tryParse)
		{
			ReverseReadFws(email, ref currentIndex);
			int commentCount = 0;

			while (currentIndex >= 0)
			{
				char ch = email[currentIndex];

				bool quoted = IsCharQuoted(email, currentIndex);

				if (!quoted && ch == ')')
				{
					// Start read in reverse.
					commentCount++;
					currentIndex--;
				}
				else if (!quoted && ch == '(')
				{
					// In the strict form, a '(' with no ')' after it in text order is an error.
					if (commentCount == 0)
					{
						// ")" missing
						if (tryParse)
						{
							currentIndex = -2;							
						}
						else
						{
							ThrowFormatException();
						}
					}

					// End read in reverse.
					commentCount--;
					currentIndex--;
				}
				else
				{
					if (commentCount <= 0)
					{
						break;
					}

					// We are in a comment, skip everything until we are at the end so we dont count ( used as a comment or ).
					if (quoted)
					{
						currentIndex -= 2;
					}
					else
					{
						currentIndex--;
					}
				}

				// Read past white space.
				ReverseReadFws(email, ref currentIndex);
			}

			// In the strict form, a ')' whose '(' never came is an error.
			if (commentCount > 0)
			{
				// "(" is missing.
				if (tryParse)
				{
					currentIndex = -2;					
				}
				else
				{
					ThrowFormatException();
				}
			}
			
			// Read past white space.
			ReverseReadFws(email, ref currentIndex);
		}

		/// <summary>
		/// Reverse reads the folding white space characters in a string.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="currentIndex">The index we are currently at.</param>
		private static void ReverseReadFws(string email, ref int currentIndex)
		{
			// Loop while there are still FWS characters left.
			while (currentIndex >= 0 && (email[currentIndex] == '\r' || email[currentIndex] == '\n' || email[currentIndex] == ' ' || email[currentIndex] == '\t'))
			{
				// CR and LF are skipped like spaces and tabs, with no check that they form a
				// folded line.
				currentIndex--;
			}
		}

		/// <summary>
		/// Reads the folding white space characters in a string according to the RFC:
		/// CRLF can only exist in conjunction with other white space, and does not exist in itself.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="currentIndex">The index we are currently at.</param>
		/// <param name="tryParse">if set to <c>true</c> [try parse].</param>
		private static void ReverseReadFwsStrict(string email, ref int currentIndex, bool tryParse)
		{
			bool crlfSeenAlone = false;

			// Loop while there are still FWS characters left, HT/SP
			while (currentIndex >= 0)
			{
				// Reading backwards, an LF must be directly preceded by a CR in text order. Any
				// other character there, or the start of the string, is an error.
				if (email[currentIndex] == '\n')
				{
					// One CRLF, must be followed with a white space.
					crlfSeenAlone = true;
				}
				else if (email[currentIndex] == '\r' && crlfSeenAlone != false)
				{
					crlfSeenAlone = false;
				}
				else if (crlfSeenAlone)
				{
					// This was not a valid FWS, set the error.
					if (tryParse)
					{
						currentIndex = -2;						
					}
					else
					{
						ThrowFormatException();
					}
				}
				else
				{
                    if (email[currentIndex] != ' ' && email[currentIndex] != '\t')
                    {
                        break;
                    }
				}

				currentIndex--;
			}

			if (crlfSeenAlone)
			{
				// This was not a valid FWS, set the error.
				if (tryParse)
				{
					currentIndex = -2;
					return;
				}

				ThrowFormatException();
			}
		}

		/// <summary>
		/// Determines whether the character array contains the char parameter.
		/// </summary>
		/// <param name="ch">The character.</param>
		/// <param name="chars">An array of characters.</param>
		/// <returns>True if the string contains the char.</returns>
		private static bool Contains(char ch, char[] chars)
		{
			bool result = false;
			// chars must not be null.
			int charLength = chars.Length;
			for (int i = 0; i < charLength; i++)
			{
				if (chars[i] == ch)
				{
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Throws the format exception, used so JIT never tries to inline this which could cause it not to.
		/// </summary>
		public static void ThrowFormatException()
		{
			// This always throws. The compiler cannot see that, so statements after a call are
			// still treated as reachable.
			throw new FormatException("The specified string is in an invalid format for an email address.");
		}
		#endregion

		#region Old Really Nice Stuff

		/// <summary>
		/// This function Parses an rfc 2822 or rfc 2047 email address string to remove quoted strings but keeps all email characters
		/// such as sensitive characters in strings or email addresses.
		/// 
		/// it parses a string into its display name + email address or just its email address.
		/// Validly cooked strings are the only accepted input, there is no need to worry about client email generators
		/// doing bad things with an email.
		/// </summary>
		/// <returns>The Parsed Email Address collection.</returns>
		public static EmailAddressCollection ParseEmailAddress(string emailAddress)
		{
			int endOffset = 0;

			// The byte parser stops at a zero byte, so one is appended. Encoding.ASCII turns
			// non-ASCII characters into '?'.
			byte[] emailBytes = Encoding.ASCII.GetBytes(emailAddress + "\0");

			EmailAddressCollection emailAddresses = ParseEmailAddress(emailBytes, 0, out endOffset, null);

			return emailAddresses;
		}

		/// <summary>
		/// The array must end with a zero byte. Without one, the scan runs past the end and the
		/// catch block returns what was gathered.
		/// </summary>
		public static EmailAddressCollection ParseEmailAddress(byte[] emailAddress)
		{
			int endOffset = 0;

			EmailAddressCollection emailAddresses = ParseEmailAddress(emailAddress, 0, out endOffset, null);

			return emailAddresses;
		}

		public static EmailAddressCollection ParseEmailAddress(byte[] emailAddress, int startOffset, out int endOffset, byte[] hostDelims = null)
		{
			if (hostDelims == null)
				hostDelims = new byte[] { AsciiChars.At };

			EmailAddressCollection emailAddresses = new EmailAddressCollection();

			string displayName = string.Empty;
			string email = string.Empty;
			string ext = string.Empty;

			int i = 0;

			try
			{
				bool dnOpen = false;
				int start = startOffset;
				int prevStart = startOffset;
				int hostPointer = -1;
				int lastFWS = -1;
				int fws = -1;
				bool bcolon = false;
				i = startOffset;
				bool inquotes = false;

				// Per-entry state: prevStart is where the current entry begins and start is the
				// '<' position. hostPointer is the last unescaped host delimiter, fws is the last
				// space, and lastFWS is the first space of the last run of spaces. hostPointer,
				// fws and lastFWS are reset at each entry end.
				for (; emailAddress[i] != 0; i++)
				{
					// quotes start with the first part of the parse lets check for quote marks separately here
					if (i == prevStart && emailAddress[i] == AsciiChars.Quote)
					{
						i++;

						while (emailAddress[i] != 0 && (emailAddress[i] != AsciiChars.Quote || emailAddress[i - 1] == AsciiChars.Bslash))
							i++;

						if (emailAddress[i] == 0)
							break;

						for (int j = 0; j < hostDelims.Length; j++)
						{
							if (emailAddress[i + 1] == hostDelims[j])
							{
								inquotes = true;
								break;
							}
						}

						if (!inquotes)
						{
							Encoding displayNameEncoding;
							displayName = TextTransferEncoding.DecodeEncodedWord(emailAddress, prevStart + 1, i - prevStart - 1, out displayNameEncoding);

							hostPointer = -1;
						}
						else
						{
							inquotes = false;
						}
					}
					else if (emailAddress[i] == AsciiChars.Space)
					{
						// Spaces at the start of an entry move prevStart, which trims them.
						// lastFWS changes only on a space that does not directly follow the
						// previous one.
						if (i == prevStart)
							prevStart++;
						else if (i > fws + 1)
							lastFWS = i;
						fws = i;
					}
					else if (emailAddress[i] == AsciiChars.Colon && !bcolon)
					{
						// After a group name's colon, the entry starts past the colon and its
						// spaces. A ';' right after a colon, as in an empty group, is not taken as
						// an entry end.
						while (emailAddress[i + 1] == AsciiChars.Space)
							i++;
						prevStart = i + 1;
					}
					else if (emailAddress[i] == AsciiChars.Lt && !dnOpen)
					{
						// there is a case like this to account for:
						// an encoded word display name, then <address>, then a comma and a second address,
						// therefore we check to see if there is a space before this less than, and roll back the encoded word
						// to not include the end quote mark... all this should work within quoted strings as well

						if (i > prevStart && emailAddress[i - 1] == AsciiChars.Bslash)
						{
							i++;
							continue;
						}
						else if (i > prevStart && displayName == string.Empty)
						{
							// Text before the '<' becomes the display name, with quotes and spaces
							// trimmed from both ends, unless a quoted display name was already
							// found.
							int j = prevStart;
							while (emailAddress[j] != 0 && emailAddress[j] == AsciiChars.Quote || emailAddress[j] == AsciiChars.Space)
								j++;

							int k = i;
							while (k > j && (emailAddress[k - 1] == AsciiChars.Quote || emailAddress[k - 1] == AsciiChars.Space))
								k--;

							if (k - j + 1 <= 0)
								displayName = string.Empty;
							else
							{
								Encoding displayNameEncoding;
								displayName = TextTransferEncoding.DecodeEncodedWord(emailAddress, j, k - j, out displayNameEncoding);
							}
						}

						dnOpen = true;
						hostPointer = -1;
						fws = -1;
						lastFWS = -1;

						start = i;

						continue;
					}
					else if (dnOpen && emailAddress[i] == AsciiChars.Gt)
					{
						if (hostPointer != -1)
						{
							// Quotes around the local part are stripped. For <"a b"@x> with '<' at
							// 0 and '@' at 6, the copy starts at 2 with length 6 - 0 - 3 = 3,
							// giving a b.
							if (emailAddress[start + 1] == AsciiChars.Quote && emailAddress[hostPointer - 1] == AsciiChars.Quote)
								email = Encoding.ASCII.GetString(emailAddress, start + 2, hostPointer - start - 3);
							else
								email = Encoding.ASCII.GetString(emailAddress, start + 1, hostPointer - start - 1);

							ext = Encoding.ASCII.GetString(emailAddress, hostPointer + 1, i - hostPointer - 1);
							emailAddresses.Add(new EmailAddress(displayName, email, (char)emailAddress[hostPointer], ext));
						}
						else
						{
							if (emailAddress[start + 1] == AsciiChars.Quote && emailAddress[i - 1] == AsciiChars.Quote)
								email = Encoding.ASCII.GetString(emailAddress, start + 2, i - start - 3);
							else
								email = Encoding.ASCII.GetString(emailAddress, start + 1, i - start - 1);

							emailAddresses.Add(new EmailAddress(displayName, email, (char)0, string.Empty));
						}

						// Anything after the '>' up to the next comma or semicolon is skipped. At
						// the end of input, the index stops on the last byte before the zero.
						while ((emailAddress[i + 1] != 0 && emailAddress[i] != AsciiChars.Comma) && (emailAddress[i] != AsciiChars.Semicolon))
						{
							i++;
						}

						// Move to the end.
						while (emailAddress[i + 1] != 0 && emailAddress[i + 1] == AsciiChars.Space)
						{
							i++;
						}

						dnOpen = false;
						prevStart = i + 1;
						hostPointer = -1;
						fws = -1;
						lastFWS = -1;

						displayName = string.Empty;
						email = string.Empty;
						ext = string.Empty;
						continue;
					}
					else if (emailAddress[i] == 0 || (emailAddress[i] == AsciiChars.Semicolon && emailAddress[i - 1] != AsciiChars.Colon) || emailAddress[i] == AsciiChars.Comma)
					{
						if (email == string.Empty && hostPointer != -1)
						{
							if (lastFWS != -1 && lastFWS < hostPointer)
							{
								if (displayName == string.Empty)
									displayName = Encoding.ASCII.GetString(emailAddress, prevStart, lastFWS - prevStart);

								email = Encoding.ASCII.GetString(emailAddress, fws + 1, hostPointer - fws - 1);
							}
							else if (emailAddress[prevStart] == AsciiChars.Quote && emailAddress[hostPointer - 1] == AsciiChars.Quote)
								email = Encoding.ASCII.GetString(emailAddress, prevStart + 1, hostPointer - prevStart - 2);
							else
								email = Encoding.ASCII.GetString(emailAddress, prevStart, hostPointer - prevStart);

							ext = Encoding.ASCII.GetString(emailAddress, hostPointer + 1, i - hostPointer - 1);
						}

						if (hostPointer != -1)
						{
							emailAddresses.Add(new EmailAddress(displayName, email, (char)emailAddress[hostPointer], ext));
							displayName = string.Empty;
							email = string.Empty;
							ext = string.Empty;
						}
						else
						{
							emailAddresses.Add(new EmailAddress(displayName, email, (char)0, ext));
							displayName = string.Empty;
							email = string.Empty;
							ext = string.Empty;
						}

						// Move to the end.
						while (emailAddress[i + 1] != 0 && emailAddress[i + 1] == AsciiChars.Space)
						{
							i++;
						}

						prevStart = i + 1;
						hostPointer = -1;
						fws = -1;
						lastFWS = -1;
						continue;
					}

					for (int j = 0; j < hostDelims.Length; j++)
					{
						if (emailAddress[i] == hostDelims[j])
						{
							// An escaped delimiter is skipped together with the byte after it.
							// Otherwise later delimiters overwrite earlier ones, so the last
							// unescaped one splits the entry.
							if (i > prevStart && emailAddress[i - 1] == AsciiChars.Bslash)
								i++;
							else
								hostPointer = i;
						}
					}
				}

				// The final entry ends at the zero byte rather than a separator, and is flushed
				// the same way.
				if (email == string.Empty && hostPointer != -1)
				{
					if (lastFWS != -1 && lastFWS < hostPointer)
					{
						if (displayName == string.Empty)
							displayName = Encoding.ASCII.GetString(emailAddress, prevStart, lastFWS - prevStart);

						email = Encoding.ASCII.GetString(emailAddress, fws + 1, hostPointer - fws - 1);
					}
					else if (emailAddress[prevStart] == AsciiChars.Quote && emailAddress[hostPointer - 1] == AsciiChars.Quote)
						email = Encoding.ASCII.GetString(emailAddress, prevStart + 1, hostPointer - prevStart - 2);
					else
						email = Encoding.ASCII.GetString(emailAddress, prevStart, hostPointer - prevStart);

					ext = Encoding.ASCII.GetString(emailAddress, hostPointer + 1, i - hostPointer - 1);
				}

				if (hostPointer != -1)
				{
					emailAddresses.Add(new EmailAddress(displayName, email, (char)emailAddress[hostPointer], ext));
					displayName = string.Empty;
					email = string.Empty;
					ext = string.Empty;
				}
				else
				{
					// With no host delimiter, the remaining text from prevStart is kept as the
					// address itself.
					email = Encoding.ASCII.GetString(emailAddress, prevStart, i - prevStart);
				}

				if (!string.IsNullOrEmpty(displayName) || !string.IsNullOrEmpty(email) || !string.IsNullOrEmpty(ext))
				{
					emailAddresses.Add(new EmailAddress(displayName, email, (char)0, ext));
					displayName = string.Empty;
					email = string.Empty;
					ext = string.Empty;
				}

				// endOffset is the index of the terminating zero byte.
				endOffset = i;

				return emailAddresses;
			}
			catch (Exception)
			{
				// Any exception, including running past the array, ends the parse. The partial
				// fields are added as one more address, so the result can end with an incomplete
				// entry.
				endOffset = i;

				emailAddresses.Add(new EmailAddress(displayName, email, (char)0, ext));

				return emailAddresses;
			}
		}
		#endregion
	}
}
