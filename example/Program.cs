using System;
using Priveren.Messaging.WorkgroupShare;
using Priveren.Messaging.WorkgroupShare.Providers;
using Priveren.Messaging.WorkgroupShare.Providers.Sql;

namespace Priveren.Messaging.WorkgroupShare.Example
{
	/// <summary>
	/// Adds a user and the user's contact folder to a WorkgroupShare database, then prints what it reads back.
	/// </summary>
	/// <remarks>Usage: Example.exe &lt;database file&gt; &lt;login name&gt; &lt;name&gt; &lt;e-mail&gt;</remarks>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 4)
			{
				Console.Error.WriteLine("usage: Example.exe <database file> <login name> <name> <e-mail>");
				return 1;
			}

			using (WgsProviderSource source = WgsProviderSourceFactory.GetProviderSource(typeof(WgsSqlProviderSource), "Driver=SQLite3;Database=" + args[0]))
			{
				source.Open();
				WgsUserProvider users = source.GetProvider<WgsUserProvider>();
				WgsFolderProvider folders = source.GetProvider<WgsFolderProvider>();

				int userId = users.AddUser(new WgsUser { LoginName = args[1], Name = args[2], Email = args[3] });
				folders.Add(new WgsFolder { Name = "Contacts", Parent = 0, Owner = userId, FolderType = "Contacts" });

				WgsUser user = users.GetItem(args[1]);
				Console.WriteLine("User {0}: {1} <{2}>, login {3}", user.Id, user.Name, user.Email, user.LoginName);
				foreach (WgsFolder folder in folders.GetItems(userId))
				{
					Console.WriteLine("Folder {0}: {1} ({2})", folder.Id, folder.Name, folder.FolderType);
				}
			}

			return 0;
		}
	}
}
