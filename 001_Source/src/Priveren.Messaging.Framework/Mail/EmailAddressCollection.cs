using System.Collections.Generic;

namespace Priveren.Messaging.Framework.Mail
{
	/// <summary>
	/// A list of parsed email addresses.
	/// </summary>
	public class EmailAddressCollection : List<EmailAddress>
	{
	}
}
