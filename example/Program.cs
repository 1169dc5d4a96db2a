using System;
using System.IO;
using EvreTix.BLL;
using EvreTix.BLL.Helper;
using EvreTix.Model;
using EvreTix.SiteServer;

namespace EvreTix.SiteServer.Example
{
    /// <summary>
    /// Imports a model with two fields, as received from member site 1, then exports it as the
    /// XML the other site is sent.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The web host's part: a new database made from the shipped schema, the node XML file
            // beside it.
            string dir = Path.Combine(Path.GetTempPath(), "siteserver-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            SqlHelper.ConnectionString = "Data Source=" + Path.Combine(dir, "site.db");
            B_Node.NodeXmlPath = Path.Combine(dir, "Node.xml");
            SqlHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "SiteServer.sql")));

            M_ModelInfo model = new M_ModelInfo { ModelID = 7, ModelName = "Article", TableName = "C_Article", Description = "News articles" };
            model.ModelField.Add(new M_ModelField { FieldID = 1, FieldName = "Title", FieldAlias = "Title", FieldType = "TextType", IsNotNull = true });
            model.ModelField.Add(new M_ModelField { FieldID = 2, FieldName = "Body", FieldAlias = "Body", FieldType = "MultipleHtmlType", OrderID = 1 });
            SiteModel sm = new SiteModel();
            sm.InsertMode(model, 1, 0);
            Console.WriteLine(sm.OutModel(new B_Model().GetMaxModelID()));
        }
    }
}
