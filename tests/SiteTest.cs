using System;
using System.Data;
using System.IO;
using System.Web;
using EvreTix.BLL;
using EvreTix.BLL.Helper;
using EvreTix.Components;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvreTix.SiteServer.Tests
{
    /// <summary>
    /// Each test gets a new database made from the shipped schema, a new node XML file, a Server
    /// site and a web request whose response text is kept in Output.
    /// </summary>
    public abstract class SiteTest : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "siteserver-" + Guid.NewGuid().ToString("N"));
        protected readonly StringWriter Output = new StringWriter();

        protected SiteTest()
        {
            Directory.CreateDirectory(dir);
            SqlHelper.ConnectionString = "Data Source=" + Path.Combine(dir, "site.db");
            B_Node.NodeXmlPath = Path.Combine(dir, "Node.xml");
            SqlHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "SiteServer.sql")));
            SiteConfig.SiteOption.ServerType = "Server";
            SiteConfig.SiteOption.ServerApiUrl = "";
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(Output));
        }

        protected static DataTable Rows(string sql, params object[] values)
        {
            return SqlHelper.ExecuteDataSet(sql, values).Tables[0];
        }

        protected static int Run(string sql, params object[] values)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar(sql + ";select last_insert_rowid();", values));
        }

        public void Dispose()
        {
            HttpContext.Current = null;
            Directory.Delete(dir, true);
        }
    }
}
