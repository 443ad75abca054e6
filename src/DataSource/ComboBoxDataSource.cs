/*
 * Feeds an NSComboBox straight from a SQLite table, running a fresh query for each count, row,
 * lookup or completion rather than caching. Every query goes through Query, which opens the shared
 * connection only if it is closed and closes it again afterward, and through WhereSql, whose
 * optional equality filters are bound as @W1 and @W2 parameters. Row positions come from ordering
 * by the display column, so the index-based calls and IndexOfItem agree on positions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AppKit;
using Foundation;
using Mono.Data.Sqlite;

namespace Web3Tool.DataSource {
    /// <summary>
    /// NSComboBox 的数据源: 显示 sqlite 表 tableName 的 displayField 列(按显示值排序),
    /// 可带一到两个 where 条件(字段 = 值). 查不到时 IDForIndex/ValueForIndex/IDForValue 返回 "".
    /// </summary>
    public class ComboBoxDataSource : NSComboBoxDataSource {
        private SqliteConnection conn;
        private string tableName = "";
        /// <summary>
        /// idField defaults to ID for the three-argument constructor; empty where fields mean no
        /// filter.
        /// </summary>
        private string idField = "ID";
        private string displayField = "";
        private string whereField = "";
        private string whereValue = "";
        private string whereField2 = "";
        private string whereValue2 = "";

        public ComboBoxDataSource(SqliteConnection conn, string tableName, string displayField) {
            this.conn = conn;
            this.tableName = tableName;
            this.displayField = displayField;
        }

        public ComboBoxDataSource(SqliteConnection conn, string tableName, string idField, string displayField, string whereField, string whereValue)
            : this(conn, tableName, displayField) {
            this.idField = idField;
            this.whereField = whereField;
            this.whereValue = whereValue;
        }

        public ComboBoxDataSource(SqliteConnection conn, string tableName, string idField, string displayField, string whereField, string whereValue, string whereField2, string whereValue2)
            : this(conn, tableName, idField, displayField, whereField, whereValue) {
            this.whereField2 = whereField2;
            this.whereValue2 = whereValue2;
        }

        /// <summary>
        /// where 条件(含 extraCondition), 值用参数 @W1/@W2 传入
        /// </summary>
        private string WhereSql(string extraCondition) {
            List<string> conditions = new List<string>();
            if (!string.IsNullOrEmpty(whereField)) {
                // Column names are bracketed into the SQL text while values go in as parameters;
                // for example, whereField ChainId with an extra condition gives " WHERE [ChainId]
                // = @W1 AND [Name] LIKE @VAL".
                conditions.Add("[" + whereField + "] = @W1");
            }
            if (!string.IsNullOrEmpty(whereField2)) {
                conditions.Add("[" + whereField2 + "] = @W2");
            }
            if (!string.IsNullOrEmpty(extraCondition)) {
                conditions.Add(extraCondition);
            }
            return conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions);
        }

        /// <summary>
        /// 执行查询, 返回每一行第一列的文本
        /// </summary>
        private List<string> Query(string sql, params KeyValuePair<string, string>[] parameters) {
            List<string> values = new List<string>();
            // Without a connection every query yields an empty list, so counts read 0 and lookups
            // return "".
            if (conn == null) {
                return values;
            }
            bool mustClose = false;
            try {
                // mustClose records that this call opened the connection, so a connection the
                // caller left open stays open.
                if (conn.State != ConnectionState.Open) {
                    mustClose = true;
                    conn.Open();
                }
                using (SqliteCommand cmd = conn.CreateCommand()) {
                    cmd.CommandText = sql;
                    // Parameters are added under the same tests WhereSql uses, so each placeholder
                    // in the SQL has a value.
                    if (!string.IsNullOrEmpty(whereField)) {
                        cmd.Parameters.AddWithValue("@W1", whereValue ?? "");
                    }
                    if (!string.IsNullOrEmpty(whereField2)) {
                        cmd.Parameters.AddWithValue("@W2", whereValue2 ?? "");
                    }
                    foreach (KeyValuePair<string, string> p in parameters) {
                        cmd.Parameters.AddWithValue(p.Key, p.Value ?? "");
                    }
                    using (SqliteDataReader reader = cmd.ExecuteReader()) {
                        while (reader.Read()) {
                            // Database nulls become empty strings, and every value is read as text
                            // from the first column.
                            values.Add(reader.IsDBNull(0) ? "" : reader[0].ToString());
                        }
                    }
                }
            } catch (Exception ex) {
                // Errors are logged and swallowed; the method then returns whatever rows were read
                // before the failure, often none.
                Console.WriteLine("ComboBoxDataSource " + tableName + ": " + ex.Message);
            } finally {
                if (mustClose) {
                    conn.Close();
                }
            }
            return values;
        }

        private string FirstOrEmpty(List<string> values) {
            return values.Count > 0 ? values[0] : "";
        }

        private string OrderSql {
            get { return " ORDER BY [" + displayField + "] ASC"; }
        }

        /// <summary>
        /// 记录数
        /// </summary>
        public int RecordCount {
            get {
                List<string> values = Query("SELECT count(*) FROM [" + tableName + "]" + WhereSql(null));
                // count(*) gives one row; an empty result from a failed query reads as 0.
                return values.Count > 0 ? Convert.ToInt32(values[0]) : 0;
            }
        }

        /// <summary>
        /// 第 index 行的 ID, 没有时返回 ""
        /// </summary>
        public string IDForIndex(nint index) {
            // Negative indexes return "" without querying.
            if (index < 0) {
                return "";
            }
            // Example: index 2 gives LIMIT 1 OFFSET 2, the third row in display order; an index
            // past the end returns "".
            return FirstOrEmpty(Query("SELECT [" + idField + "] FROM [" + tableName + "]" + WhereSql(null) + OrderSql + " LIMIT 1 OFFSET " + ((long)index).ToString()));
        }

        /// <summary>
        /// 第 index 行的显示值, 没有时返回 ""
        /// </summary>
        public string ValueForIndex(nint index) {
            if (index < 0) {
                return "";
            }
            return FirstOrEmpty(Query("SELECT [" + displayField + "] FROM [" + tableName + "]" + WhereSql(null) + OrderSql + " LIMIT 1 OFFSET " + ((long)index).ToString()));
        }

        /// <summary>
        /// 显示值为 value 的行的 ID, 没有时返回 ""
        /// </summary>
        public string IDForValue(string value) {
            // Exact match on the display value; when several rows share it, the first in display
            // order wins.
            return FirstOrEmpty(Query("SELECT [" + idField + "] FROM [" + tableName + "]" + WhereSql("[" + displayField + "] = @VAL") + OrderSql + " LIMIT 1",
                new KeyValuePair<string, string>("@VAL", value)));
        }

        public override nint ItemCount(NSComboBox comboBox) {
            // Runs the count query on each call, so a changed table shows up when the combo box
            // next asks.
            return RecordCount;
        }

        public override NSObject ObjectValueForItem(NSComboBox comboBox, nint index) {
            return new NSString(ValueForIndex(index));
        }

        public override nint IndexOfItem(NSComboBox comboBox, string value) {
            // Loads every display value and finds the position by list search, returning -1 when
            // absent; null input is searched as "".
            List<string> values = Query("SELECT [" + displayField + "] FROM [" + tableName + "]" + WhereSql(null) + OrderSql);
            return values.IndexOf(value ?? "");
        }

        public override string CompletedString(NSComboBox comboBox, string uncompletedString) {
            if (string.IsNullOrEmpty(uncompletedString)) {
                // Null or empty input is returned as is, with no query.
                return uncompletedString;
            }
            // Prefix search: "Bi" becomes "Bi%", and the first match in display order completes
            // the text; SQLite's default LIKE ignores ASCII case.
            List<string> values = Query("SELECT [" + displayField + "] FROM [" + tableName + "]" + WhereSql("[" + displayField + "] LIKE @VAL") + OrderSql + " LIMIT 1",
                new KeyValuePair<string, string>("@VAL", uncompletedString + "%"));
            return values.Count > 0 ? values[0] : uncompletedString;
        }
    }
}
