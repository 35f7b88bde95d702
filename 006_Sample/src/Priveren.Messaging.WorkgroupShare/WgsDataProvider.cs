/*
 * Holds one OdbcConnection for derived providers through a plain property; the protected
 * constructor sets nothing, so Connection stays null until assigned.
 */
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare
{
    public abstract class WgsDataProvider
    {
        private OdbcConnection connection;

        public OdbcConnection Connection
        {
            get
            {
                return connection;
            }
            set
            {
                connection = value;
            }
        }

        protected WgsDataProvider()
        {
            
        } 
    }
}
