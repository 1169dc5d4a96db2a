using System;
using System.Data;
using System.IO;
using System.Web;
using EvreTix.BLL;
using EvreTix.BLL.Helper;
using EvreTix.Components;
using EvreTix.Model;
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
            // The application paths that the web host gives System.Web, which reads the
            // configuration through them once a request is current.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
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

        /// <summary>
        /// Adds a model with its content table and one required HTML field, and returns its
        /// ModelID.
        /// </summary>
        protected static int Model(string name, string table, string field)
        {
            new B_Model().AddModel(new M_ModelInfo { ModelName = name, TableName = table });
            int modelId = new B_Model().GetMaxModelID();
            new B_ModelField().Add(new M_ModelField { ModelID = modelId, FieldName = field, FieldAlias = field, FieldType = "MultipleHtmlType", IsNotNull = true });
            new B_ModelField().AddField(table, field, "ntext", "");
            return modelId;
        }

        /// <summary>
        /// Adds an article of the model of table C_Article to the node and returns its GeneralID.
        /// </summary>
        protected static int Article(int modelId, int nodeId, string title, string body)
        {
            int itemId = Run("insert into C_Article (Body) values (@p0)", body);
            return Run("insert into ZL_CommonModel (NodeID, ModelID, ItemID, TableName, Title) values (@p0, @p1, @p2, 'C_Article', @p3)", nodeId, modelId, itemId, title);
        }

        /// <summary>
        /// Adds a member site at the address and returns its SID.
        /// </summary>
        protected static int Site(string siteIP)
        {
            return Run("insert into ZL_SitePas (SiteIP) values (@p0)", siteIP);
        }

        public void Dispose()
        {
            HttpContext.Current = null;
            Directory.Delete(dir, true);
        }
    }
}
