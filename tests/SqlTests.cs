/*
 * Runs the SQLCollection and SqlBridge helpers of CommonLibrary against the server that
 * SqlServerStandIn starts, which xUnit creates once for this class, so all tests share one
 * database and each works in a table named after itself. Each test seeds three people, may define
 * procedures, then checks what selects, inserts, updates, deletes, procedure calls and
 * transactions return or leave behind.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using CommonLibrary;
using Xunit;

namespace Tests
{
    public class SqlTests : IClassFixture<SqlServerStandIn>
    {
        readonly SqlServerStandIn server;

        public SqlTests(SqlServerStandIn server)
        {
            this.server = server;
        }

        // A table of its own for each test: Ali (Tehran, 30), Reza (Shiraz, 25), Sara (Tehran, 41); ids 1 to 3.
        SqlConnection People(string table, params string[] procedures)
        {
            var connection = server.Open("create table " + table + " (Id integer primary key, Name nvarchar(50), City nvarchar(50), Age int)");
            foreach (var person in new[] { new object[] { "Ali", "Tehran", 30 }, new object[] { "Reza", "Shiraz", 25 }, new object[] { "Sara", "Tehran", 41 } })
            {
                var insert = new SqlCommand("insert into " + table + " (Name, City, Age) values (@Name, @City, @Age)", connection);
                insert.Parameters.AddWithValue("@Name", person[0]);
                insert.Parameters.AddWithValue("@City", person[1]);
                insert.Parameters.AddWithValue("@Age", person[2]);
                insert.ExecuteNonQuery();
            }
            foreach (string procedure in procedures)
                new SqlCommand(procedure, connection).ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// The reader is disposed after reading because a SqlConnection without MARS allows one
        /// open reader at a time, and the next command on the connection would fail otherwise.
        /// </summary>
        static string[] Names(object reader)
        {
            var names = new List<string>();
            using (var rows = (SqlDataReader)reader)
                while (rows.Read())
                    names.Add(rows.GetString(0));
            return names.ToArray();
        }

        static int Count(SQLCollection table, string field, string value)
        {
            // Convert.ToInt32 accepts whatever numeric type count(*) arrives as; through the
            // server in stubs/SqlServer integers come back as 64-bit values.
            return System.Convert.ToInt32(table.Select("count(*)", field, value, true));
        }

        [Fact]
        public void TableQueriesInsertSelectUpdateAndDelete()
        {
            using (var connection = People("Queries"))
            {
                var people = new SQLCollection(connection, "Queries");
                // The seeded rows take ids 1 to 3, so the new row's id, returned by Insert, is 4;
                // once the row is deleted the scalar select gives null.
                int id = people.Insert("Name,City,Age", "Mina,Tabriz,19");
                Assert.Equal(4, id);
                people.Update("Id", id.ToString(), "City", "Karaj");
                Assert.Equal("Karaj", people.Select("City", "Id", id.ToString(), true));
                people.Delete("Id", id.ToString());
                Assert.Null(people.Select("City", "Id", id.ToString(), true));
            }
        }

        [Fact]
        public void LikeFiltersOverOneAndSeveralFields()
        {
            using (var connection = People("Filters"))
            {
                var people = new SQLCollection(connection, "Filters");
                // The value is a LIKE pattern: Teh% matches Ali and Sara, and with two fields the
                // values pair up by position, so City Tehran and Name S% leave only Sara.
                Assert.Equal(new[] { "Ali", "Sara" }, Names(people.Select("Name", "City", "Teh%")));
                Assert.Equal(new[] { "Sara" }, Names(people.Select("Name", "City,Name", "Tehran,S%")));
                // An ArrayList carries values of their own types, here the int 30; false returns a
                // reader, true the first column of the first row.
                Assert.Equal(new[] { "Ali" }, Names(people.Select("Name", "City,Age", new ArrayList { "Tehran", 30 }, false)));
                Assert.Equal("Ali", people.Select("Name", "City,Age", new ArrayList { "Tehran", 30 }, true));
                Assert.Equal(2, people.Select("Name", "City", "Tehran", false, true).Rows.Count);
            }
        }

        [Fact]
        public void RawFilterAndOrder()
        {
            using (var connection = People("Ordered"))
            {
                var people = new SQLCollection(connection, "Ordered");
                // Age > 26 keeps Ali (30) and Sara (41), and an empty filter keeps all three rows.
                Assert.Equal(2, people.Select("Name", "Age > 26").Rows.Count);
                Assert.Equal(3, people.Select("Name", "").Rows.Count);
                Assert.Equal(new[] { "Ali", "Sara" }, Names(people.Select("Name", "Age > 26", true)));
                // The last string is an order clause: Age desc gives Sara (41) before Ali (30),
                // and Age gives Reza (25), Ali (30), Sara (41).
                Assert.Equal(new[] { "Sara", "Ali" }, Names(people.Select("Name", "City", "Tehran", "Age desc")));
                Assert.Equal(new[] { "Reza", "Ali", "Sara" }, people.Select("Name", "", "", "Age", true).Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
            }
        }

        [Fact]
        public void InsertWithAndWithoutIdentity()
        {
            using (var connection = People("Inserts"))
            {
                var people = new SQLCollection(connection, "Inserts");
                // With true the new id comes back, 4; with false the test expects 1, and both
                // Tabriz rows are then present.
                Assert.Equal(4, people.Insert("Name,City,Age", new ArrayList { "Mina", "Tabriz", 19 }, true));
                Assert.Equal(1, people.Insert("Name,City,Age", new ArrayList { "Omid", "Tabriz", 22 }, false));
                Assert.Equal(2, Count(people, "City", "Tabriz"));
            }
        }

        [Fact]
        public void UpdateWithStringAndArrayListValues()
        {
            using (var connection = People("Updates"))
            {
                var people = new SQLCollection(connection, "Updates");
                // A string of values splits on commas to match the fields: Reza moves to Yazd at
                // 26, and Sara becomes Mina of Qom.
                people.Update("Name", "Reza", "City,Age", "Yazd,26");
                Assert.Equal(1, Count(people, "City", "Yazd"));
                people.Update("Name", "Sara", "Name,City", "Mina,Qom");
                Assert.Equal(1, Count(people, "Name", "Mina"));
                // the filter field is also set: Ali is renamed to Reza, and the old Reza stays as he is
                people.Update("Name", "Ali", "Name,Age", new ArrayList { "Reza", 31 });
                Assert.Equal(0, Count(people, "Name", "Ali"));
                Assert.Equal(2, Count(people, "Name", "Reza"));
                Assert.Equal(1, Count(people, "Age", "31"));
            }
        }

        [Fact]
        public void StoredProcedureAsScalarReaderAndTable()
        {
            using (var connection = People("Procedures", "create procedure ProceduresByCity @City nvarchar(50) as select Name from Procedures where City = @City order by Name"))
            {
                // Parameters are named with their @ here, while SqlBridge below gets City without
                // it; the server in stubs/SqlServer adds a missing @ itself.
                var parameters = new ArrayList { "@City" };
                var procedures = new SQLCollection(connection);
                // As a scalar the call gives the first row, Ali, since the procedure orders by
                // Name; Shiraz has one person, Reza.
                Assert.Equal("Ali", procedures.Select("ProceduresByCity", parameters, new ArrayList { "Tehran" }, true));
                Assert.Equal(new[] { "Ali", "Sara" }, Names(procedures.Select("ProceduresByCity", parameters, new ArrayList { "Tehran" }, false)));
                Assert.Equal(1, procedures.Select("ProceduresByCity", parameters, new ArrayList { "Shiraz" }).Rows.Count);
            }
        }

        [Fact]
        public void TransactionCommitKeepsAndRollbackDrops()
        {
            using (var connection = People("Transactions", "create procedure TransactionsAdd @Name nvarchar(50) as insert into Transactions (Name) values (@Name)"))
            {
                // The first transaction is committed, so Mina stays; in the second, both the
                // delete of Ali and the procedure's insert of Omid are rolled back, as the counts
                // below check.
                var transaction = connection.BeginTransaction();
                new SQLCollection(connection, transaction, "Transactions").Insert("Name,City,Age", "Mina,Tabriz,19");
                transaction.Commit();
                transaction = connection.BeginTransaction();
                new SQLCollection(connection, transaction, "Transactions").Delete("Name", "Ali");
                new SQLCollection(connection, transaction).Select("TransactionsAdd", new ArrayList { "@Name" }, new ArrayList { "Omid" }, true);
                transaction.Rollback();
                var people = new SQLCollection(connection, "Transactions");
                Assert.Equal(1, Count(people, "Name", "Mina"));
                Assert.Equal(1, Count(people, "Name", "Ali"));
                Assert.Equal(0, Count(people, "Name", "Omid"));
            }
        }

        [Fact]
        public void SqlDataSourceSelectsTheProcedureRows()
        {
            using (var connection = People("DataSource", "create procedure DataSourceByCity @City nvarchar(50) as select Name from DataSource where City = @City order by Name"))
            {
                SqlDataSource source = SqlBridge.GetSelectResult(connection, "DataSourceByCity", new ArrayList { "City" }, new ArrayList { "Tehran" });
                var rows = (DataView)source.Select(DataSourceSelectArguments.Empty);
                Assert.Equal(new[] { "Ali", "Sara" }, rows.Cast<DataRowView>().Select(r => (string)r["Name"]));
            }
        }

        [Fact]
        public void SqlErrorsReachTheCaller()
        {
            using (var connection = People("Errors"))
            {
                // A missing table and a missing procedure both surface as SqlException, and the
                // same connection still answers the next select with all three rows.
                Assert.Throws<SqlException>(() => new SQLCollection(connection, "Missing").Select("Name", ""));
                Assert.Throws<SqlException>(() => new SQLCollection(connection).Select("Missing", new ArrayList(), new ArrayList(), true));
                Assert.Equal(3, new SQLCollection(connection, "Errors").Select("Name", "").Rows.Count);
            }
        }
    }
}
