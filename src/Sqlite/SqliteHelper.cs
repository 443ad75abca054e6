/*
 * Thin helpers that run SQL on a SqliteConnection supplied by the caller. Both ExecuteNonQuery
 * overloads open a closed connection and close it again only if they opened it. ExecuteDataSet
 * closes the connection after every call, whatever state it was in before.
 */
using Mono.Data.Sqlite;
using System;
using System.Data;

namespace Web3Tool.Sqlite {

    public class SqliteHelper {

        public SqliteHelper() {

        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <returns>受影响的行数</returns>
        public static int ExecuteNonQuery(SqliteConnection conn, string sql) {
            // isClose records whether this method opened the connection, so a connection the
            // caller already had open stays open afterwards.
            bool isClose = false;
            if (conn.State != ConnectionState.Open) {
                isClose = true;
                conn.Open();
            }
            int recordsAffected;

            try {
                using (SqliteCommand sqliteCommand = conn.CreateCommand()) {
                    sqliteCommand.CommandText = sql;
                    recordsAffected = sqliteCommand.ExecuteNonQuery();
                }
            } finally {
                if (isClose)
                    conn.Close();
            }

            return recordsAffected;
        }

        /// <summary>
        /// Runs every statement in one transaction. Either all of them are committed, or on the
        /// first exception all are rolled back and 0 is returned, with the exception swallowed.
        /// </summary>
        public static int ExecuteNonQuery(SqliteConnection conn, params string[] sqlArr) {
            bool isClose = false;
            if (conn.State != ConnectionState.Open) {
                isClose = true;
                conn.Open();
            }
            int recordsAffected = 0;
            SqliteTransaction transaction = conn.BeginTransaction();
            try {
                for (int i = 0; i < sqlArr.Length; i++) {

                    using (SqliteCommand sqliteCommand = conn.CreateCommand()) {
                        sqliteCommand.CommandText = sqlArr[i];
                        // Overwritten on each pass, so the result is the row count of the last
                        // statement only. Statements touching 2, 5 and 1 rows return 1, and an
                        // empty array commits nothing and returns 0.
                        recordsAffected = sqliteCommand.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            } catch (System.Exception) {
                transaction.Rollback();
                recordsAffected = 0;
            } finally {
                transaction.Dispose();
                if (isClose) {
                    conn.Close();
                }
            }
            return recordsAffected;

        }

        /// <summary>
        /// 执行Select操作
        /// </summary>
        /// <returns>存有查询结果的dataSet对象</returns>
        public static DataSet ExecuteDataSet(SqliteConnection conn, string sql, object[] paramList) {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            if (paramList != null) {
                // The foreach casts each element to SqliteParameter, so an element of another type
                // throws InvalidCastException. A null list adds no parameters.
                foreach (SqliteParameter p in paramList) {
                    cmd.Parameters.Add(p);
                }
            }
            DataSet ds = new DataSet();

            if (conn.State == ConnectionState.Closed)
                conn.Open();
            SqliteDataAdapter adapter = new SqliteDataAdapter(cmd);
            try {
                adapter.Fill(ds);
            } finally {
                adapter.Dispose();
                cmd.Dispose();
                conn.Close();
            }
            return ds;
        }
    }
}
