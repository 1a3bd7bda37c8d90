/*
 * Wraps a stored procedure in an ASP.NET SqlDataSource. Its select parameters are built from two
 * parallel lists, matching names to values by index.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Collections;
namespace CommonLibrary
{
    public class SqlBridge
    {
        /// <summary>
        /// Only the connection string is taken from con. Values are passed as text, and an empty
        /// value reaches the procedure as an empty string rather than null. values needs at least
        /// as many items as parameters.
        /// </summary>
        public static SqlDataSource GetSelectResult(SqlConnection con, string storName, System.Collections.ArrayList parameters, System.Collections.ArrayList values)
        {
            SqlDataSource sqld = new SqlDataSource(con.ConnectionString, storName);
            sqld.SelectParameters.Clear();
            sqld.SelectCommandType = SqlDataSourceCommandType.StoredProcedure;
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    sqld.SelectParameters.Add(parameters[i].ToString(), values[i].ToString());
                    sqld.SelectParameters[parameters[i].ToString()].ConvertEmptyStringToNull = false;
                }
            }
            return sqld;
        }
    }
}
