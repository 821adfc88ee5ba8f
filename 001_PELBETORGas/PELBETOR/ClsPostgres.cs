/*
 * Runs PostgreSQL work through Npgsql using only a connection string, which is either given
 * directly or read from the "App" entry of the configuration's connectionStrings. No connection is
 * kept between calls: each member opens its own connection and disposes it before returning, so
 * the string is the only shared state. Callers can check that the database is reachable, fill a
 * DataTable from a SQL text, or read a whole large object by its oid.
 */
using System;
using System.Configuration;
using System.Data;
using Npgsql;

namespace PELBETOR
{
    public class ClsPostgres
    {
        /// <summary>
        /// Kết nối tới cơ sở dữ liệu
        /// </summary>
        public class CmdOver
        {
            /// <summary>
            /// Cơ sở dữ liệu của chương trình (connectionStrings "App")
            /// </summary>
            public static CmdOver App
            {
                // A new CmdOver is built on every read. When the "App" entry is missing, the
                // connection string becomes an empty string instead of a null reference.
                get { return new CmdOver(ConfigurationManager.ConnectionStrings["App"]?.ConnectionString ?? ""); }
            }

            private readonly string connectionString;

            public CmdOver(string connectionString)
            {
                this.connectionString = connectionString;
            }

            /// <summary>
            /// True only when a connection actually opens. Any exception, such as a malformed
            /// string, an unreachable server or a failed login, is caught and gives false.
            /// </summary>
            public bool existDatabase
            {
                get
                {
                    try
                    {
                        using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
                        {
                            conn.Open();
                            return true;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            /// <summary>
            /// Fill opens the connection itself and closes it again afterwards. The SQL text runs
            /// exactly as given, with no parameters.
            /// </summary>
            public DataTable GetDataTable(string sql)
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
                using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sql, conn))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }

            public byte[] GetLargeObject(int noid)
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
                using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT lo_get(@noid::oid)", conn))
                {
                    cmd.Parameters.AddWithValue("noid", noid);
                    conn.Open();
                    object result = cmd.ExecuteScalar();
                    // A SQL NULL comes back as DBNull and is returned as null. Otherwise the bytea
                    // maps to a byte array.
                    return result == DBNull.Value ? null : (byte[])result;
                }
            }
        }
    }
}
