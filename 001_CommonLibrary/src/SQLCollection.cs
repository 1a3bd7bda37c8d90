/*
 * Builds and runs SQL through one SqlCommand bound to the given connection and optional
 * transaction. The constructors that take a table name serve the query-building methods. These
 * turn comma-separated field and value strings into select, insert, update and delete text, with
 * one parameter per value. The other two constructors put the command in stored-procedure mode for
 * the methods in the last region. Every method first clears the shared command's parameters, so
 * calls on one instance must not overlap. Readers are returned open for the caller to close.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;

namespace CommonLibrary
{
    public class SQLCollection
    {
        SqlConnection Connection;
        string TableName;
        /// <summary>
        /// Every method reuses this one command. Each call replaces its text and parameters, while
        /// the connection, command type and transaction keep the values the constructor set.
        /// </summary>
        SqlCommand Command;
        SqlTransaction Transaction;
        /// <summary>
        /// Every list argument is split on this separator, so a field name or a string-packed value
        /// cannot itself contain a comma.
        /// </summary>
        private char[] spliter = new char[] { ',' };

        #region Constructor
        /// <summary>
        /// Opens the connection if it is closed, and no method here closes it, so the caller still
        /// owns it. The StoredProcedure command type makes this instance fit only the
        /// StoredProcedure region.
        /// </summary>
        public SQLCollection(SqlConnection Connection)
        {
            this.Connection = Connection;
            if (Connection.State == ConnectionState.Closed)
                Connection.Open();
            Command = new SqlCommand();
            Command.Connection = Connection;
            Command.CommandType = CommandType.StoredProcedure;
        }

        /// <summary>
        /// Same as the previous constructor, except that every command also runs inside trans,
        /// which has to belong to this connection.
        /// </summary>
        public SQLCollection(SqlConnection Connection, SqlTransaction trans)
        {
            this.Connection = Connection;
            if (Connection.State == ConnectionState.Closed)
                Connection.Open();
            Command = new SqlCommand();
            Command.Connection = Connection;
            Command.CommandType = CommandType.StoredProcedure;
            this.Transaction = trans;
            Command.Transaction = trans;
        }

        /// <summary>
        /// CommandType keeps its default of Text, as the query-building methods need. TableName is
        /// pasted into every statement they build.
        /// </summary>
        public SQLCollection(SqlConnection Connection, string TableName)
        {
            this.Connection = Connection;
            if (Connection.State == ConnectionState.Closed)
                Connection.Open();
            this.TableName = TableName;
            Command = new SqlCommand();
            Command.Connection = Connection;
        }

        public SQLCollection(SqlConnection Connection, SqlTransaction Transaction, string TableName)
        {
            this.Connection = Connection;
            if (Connection.State == ConnectionState.Closed)
                Connection.Open();
            this.TableName = TableName;
            Command = new SqlCommand();
            Command.Connection = Connection;
            this.Transaction = Transaction;
            Command.Transaction = Transaction;
        }
        #endregion
        #region [Normal Query]
        public SqlDataReader Select(string Fields, string FilterFields, string ParamValues)
        {
            Command.Parameters.Clear();
            SqlParameterCollection parameters = Command.Parameters;

            string[] filterFields = FilterFields.Split(spliter);
            string[] paramValues = ParamValues.Split(spliter);

            string query = "select " + Fields + " ";
            query += "from " + TableName + " ";
            // An empty FilterFields adds no where clause, and the split arrays go unused.
            if (FilterFields != "")
            {
                query += "where ";
                for (int i = 0; i < filterFields.Length; i++)
                {
                    string paramString = filterFields[i].Replace(" ", string.Empty);
                    query += "(" + filterFields[i] + " like @" + paramString + ")and";
                    parameters.AddWithValue("@" + paramString, paramValues[i]);
                }
                // Cuts the and left after the last condition.
                query = query.Remove(query.Length - "and".Length);
            }
            Command.CommandText = query;
            // The reader stays open on the shared command, and the caller has to close it.
            return Command.ExecuteReader();


        }

        /// <summary>
        /// Filter is appended verbatim after where, so it must be a complete SQL condition with its
        /// values written inline. No parameters are bound.
        /// </summary>
        public DataTable Select(string Fields, string Filter)
        {
            Command.Parameters.Clear();

            string query = "select " + Fields + " ";
            query += "from " + TableName + " ";
            if (Filter != "")
            {
                query += "where " + Filter;
            }
            Command.CommandText = query;
            SqlDataAdapter da = new SqlDataAdapter(Command);
            DataSet ds = new DataSet();
            // Fill runs on the connection that is already open and leaves it open. The table is
            // named Table and is read back by that name.
            da.Fill(ds, "Table");
            return ds.Tables["Table"];


        }

        public SqlDataReader Select(string Fields, string Filter, bool reader)
        {
            Command.Parameters.Clear();

            string query = "select " + Fields + " ";
            query += "from " + TableName + " ";
            if (Filter != "")
            {
                query += "where " + Filter;
            }
            Command.CommandText = query;
            return Command.ExecuteReader();
        }

        /// <summary>
        /// Builds the same query as the reader overload, but returns the first column of the first
        /// row, or null when no row matches.
        /// </summary>
        public object Select(string Fields, string FilterFields, string ParamValues, bool scalar)
        {
            Command.Parameters.Clear();
            SqlParameterCollection parameters = Command.Parameters;

            string[] filterFields = FilterFields.Split(spliter);
            string[] paramValues = ParamValues.Split(spliter);

            string query = "select " + Fields + " ";
            query += "from " + TableName + " ";
            if (FilterFields != "")
            {
                query += "where ";
                for (int i = 0; i < filterFields.Length; i++)
                {
                    string paramString = filterFields[i].Replace(" ", string.Empty);
                    query += "(" + filterFields[i] + " like @" + paramString + ")and";
                    parameters.AddWithValue("@" + paramString, paramValues[i]);
                }
                query = query.Remove(query.Length - "and".Length);
            }
            Command.CommandText = query;
            return Command.ExecuteScalar();


        }

        /// <summary>
        /// ParamValues is a list here, so values can contain commas or be non-string types.
        /// ReaderOrScalar true returns ExecuteScalar's object, and false returns an open
        /// SqlDataReader.
        /// </summary>
        public object Select(string Fields, string FilterFields, ArrayList ParamValues, bool ReaderOrScalar)
        {
            Command.Parameters.Clear();
            SqlParameterCollection parameters = Command.Parameters;

            string[] filterFields = FilterFields.Split(spliter);


            string query = "select " + Fields + " ";
            query += "from " + TableName + " ";
            if (FilterFields != "")
            {
                query += "where ";
                for (int i = 0; i < filterFields.Length; i++)
                {
                    string paramString = filterFields[i].Replace(" ", string.Empty);
                    query += "(" + filterFields[i] + " like @" + paramString + ")and";
                    parameters.AddWithValue("@" + paramString, ParamValues[i]);
                }
                query = query.Remove(query.Length - "and".Length);
            }
            Command.CommandText = query;
            if (ReaderOrScalar)
                return Command.ExecuteScalar();
            else
                return Command.ExecuteReader();

        }

        /// <summary>
        /// Order is appended verbatim after order by, for example "Name desc". It has to be
        /// non-empty, or the statement ends in a bare order by.
        /// </summary>
        public SqlDataReader Select(string Fields, string FilterFields, string ParamValues, string Order)
        {
            Command.Parameters.Clear();
            SqlParameterCollection parameters = Command.Parameters;

            string[] filterFields = FilterFields.Split(spliter);
            string[] paramValues = ParamValues.Split(spliter);

            string query = "select " + Fields + " ";
            query += "from " + TableName + " ";
            if (FilterFields != "")
            {
                query += "where ";
                for (int i = 0; i < filterFields.Length; i++)
                {
                    string paramString = filterFields[i].Replace(" ", string.Empty);
                    query += "(" + filterFields[i] + " like @" + paramString + ")and";
                    parameters.AddWithValue("@" + paramString, paramValues[i]);
                }
                query = query.Remove(query.Length - "and".Length);
            }
            query = query + " order by " + Order;
            Command.CommandText = query;
            return Command.ExecuteReader();

        }

        /// <summary>
        /// The ordered, filtered query from the previous overload, filled into a DataTable the same
        /// way Select(Fields, Filter) does.
        /// </summary>
        public DataTable Select(string Fields, string FilterFields, string ParamValues, string Order, bool dTable)
        {
            Command.Parameters.Clear();
            SqlParameterCollection parameters = Command.Parameters;

            string[] filterFields = FilterFields.Split(spliter);
            string[] paramValues = ParamValues.Split(spliter);

            string query = "select " + Fields + " ";
            query += "from " + TableName + " ";
            if (FilterFields != "")
            {
                query += "where ";
                for (int i = 0; i < filterFields.Length; i++)
                {
                    string paramString = filterFields[i].Replace(" ", string.Empty);
                    query += "(" + filterFields[i] + " like @" + paramString + ")and";
                    parameters.AddWithValue("@" + paramString, paramValues[i]);
                }
                query = query.Remove(query.Length - "and".Length);
            }
            query = query + " order by " + Order;
            Command.CommandText = query;


            SqlDataAdapter da = new SqlDataAdapter(Command);
            DataSet ds = new DataSet();
            da.Fill(ds, "Table");
            return ds.Tables["Table"];
        }

        /// <summary>
        /// The filtered query without ordering, returned as a filled DataTable.
        /// </summary>
        public DataTable Select(string Fields, string FilterFields, string ParamValues, bool dbTable, bool dTable)
        {
            Command.Parameters.Clear();
            SqlParameterCollection parameters = Command.Parameters;

            string[] filterFields = FilterFields.Split(spliter);
            string[] paramValues = ParamValues.Split(spliter);

            string query = "select " + Fields + " ";
            query += "from " + TableName + " ";
            if (FilterFields != "")
            {
                query += "where ";
                for (int i = 0; i < filterFields.Length; i++)
                {
                    string paramString = filterFields[i].Replace(" ", string.Empty);
                    query += "(" + filterFields[i] + " like @" + paramString + ")and";
                    parameters.AddWithValue("@" + paramString, paramValues[i]);
                }
                query = query.Remove(query.Length - "and".Length);
            }
            Command.CommandText = query;


            SqlDataAdapter da = new SqlDataAdapter(Command);
            DataSet ds = new DataSet();
            da.Fill(ds, "Table");
            return ds.Tables["Table"];
        }

        public int Insert(string Fields, string FieldValues)
        {
            Command.Parameters.Clear();
            SqlParameterCollection parameters = Command.Parameters;

            string[] fields = Fields.Split(spliter);
            string[] fieldValues = FieldValues.Split(spliter);

            string query = "insert into " + TableName + " (";

            for (int i = 0; i < fields.Length; i++)
            {
                query += fields[i] + ",";
            }
            query = query.Remove(query.Length - ",".Length);
            query += ") values (";
            // The value loop indexes fields[i], so extra values throw. Too few values leave the
            // column list longer than the value list, and the statement fails on the server.
            for (int i = 0; i < fieldValues.Length; i++)
            {
                query += "@" + fields[i].Replace(" ", string.Empty) + ",";
                parameters.AddWithValue("@" + fields[i].Replace(" ", string.Empty), fieldValues[i]);
            }
            query = query.Remove(query.Length - ",".Length);
            query += ") select isnull(SCOPE_IDENTITY(),0)";
            Command.CommandText = query;
            // SCOPE_IDENTITY returns a numeric value whose text, for example 42, parses as int.
            return int.Parse(Command.ExecuteScalar().ToString());

        }

        /// <summary>
        /// withIdentity false runs ExecuteNonQuery and returns the affected row count instead of an
        /// identity. A single-row insert returns 1.
        /// </summary>
        public int Insert(string Fields, ArrayList FieldValues, bool withIdentity)
        {
            Command.Parameters.Clear();
            SqlParameterCollection parameters = Command.Parameters;

            string[] fields = Fields.Split(spliter);

            string query = "insert into " + TableName + " (";

            for (int i = 0; i < fields.Length; i++)
            {
                query += fields[i] + ",";
            }
            query = query.Remove(query.Length - ",".Length);
            query += ") values (";
            for (int i = 0; i < FieldValues.Count; i++)
            {
                query += "@" + fields[i].Replace(" ", string.Empty) + ",";
                parameters.AddWithValue("@" + fields[i].Replace(" ", string.Empty), FieldValues[i]);
            }
            query = query.Remove(query.Length - ",".Length);
            if (withIdentity)
                query += ") select isnull(SCOPE_IDENTITY(),0)";
            else
                query += ")";
            Command.CommandText = query;
            if (withIdentity)
                return int.Parse(Command.ExecuteScalar().ToString());
            else
            {
                return Command.ExecuteNonQuery();
            }
        }

        public int Update(string FilterFields, string FilterFieldValues, string Fields, string FieldValues)
        {
            Command.Parameters.Clear();
            SqlParameterCollection parameters = Command.Parameters;

            string[] fields = Fields.Split(spliter);
            string[] filterFields = FilterFields.Split(spliter);
            string[] filterFieldValues = FilterFieldValues.Split(spliter);
            string[] fieldValues = FieldValues.Split(spliter);

            string query = "update " + TableName + " set ";
            for (int i = 0; i < fields.Length; i++)
            {
                query += fields[i] + "=@" + fields[i].Replace(" ", string.Empty) + ",";
                parameters.AddWithValue("@" + fields[i].Replace(" ", string.Empty), fieldValues[i]);
            }
            query = query.Remove(query.Length - ",".Length);
            query += " where ";
            for (int i = 0; i < filterFields.Length; i++)
            {
                string paramString = filterFields[i].Replace(" ", string.Empty);
                if (parameters.IndexOf("@" + paramString) == -1)
                    parameters.AddWithValue("@" + paramString, filterFieldValues[i]);
                else
                {
                    int x = 0;
                    while (parameters.IndexOf("@" + paramString + x) != -1)
                        x++;
                    parameters.AddWithValue("@" + paramString + x, filterFieldValues[i]);
                    paramString += x;
                }
                query += "(" + filterFields[i] + " like @" + paramString + ")and";
            }
            query = query.Remove(query.Length - "and".Length);
            Command.CommandText = query;
            // Returns the number of rows the update changed.
            return Command.ExecuteNonQuery();

        }
        /// <summary>
        /// FieldValues.Count decides how many set clauses are written, so Fields may name more
        /// columns than are used, but not fewer.
        /// </summary>
        public int Update(string FilterFields, string FilterFieldValues, string Fields, ArrayList FieldValues)
        {
            Command.Parameters.Clear();
            SqlParameterCollection parameters = Command.Parameters;

            string[] fields = Fields.Split(spliter);
            string[] filterFields = FilterFields.Split(spliter);
            string[] filterFieldValues = FilterFieldValues.Split(spliter);


            string query = "update " + TableName + " set ";
            for (int i = 0; i < FieldValues.Count; i++)
            {
                query += fields[i] + "=@" + fields[i].Replace(" ", string.Empty) + ",";
                parameters.AddWithValue("@" + fields[i].Replace(" ", string.Empty), FieldValues[i]);
            }
            query = query.Remove(query.Length - ",".Length);
            query += " where ";
            for (int i = 0; i < filterFields.Length; i++)
            {
                string paramString = filterFields[i].Replace(" ", string.Empty);
                if (parameters.IndexOf("@" + paramString) == -1)
                    parameters.AddWithValue("@" + paramString, filterFieldValues[i]);
                else
                {
                    int x = 0;
                    while (parameters.IndexOf("@" + paramString + x) != -1)
                        x++;
                    parameters.AddWithValue("@" + paramString + x, filterFieldValues[i]);
                    paramString += x;
                }
                query += "(" + filterFields[i] + " like @" + paramString + ")and";
            }
            query = query.Remove(query.Length - "and".Length);
            Command.CommandText = query;
            return Command.ExecuteNonQuery();

        }

        /// <summary>
        /// There is no empty-filter branch like the one in Select. An empty FilterFields produces (
        /// like @), which the server cannot parse.
        /// </summary>
        public int Delete(string FilterFields, string FilterFieldValues)
        {
            Command.Parameters.Clear();
            SqlParameterCollection parameters = Command.Parameters;

            string[] filterFields = FilterFields.Split(spliter);

            string[] filterFieldValues = FilterFieldValues.Split(spliter);

            string query = "delete from " + TableName;
            query += " where ";
            for (int i = 0; i < filterFields.Length; i++)
            {
                string paramString = filterFields[i].Replace(" ", string.Empty);
                query += "(" + filterFields[i] + " like @" + paramString + ")and";
                parameters.AddWithValue("@" + paramString, filterFieldValues[i]);
            }
            query = query.Remove(query.Length - "and".Length);
            Command.CommandText = query;
            // Returns the number of rows deleted.
            return Command.ExecuteNonQuery();

        }
        #endregion
        #region [StoredProcedure]
        /// <summary>
        /// Needs the command in StoredProcedure mode, which only the two constructors without a
        /// table name set. Names in Params are used as given and paired with ParamValues by
        /// position. scalar true uses ExecuteScalar, and false returns an open SqlDataReader.
        /// </summary>
        public object Select(string StoredProcedureName, ArrayList Params, ArrayList ParamValues, bool scalar)
        {
            Command.Parameters.Clear();
            Command.CommandText = StoredProcedureName;
            for (int i = 0; i < Params.Count; i++)
                Command.Parameters.AddWithValue(Params[i].ToString(), ParamValues[i]);
            if (scalar)
                return Command.ExecuteScalar();
            else
                return Command.ExecuteReader();
        }

        /// <summary>
        /// Runs the stored procedure and fills a DataTable with the result. Fill uses the open
        /// connection and leaves it open.
        /// </summary>
        public DataTable Select(string StoredProcedureName, ArrayList Params, ArrayList ParamValues)
        {
            Command.Parameters.Clear();
            Command.CommandText = StoredProcedureName;
            for (int i = 0; i < Params.Count; i++)
                Command.Parameters.AddWithValue(Params[i].ToString(), ParamValues[i]);
            SqlDataAdapter da = new SqlDataAdapter(Command);
            DataSet ds = new DataSet();
            da.Fill(ds, "Table");
            return ds.Tables["Table"];
        }
        #endregion
    }
}
