using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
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
            UseSite("main");
            SiteConfig.SiteOption.ServerType = "Server";
            SiteConfig.SiteOption.ServerApiUrl = "";
            // The application paths that the web host gives System.Web, which reads the
            // configuration through them once a request is current.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(Output));
        }

        /// <summary>
        /// Points the settings at the database and node XML file of the named site, made from the
        /// shipped schema on first use.
        /// </summary>
        protected void UseSite(string name)
        {
            string db = Path.Combine(dir, name + ".db");
            bool exists = File.Exists(db);
            SqlHelper.ConnectionString = "Data Source=" + db;
            B_Node.NodeXmlPath = Path.Combine(dir, name + ".xml");
            if (!exists)
            {
                SqlHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "SiteServer.sql")));
            }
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
        /// Adds a model with its content table and its required fields, each given as
        /// "FieldName:FieldType", and returns its ModelID.
        /// </summary>
        protected static int Model(string name, string table, params string[] fields)
        {
            new B_Model().AddModel(new M_ModelInfo { ModelName = name, TableName = table, Description = name + "s" });
            int modelId = new B_Model().GetMaxModelID();
            for (int i = 0; i < fields.Length; i++)
            {
                string[] field = fields[i].Split(':');
                new B_ModelField().Add(new M_ModelField { ModelID = modelId, FieldName = field[0], FieldAlias = field[0], FieldType = field[1], IsNotNull = true, OrderID = i });
                new B_ModelField().AddField(table, field[0], "ntext", "");
            }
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
        /// Adds a category to ZL_Node and the node XML file, as the site does, and returns it.
        /// </summary>
        protected static M_Node Node(string name, int parentId, string contentModel)
        {
            M_Node node = new M_Node { NodeName = name, ParentID = parentId, ContentModel = contentModel };
            new B_Node().AddNode(node);
            new B_Node().AddNodeXML(node);
            return node;
        }

        /// <summary>
        /// The XML without the indentation between elements.
        /// </summary>
        protected static string Flat(string xml)
        {
            return Regex.Replace(xml, @">\s+<", "><");
        }

        /// <summary>
        /// The rows of the query, each row's values joined by ":" and the rows by ",".
        /// </summary>
        protected static string Joined(string sql, params object[] values)
        {
            List<string> rows = new List<string>();
            foreach (DataRow dr in Rows(sql, values).Rows)
            {
                rows.Add(string.Join(":", dr.ItemArray));
            }
            return string.Join(",", rows);
        }

        /// <summary>
        /// The columns of the table, each as "name:type".
        /// </summary>
        protected static string Columns(string table)
        {
            return Joined("select name, lower(type) from pragma_table_info(@p0)", table);
        }

        /// <summary>
        /// Adds a member site at the address and returns its SID.
        /// </summary>
        protected static int Site(string siteIP)
        {
            return Run("insert into ZL_SitePas (SiteIP) values (@p0)", siteIP);
        }

        public virtual void Dispose()
        {
            HttpContext.Current = null;
            Directory.Delete(dir, true);
        }
    }
}
