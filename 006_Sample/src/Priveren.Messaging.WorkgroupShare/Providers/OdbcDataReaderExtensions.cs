/*
 * Extension methods for OdbcDataReader that turn a database null into a C# null instead of calling
 * a typed getter on it, and that read unsigned 32-bit values.
 */
using System.Data.Odbc;

namespace Priveren.Messaging.WorkgroupShare.Providers {
    public static class OdbcDataReaderExtensions {
        public static bool? GetNullableBoolean(this OdbcDataReader reader, int index) {
            if(!reader.IsDBNull(index)) {
                return reader.GetBoolean(index);
            }
            return null;
        }

        public static byte? GetNullableByte(this OdbcDataReader reader, int index) {
            if(!reader.IsDBNull(index)) {
                return reader.GetByte(index);
            }
            return null;
        }

        public static int? GetNullableInt32(this OdbcDataReader reader, int index) {
            if(!reader.IsDBNull(index)) {
                return reader.GetInt32(index);
            }
            return null;
        }

        public static long? GetNullableInt64(this OdbcDataReader reader, int index) {
            if(!reader.IsDBNull(index)) {
                return reader.GetInt64(index);
            }
            return null;
        }

        /// <summary>
        /// Reads the column as Int64 and casts it down, since values above 2147483647 don't fit
        /// Int32. The cast is unchecked by default, so an out-of-range value keeps only its low 32
        /// bits; for example, 4294967296 becomes 0.
        /// </summary>
        public static uint GetUInt32(this OdbcDataReader reader, int index) {
            return (uint)reader.GetInt64(index);
        }

        /// <summary>
        /// Uses the same widening read as GetUInt32, but a null column gives null.
        /// </summary>
        public static uint? GetNullableUInt32(this OdbcDataReader reader, int index) {
            if(!reader.IsDBNull(index)) {
                return (uint?)reader.GetInt64(index);
            }
            return null;
        }

        public static string GetStringWithDBNullAsNull(this OdbcDataReader reader, int index) {
            if(!reader.IsDBNull(index)) {
                return reader.GetString(index);
            }
            return null;
        }
    }
}
