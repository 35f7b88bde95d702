using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers
{
    /// <summary>
    /// WgsProviderSourceFactory builds connection pools to either Access or Sql databases, depending on what type of provider source object is passed in.
    /// </summary>
    public static class WgsProviderSourceFactory
    {
        /// <summary>
        /// Both caches are created lazily inside lock_ref and shared by every caller in the
        /// process. Sources are cached per provider type, while connections are cached per
        /// connection string.
        /// </summary>
        public static Dictionary<Type, WgsProviderSource> ProviderSources = null;
        public static Dictionary<string, OdbcConnection> ProviderConnections = null;

        private static Object lock_ref = new Object();

        /// <summary>
        /// Creates and/or retrieves the Access/Sql connection pool for the given type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static WgsProviderSource GetProviderSource(Type type, string connectionString)
        {
            WgsProviderSource target = null;
            OdbcConnection connection = null;

            // Every read and write of the two dictionaries happens inside this lock, so two
            // callers asking for the same type get the same instance.
            using (TimedLock.Lock(lock_ref))
            {
                if (ProviderSources == null)
                {
                    ProviderSources = new Dictionary<Type, WgsProviderSource>();
                }

                if (ProviderConnections == null)
                {
                    ProviderConnections = new Dictionary<string, OdbcConnection>();
                }

                // Once a type is cached, connectionString is ignored, apart from the
                // empty-connection case below. A later call with another string still gets the
                // source built for the first one.
                if (ProviderSources.ContainsKey(type))
                {
                    target = ProviderSources[type];

                    //if we added a source earlier, but didn't do a connection string, there's quite a bit of confusion.
                    if (target is Access.WgsAccessProviderSource && String.IsNullOrEmpty(target.Connection.ConnectionString))
                    {
                        // Only the WgsAccessProviderSource case is handled here. Its empty
                        // connection is replaced and registered under the new string, so a new
                        // type asking for that string later shares it.
                        target.Connection = new OdbcConnection(connectionString);
                        ProviderConnections[connectionString] = target.Connection;
                    }
                }
                else
                {
                    // Different provider types given the same string share one OdbcConnection
                    // object.
                    if (ProviderConnections.ContainsKey(connectionString))
                    {
                        connection = ProviderConnections[connectionString];
                    }
                    else
                    {
                        connection = new OdbcConnection(connectionString);
                        ProviderConnections[connectionString] = connection;
                    }                                        

                    // The type needs a public constructor taking an OdbcConnection. If the type is
                    // not a WgsProviderSource, the as-cast gives null, and that null is cached and
                    // returned.
                    target = Activator.CreateInstance(type, connection) as WgsProviderSource;
                    ProviderSources[type] = target;
                }
            }

            return target;
        }
    }
}
