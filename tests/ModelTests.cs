/*
 * Checks SiteModel's export of a model as <Model> XML and its import, update and comparison on
 * another site. A test exports on the main site, switches with UseSite and imports on the child,
 * where an Other model made first pushes the new model's id to 2. Results are read back as joined
 * strings: fields through Fields, columns through Columns and mappings from ZL_UnionInfo, where
 * ISTYPE 3 rows map models and 12 rows map fields.
 */
using System.Linq;
using EvreTix.BLL;
using EvreTix.Model;
using Xunit;

namespace EvreTix.SiteServer.Tests
{
    public class ModelTests : SiteTest
    {
        private readonly SiteModel sm = new SiteModel();

        private static string Fields(int modelId)
        {
            // Each field as FieldID:FieldName:FieldType:FieldAlias, in FieldID order.
            return Joined("select FieldID, FieldName, FieldType, FieldAlias from ZL_ModelField where ModelId=@p0 order by FieldID", modelId);
        }

        [Fact]
        public void OutModelExportsTheModelWithItsFields()
        {
            // Old takes model id 1, so Article is model 2 while its Title is field 1.
            Model("Old", "C_Old");
            int id = Model("Article", "C_Article", "Title:TextType", "Count:NumType");
            Run("insert into ZL_UnionInfo (MainID, ChildID, ISTYPE, SID) values (90, @p0, 3, 0)", id);

            string xml = sm.OutModel(id);
            M_ModelInfo mi = sm.TrueoneMode(xml);

            // Fields are nested as <ModelField> elements, whose ModelId element has a lower-case
            // d.
            Assert.Matches("^<Model><ModelID>" + id + "</ModelID><ModelName>Article</ModelName>.*<ModelField><FieldID>1</FieldID><ModelId>" + id + "</ModelId><FieldName>Title</FieldName>.*</ModelField><ModelField>.*<FieldName>Count</FieldName>.*</ModelField></Model>$", Flat(xml));
            Assert.Equal(new object[] { id, "Article", "C_Article", "Articles" }, new object[] { mi.ModelID, mi.ModelName, mi.TableName, mi.Description });
            Assert.Equal("Title:TextType:True,Count:NumType:True", string.Join(",", mi.ModelField.Select(f => f.FieldName + ":" + f.FieldType + ":" + f.IsNotNull)));
            // 90 is a mapped id: the ISTYPE 3 row leads it to id, so both calls export the same
            // model.
            Assert.Equal(xml, sm.OutModel(90));
        }

        [Fact]
        public void InsertMModeAddsTheModelAndSwapsItIntoTheNode()
        {
            int id = Model("Article", "C_Article", "Title:TextType", "Count:NumType");
            M_ModelInfo mo = sm.TrueoneMode(sm.OutModel(id));
            UseSite("child");
            Model("Other", "C_Other", "Note:TextType");
            M_Node node = Node("News", 0, "7," + id);

            // The node's ContentModel held the main site's id 1; the new local model is 2.
            Assert.True(sm.InsertMMode(mo, 5, node.NodeID));

            Assert.Equal("2:Title:TextType:Title,3:Count:NumType:Count", Fields(2));
            Assert.Equal("ID:integer,Title:nvarchar,Count:int", Columns("C_Article"));
            // Model 1→2, then fields 1→2 and 2→3, main site id first, SID 5.
            Assert.Equal("1:2:3:5,1:2:12:5,2:3:12:5", Joined("select MainID, ChildID, ISTYPE, SID from ZL_UnionInfo order by U_ID"));
            Assert.Equal("7,2", new B_Node().GetNodeXML(node.NodeID).ContentModel);
            // The node from GetNodeXML and the table row both show the swap.
            Assert.Equal("7,2", Rows("select ContentModel from ZL_Node").Rows[0][0]);
        }

        [Fact]
        public void InsertModeAddsTheModelAndAppendsItToTheMappedNode()
        {
            int id = Model("Article", "C_Article", "Title:TextType", "Count:NumType");
            M_ModelInfo mo = sm.TrueoneMode(sm.OutModel(id));
            UseSite("child");
            Model("Other", "C_Other", "Note:TextType");
            M_Node node = Node("News", 0, "7");
            // Maps the main site's category 31 to the local node; InsertMode is then given it as
            // -31.
            Run("insert into ZL_UnionInfo (MainID, ChildID, ISTYPE, SID) values (@p0, 31, 1, 5)", node.NodeID);

            Assert.True(sm.InsertMode(mo, 5, -31));

            Assert.Equal("2:Title:TextType:Title,3:Count:NumType:Count", Fields(2));
            Assert.Equal("ID:integer,Title:nvarchar,Count:int", Columns("C_Article"));
            // Here the local id comes first: model 2 from 1, fields 2 from 1 and 3 from 2.
            Assert.Equal("2:1:3:5,2:1:12:5,3:2:12:5", Joined("select MainID, ChildID, ISTYPE, SID from ZL_UnionInfo where ISTYPE<>1 order by U_ID"));
            // The new model is appended to the node's ContentModel 7.
            Assert.Equal("7,2", new B_Node().GetNodeXML(node.NodeID).ContentModel);
        }

        [Fact]
        public void BackM_ModelInfoRenamesATakenTableName()
        {
            Model("Article", "C_Article");

            M_ModelInfo taken = sm.backM_ModelInfo(new M_ModelInfo { ModelName = "Article", TableName = "C_Article" });
            M_ModelInfo free = sm.backM_ModelInfo(new M_ModelInfo { ModelName = "Blog", TableName = "C_Blog" });

            // A taken name gets a three-digit suffix from 100 to 999 and the model name a 主站
            // prefix; a free name is left as is.
            Assert.Matches("^C_Article[1-9][0-9][0-9]$", taken.TableName);
            Assert.Equal("主站Article", taken.ModelName);
            Assert.Equal("C_Blog/Blog", free.TableName + "/" + free.ModelName);
        }

        [Fact]
        public void MainAndChildTellsHowTwoModelsDiffer()
        {
            string x = sm.OutModel(Model("Article", "C_Article", "Title:TextType", "Count:NumType"));
            // Brief's description is made to match Article's, so only its name, table and fields
            // differ.
            string brief = sm.OutModel(Model("Brief", "C_Brief", "Title:TextType")).Replace("Briefs", "Articles");

            // Each case changes one thing: none gives 0, Description 12, ModelType 2, a different
            // model with the same Description 12, a FieldType 9.
            Assert.Equal("0", sm.MainAndChild(x, x));
            Assert.Equal("12", sm.MainAndChild(x, x.Replace("Articles", "Others")));
            Assert.Equal("2", sm.MainAndChild(x, x.Replace("<ModelType>0</ModelType>", "<ModelType>1</ModelType>")));
            Assert.Equal("12", sm.MainAndChild(x, brief));
            Assert.Equal("9", sm.MainAndChild(x, x.Replace("NumType", "TextType")));
        }

        /// <summary>
        /// The child site's Article: its fields in another order, Extra added, new aliases and
        /// description.
        /// </summary>
        private string ChildArticle()
        {
            UseSite("child");
            int id = Model("Article", "C_Article", "Body:MultipleHtmlType", "Title:TextType", "Extra:TextType");
            Run("update ZL_Model set Description='Changed'");
            // SQLite's || appends ! to every alias.
            Run("update ZL_ModelField set FieldAlias=FieldName || '!'");
            string xml = sm.OutModel(id);
            UseSite("main");
            return xml;
        }

        [Fact]
        public void UpModeUpdatesTheModelFromTheChildSite()
        {
            int id = Model("Article", "C_Article", "Title:TextType", "Body:MultipleHtmlType");
            string child = ChildArticle();
            // Maps main field 1, Title, to the child's field 2, also Title.
            Run("insert into ZL_UnionInfo (MainID, ChildID, ISTYPE, SID) values (1, 2, 12, 5)");

            Assert.True(sm.UpMode(sm.OutModel(id), child, 5));
            Assert.True(sm.UpMode(sm.OutModel(id), child, 5));

            Assert.Equal("Changed", new B_Model().GetModelById(id).Description);
            // Fields keep the main site's ids and order but take the child's aliases, and Extra is
            // added as field 3.
            Assert.Equal("1:Title:TextType:Title!,2:Body:MultipleHtmlType:Body!,3:Extra:TextType:Extra!", Fields(id));
            Assert.Equal("ID:integer,Title:ntext,Body:ntext,Extra:nvarchar", Columns("C_Article"));
            // The second call adds nothing: only Extra got a new row, 3:3.
            Assert.Equal("1:2,3:3", Joined("select MainID, ChildID from ZL_UnionInfo where ISTYPE=12 and SID=5 order by U_ID"));
        }

        [Fact]
        public void UpCModeUpdatesTheMainModelAndItsNode()
        {
            Model("Old", "C_Old", "X:TextType");
            int id = Model("Article", "C_Article", "Title:TextType", "Body:MultipleHtmlType");
            M_Node node = Node("News", 0, "1,7");
            string child = ChildArticle();
            Run("insert into ZL_UnionInfo (MainID, ChildID, ISTYPE, SID) values (2, 2, 12, 0)");

            // Arguments are in the reverse order to UpMode: the child's XML first, then the local
            // model's.
            Assert.True(sm.UpCMode(child, sm.OutModel(id), node.NodeID));
            Assert.True(sm.UpCMode(child, sm.OutModel(id), node.NodeID));

            Assert.Equal("Changed", new B_Model().GetModelById(id).Description);
            // Old's field X is 1, so Extra becomes 4.
            Assert.Equal("2:Title:TextType:Title!,3:Body:MultipleHtmlType:Body!,4:Extra:TextType:Extra!", Fields(id));
            // With SID 0 the child's id comes first: the new row maps its Extra 3 to local 4.
            Assert.Equal("2:2,3:4", Joined("select MainID, ChildID from ZL_UnionInfo where ISTYPE=12 and SID=0 order by U_ID"));
            // The child's model id 1 in ContentModel 1,7 is swapped for local 2.
            Assert.Equal("2,7", new B_Node().GetNodeXML(node.NodeID).ContentModel);
        }
    }
}
