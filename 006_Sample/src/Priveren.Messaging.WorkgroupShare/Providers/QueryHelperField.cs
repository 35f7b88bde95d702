using System;
using System.Data.Odbc;
using Priveren.Messaging.Utilities;

namespace Priveren.Messaging.WorkgroupShare.Providers
{
	/// <summary>
	/// Represents a field in the <see cref="QueryHelper{T}"/>.
	/// </summary>
	internal struct QueryHelperField
	{
        /// <summary>
        /// The name of the field.
        /// </summary>
		public String Name;

        /// <summary>
        /// The ODBC type of the field.
        /// </summary>
		public OdbcType OdbcType;
	}


}
