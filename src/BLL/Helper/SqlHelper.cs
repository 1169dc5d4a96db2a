using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Reflection;
using Mono.Data.Sqlite;

namespace EvreTix.BLL.Helper
{
    /// <summary>
    /// The database helper of every B_ class: runs SQL on the site's SQLite database, the values
    /// always as parameters @p0, @p1… in the order given.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// "Data Source=&lt;file&gt;", read from the host's connection string "SiteServer" on first
        /// use.
        /// </summary>
        public static string ConnectionString { get; set; } = ConfigurationManager.ConnectionStrings["SiteServer"]?.ConnectionString;

        private static SqliteCommand Command(SqliteConnection conn, string sql, object[] values)
        {
            SqliteCommand cmd = new SqliteCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// Runs the statements and returns the rows they changed.
        /// </summary>
        public static int ExecuteNonQuery(string sql, params object[] values)
        {
            using (SqliteConnection conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                return Command(conn, sql, values).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the statements and returns the first value of the first row.
        /// </summary>
        public static object ExecuteScalar(string sql, params object[] values)
        {
            using (SqliteConnection conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                return Command(conn, sql, values).ExecuteScalar();
            }
        }

        /// <summary>
        /// The rows of the query, as a DataSet whose table is named Table.
        /// </summary>
        public static DataSet ExecuteDataSet(string sql, params object[] values)
        {
            using (SqliteConnection conn = new SqliteConnection(ConnectionString))
            {
                DataSet ds = new DataSet();
                new SqliteDataAdapter(Command(conn, sql, values)).Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// Page p (from 1) of size rows of the table that match where (with value as @p0), sorted
        /// by orderField, ascending for orderType 0 and descending for any other; a page below 1
        /// gives none.
        /// </summary>
        public static DataSet GetPage(string table, string fields, int size, int page, string orderField, int orderType, string where, object value)
        {
            string sql = "select " + fields + " from " + table + " where " + where + " order by " + orderField + (orderType == 0 ? " asc" : " desc") + " limit @p1 offset @p2";
            return ExecuteDataSet(sql, value, page < 1 ? 0 : size, Math.Max(page - 1, 0) * size);
        }

        /// <summary>
        /// The SQL test that column is one of the ids in the comma list given as @p0.
        /// </summary>
        public static string InList(string column)
        {
            return "(',' || @p0 || ',') like ('%,' || " + column + " || ',%')";
        }

        /// <summary>
        /// A new T filled from the first row of ds, each property from the column of its name (or
        /// of its alias, given as "Property=Column"); a new T with its id 0 when there is no row.
        /// </summary>
        public static T ToModel<T>(DataSet ds, params string[] aliases) where T : new()
        {
            T item = new T();
            DataTable dt = ds.Tables[0];
            if (dt.Rows.Count == 0)
            {
                return item;
            }
            foreach (KeyValuePair<PropertyInfo, string> pair in Columns(typeof(T), dt.Columns, aliases))
            {
                object value = dt.Rows[0][pair.Value];
                if (value != DBNull.Value)
                {
                    pair.Key.SetValue(item, Convert.ChangeType(value, pair.Key.PropertyType));
                }
            }
            return item;
        }

        /// <summary>
        /// Inserts the model's values into the table's columns of the same names (or aliases), the
        /// key column aside, and returns the new key.
        /// </summary>
        public static int Insert(string table, string key, object model, params string[] aliases)
        {
            List<string> names = new List<string>();
            List<string> marks = new List<string>();
            List<object> values = new List<object>();
            foreach (KeyValuePair<PropertyInfo, string> pair in Columns(model.GetType(), TableColumns(table), aliases))
            {
                if (!string.Equals(pair.Value, key, StringComparison.OrdinalIgnoreCase))
                {
                    marks.Add("@p" + values.Count);
                    names.Add("[" + pair.Value + "]");
                    values.Add(pair.Key.GetValue(model));
                }
            }
            string sql = "insert into [" + table + "] (" + string.Join(",", names) + ") values (" + string.Join(",", marks) + ");select last_insert_rowid();";
            return Convert.ToInt32(ExecuteScalar(sql, values.ToArray()));
        }

        /// <summary>
        /// Writes the model's values into the row of the table whose key column holds the model's
        /// key.
        /// </summary>
        public static void Update(string table, string key, object model, params string[] aliases)
        {
            List<string> sets = new List<string>();
            List<object> values = new List<object>();
            object id = null;
            foreach (KeyValuePair<PropertyInfo, string> pair in Columns(model.GetType(), TableColumns(table), aliases))
            {
                if (string.Equals(pair.Value, key, StringComparison.OrdinalIgnoreCase))
                {
                    id = pair.Key.GetValue(model);
                }
                else
                {
                    sets.Add("[" + pair.Value + "]=@p" + values.Count);
                    values.Add(pair.Key.GetValue(model));
                }
            }
            values.Add(id);
            ExecuteNonQuery("update [" + table + "] set " + string.Join(",", sets) + " where [" + key + "]=@p" + (values.Count - 1), values.ToArray());
        }

        private static DataColumnCollection TableColumns(string table)
        {
            return ExecuteDataSet("select * from [" + table + "] limit 0").Tables[0].Columns;
        }

        /// <summary>
        /// Each property of type that has a column among columns, with that column's name.
        /// </summary>
        private static Dictionary<PropertyInfo, string> Columns(Type type, DataColumnCollection columns, string[] aliases)
        {
            Dictionary<PropertyInfo, string> result = new Dictionary<PropertyInfo, string>();
            foreach (PropertyInfo property in type.GetProperties())
            {
                string name = property.Name;
                foreach (string alias in aliases)
                {
                    if (alias.StartsWith(name + "="))
                    {
                        name = alias.Substring(name.Length + 1);
                    }
                }
                if (columns.Contains(name))
                {
                    result.Add(property, columns[name].ColumnName);
                }
            }
            return result;
        }
    }
}
