/*
 * Checks SiteNode's category export and import, and the paged listings that SiteContent, SiteNode
 * and SiteProgram give the other site. Import tests export on the main site, switch with UseSite
 * to the child and compare ZL_Node, ZL_Model, ZL_ModelField, ZL_UnionInfo and content-table
 * columns as joined strings. Mapping rows use ISTYPE 1 for categories, 3 for models, 12 for fields
 * and 4 for articles. Imports are run twice to show the second call updates or reuses what the
 * first made.
 */
using System.Collections.Generic;
using EvreTix.BLL;
using EvreTix.Model;
using Xunit;

namespace EvreTix.SiteServer.Tests
{
    public class NodeTests : SiteTest
    {
        private readonly SiteNode sn = new SiteNode();
        private readonly SiteModel sm = new SiteModel();

        [Fact]
        public void OutNodeIsReadBackByTrueoneNodeAndOneNode()
        {
            int modelId = Model("Article", "C_Article", "Title:TextType");
            M_Node node = new M_Node { NodeName = "News", ParentID = 3, NodePic = "n.png", OpenNew = true, ContentPageHtmlRule = 2, ContentModel = modelId.ToString() };
            new B_Node().AddNode(node);

            string xml = sn.OutNode(node.NodeID);
            M_Node one = sn.TrueoneNode(xml);
            // The first <Node> carries its model nested inside; the second, a plain copy, carries
            // none.
            List<M_Node> list = sn.oneNode(xml.Replace("</Node>", sm.OutModel(modelId) + "</Node>") + xml);

            Assert.StartsWith("<Node><NodeID>" + node.NodeID + "</NodeID><NodeName>News</NodeName>", Flat(xml).Trim());
            // ParentID 3 comes back as exported, and ContentModel reads back as 1, the Article's
            // id.
            Assert.Equal(new object[] { node.NodeID, "News", 3, "n.png", true, 2, "1" }, new object[] { one.NodeID, one.NodeName, one.ParentID, one.NodePic, one.OpenNew, one.ContentPageHtmlRule, one.ContentModel });
            Assert.Equal(2, list.Count);
            Assert.Equal("News/Article/Title", list[0].NodeName + "/" + list[0].ModelInfo[0].ModelName + "/" + list[0].ModelInfo[0].ModelField[0].FieldName);
            Assert.Empty(list[1].ModelInfo);
        }

        /// <summary>
        /// MustsendNandM's package from the main site: category News (under Parent) listing the
        /// models Article and Brief.
        /// </summary>
        private string Package()
        {
            Model("Article", "C_Article", "Title:TextType", "Body:MultipleHtmlType");
            Model("Brief", "C_Brief", "Note:TextType");
            M_Node news = Node("News", Node("Parent", 0, "").NodeID, "1,2");
            // The models are siblings of the <Node> under one <nodees> root, not nested in it.
            return "<nodees>" + sn.OutNode(news.NodeID) + sm.OutModel(1) + sm.OutModel(2) + "</nodees>";
        }

        [Fact]
        public void SendNandMImportsACategoryWithItsModelsThenUpdatesThemInPlace()
        {
            string package = Package();
            // The main site then edits Article: its description, the alias of Title and a new field.
            Run("update ZL_Model set Description='Changed' where ModelID=1; update ZL_ModelField set FieldAlias='Head' where FieldID=1");
            // Tag becomes main field 4.
            Run("insert into ZL_ModelField (ModelId, FieldName, FieldAlias, FieldType, OrderId) values (1, 'Tag', 'Tag', 'TextType', 3)");
            string edited = "<nodees>" + sn.OutNode(2) + sm.OutModel(1) + sm.OutModel(2) + "</nodees>";
            UseSite("child");
            Model("Own", "C_Own", "Intro:TextType");
            M_Node parent = Node("Home", Node("Top", 0, "").NodeID, "");
            // Maps the main site's Parent 1 to Home 2 as U_ID 1, which the final check skips.
            Run("insert into ZL_UnionInfo (MainID, ChildID, ISTYPE, SID) values (1, @p0, 1, 0)", parent.NodeID);

            Assert.True(sn.sendNandM(package));
            // Article and Brief become local models 2 and 3 after Own; table and node from
            // GetNodeXML agree.
            Assert.Equal("2,3|2,3", Joined("select ContentModel from ZL_Node where NodeID=3") + "|" + new B_Node().GetNodeXML(3).ContentModel);
            Assert.True(sn.sendNandM(edited));
            // The edited package updates in place, so ContentModel stays 2,3.
            Assert.Equal("2,3|2,3", Joined("select ContentModel from ZL_Node where NodeID=3") + "|" + new B_Node().GetNodeXML(3).ContentModel);

            // News became node 3 under Home, through the Parent mapping.
            Assert.Equal("3:News:2", Joined("select NodeID, NodeName, ParentID from ZL_Node where NodeID=3"));
            Assert.Equal("1:Own:C_Own:Owns,2:Article:C_Article:Changed,3:Brief:C_Brief:Briefs", Joined("select ModelID, ModelName, TableName, Description from ZL_Model"));
            // Title's alias changed in place, and Tag, sent as main field 4, became local field 5.
            Assert.Equal("1:1:Intro:Intro,2:2:Title:Head,3:2:Body:Body,4:3:Note:Note,5:2:Tag:Tag", Joined("select FieldID, ModelId, FieldName, FieldAlias from ZL_ModelField order by FieldID"));
            // In order: News 2→3, Article 1→2 and its fields, Brief 2→3 and its field, then Tag
            // 4→5 from the second call.
            Assert.Equal("2:3:1:0,1:2:3:0,1:2:12:0,2:3:12:0,2:3:3:0,3:4:12:0,4:5:12:0", Joined("select MainID, ChildID, ISTYPE, SID from ZL_UnionInfo where U_ID>1 order by U_ID"));
            Assert.Equal("ID:integer,Title:nvarchar,Body:ntext,Tag:nvarchar", Columns("C_Article"));
        }

        [Fact]
        public void InsertCNodeReusesItsMappingAndInsertNodeMapsTheLocalId()
        {
            Node("Parent", 0, "");
            // News is node 2 under Parent 1; the child site has only Home.
            string xml = sn.OutNode(Node("News", 1, "").NodeID);
            UseSite("child");
            Node("Home", 0, "");

            M_Node first = sn.InsertCNode(xml);
            // Both calls return node 2, and its unmapped parent becomes 0.
            M_Node again = sn.InsertCNode(xml);
            Assert.True(sn.InsertNode(xml, 5));
            // InsertNode adds one more node, 3, and the second call reuses it.
            Assert.True(sn.InsertNode(xml, 5));

            Assert.Equal(new object[] { 2, 2, 0 }, new object[] { first.NodeID, again.NodeID, first.ParentID });
            Assert.Equal("1:Home,2:News,3:News", Joined("select NodeID, NodeName from ZL_Node"));
            Assert.Equal("News", new B_Node().GetNodeXML(3).NodeName);
            // InsertCNode's row puts the main site's id first with SID 0; InsertNode's puts local
            // 3 first with SID 5.
            Assert.Equal("2:2:1:0,3:2:1:5", Joined("select MainID, ChildID, ISTYPE, SID from ZL_UnionInfo order by U_ID"));
        }

        [Fact]
        public void MustNodeCreatesThenUpdatesCategoriesModelsAndFields()
        {
            int modelId = Model("Article", "C_Article", "Title:TextType", "Body:MultipleHtmlType");
            int briefId = Model("Brief", "C_Brief", "Note:TextType");
            // Models are nested in each <Node>: News holds Article and Brief, Blog holds Article.
            string xml = sn.OutNode(Node("News", 0, modelId + "," + briefId).NodeID).Replace("</Node>", sm.OutModel(modelId) + sm.OutModel(briefId) + "</Node>");
            xml = (xml + sn.OutNode(Node("Blog", 0, modelId.ToString()).NodeID).Replace("</Node>", sm.OutModel(modelId) + "</Node>")).Replace("<ContentHtmlRule>0<", "<ContentHtmlRule>2<");
            // The member site has a category and models of its own; its model of table C_Brief has
            // other ids than the main site's Brief and a field Tip with the id of the sent Note.
            UseSite("child");
            Node("Home", 0, "");
            Model("Mine", "C_Brief", "Note:TextType", "Lead:TextType", "Tip:TextType");
            Model("Old", "C_Old");

            // Brief is matched to Mine by table name and Article becomes local model 3, so News,
            // node 2, lists 3,1.
            Assert.Equal("True", sn.MustNode(xml, 5));
            Assert.Equal("3,1", Joined("select ContentModel from ZL_Node where NodeID=2"));
            // Renames News to World, changes Article's description and two aliases, and adds field
            // Tag, id 9, to the Article nested in News.
            Assert.Equal("True", sn.MustNode(xml.Replace("News", "World").Replace("Articles", "Changed").Replace("<FieldAlias>Title", "<FieldAlias>Head").Replace("<FieldAlias>Note", "<FieldAlias>Memo")
                .Replace("</ModelField></Model><Model>", "</ModelField><ModelField><FieldID>9</FieldID><FieldName>Tag</FieldName><FieldType>TextType</FieldType></ModelField></Model><Model>"), 5));
            // Category 1 and model modelId are sender ids, mapped to 2 and 3.
            Assert.True(new SiteContent().mustChange("<Table><GeneralID>7</GeneralID><NodeID>1</NodeID><ModelID>" + modelId + "</ModelID><TableName>C_Article</TableName><Title>Hi</Title><child><Title>Hi</Title><Body>text</Body><Tag>t</Tag></child></Table>", 0));
            Assert.True(new SiteContent().mustChange("<Table><GeneralID>8</GeneralID><NodeID>1</NodeID><ModelID>" + briefId + "</ModelID><TableName>C_Brief</TableName><Title>Yo</Title><child><Note>n</Note><Lead>l</Lead><Tip>t</Tip></child></Table>", 0));

            // Both categories keep ContentHtmlRule 2, and Home is left as it was.
            Assert.Equal("1:Home::0,2:World:3,1:2,3:Blog:3:2", Joined("select NodeID, NodeName, ContentModel, ContentHtmlRule from ZL_Node"));
            M_Node world = new B_Node().GetNodeXML(2);
            Assert.Equal("World:3,1:2", world.NodeName + ":" + world.ContentModel + ":" + world.ContentPageHtmlRule);
            Assert.Equal("1:Brief:Briefs,2:Old:Olds,3:Article:Changed", Joined("select ModelID, ModelName, Description from ZL_Model"));
            // Note takes alias Memo, Tip keeps its own, and Tag has no alias, as none was sent.
            Assert.Equal("1:1:Note:Memo,2:1:Lead:Lead,3:1:Tip:Tip,4:3:Title:Head,5:3:Body:Body,6:3:Tag:", Joined("select FieldID, ModelId, FieldName, FieldAlias from ZL_ModelField"));
            // Each row has SID 0 though 5 was passed: models and fields first, then categories,
            // then Tag and the two articles.
            Assert.Equal("1:3:3:0,1:4:12:0,2:5:12:0,2:1:3:0,1:2:1:0,2:3:1:0,9:6:12:0,7:1:4:0,8:2:4:0", Joined("select MainID, ChildID, ISTYPE, SID from ZL_UnionInfo order by U_ID"));
            Assert.Equal("ID:integer,Title:nvarchar,Body:ntext,Tag:nvarchar", Columns("C_Article"));
            Assert.Equal("2:3:Hi:text:t", Joined("select c.NodeID, c.ModelID, a.Title, a.Body, a.Tag from ZL_CommonModel c join C_Article a on a.ID = c.ItemID where c.TableName = 'C_Article'"));
            Assert.Equal("1:n", Joined("select c.ModelID, b.Note from ZL_CommonModel c join C_Brief b on b.ID = c.ItemID where c.TableName = 'C_Brief'"));
            // Output gets a script alert naming C_Article.
            Assert.Contains("<script>alert('C_Article');</script>", Output.ToString());
        }

        [Fact]
        public void ListingsForTheOtherSide()
        {
            int modelId = Model("Article", "C_Article", "Body:TextType");
            int a = Article(modelId, 8, "One", "");
            int b = Article(modelId, 8, "Two", "");
            int c = Article(modelId, 9, "Three", "");
            // Marks article 2 as received, mapped from 100.
            Run("insert into ZL_UnionInfo (MainID, ChildID, ISTYPE, SID) values (100, @p0, 4, 0)", b);
            int articles = Run("insert into ZL_Program (ArticleS) values (@p0)", a + "," + c);
            int nodes = Run("insert into ZL_Program (ArticleS) values (@p0)", Node("News", 0, "").NodeID + "," + Node("Blog", 0, "").NodeID);

            Assert.Equal("<pageszie>1</pageszie><Title GID=\"1\"><![CDATA[One]]></Title><Title GID=\"3\"><![CDATA[Three]]></Title>", new SiteContent().ChildPleaseMain(3, articles, 1));
            // Category 8 holds One and Two, but Two has an ISTYPE 4 row and is left out.
            Assert.Equal("<pageszie>1</pageszie><Title GID=\"1\"><![CDATA[One]]></Title>", new SiteContent().MainPleaseChild(1, 8));
            Assert.Equal("<pageszie>1</pageszie><Title GID=\"1\"><![CDATA[News]]></Title><Title GID=\"2\"><![CDATA[Blog]]></Title>", sn.ChildPleaseMain(3, nodes, 1));
            Assert.Equal(sn.ChildPleaseMain(3, nodes, 1), new SiteProgram().ChildPleaseMain(3, nodes, 1));
            // Page 0 gives pageszie 0 and no titles.
            Assert.Equal("<pageszie>0</pageszie>", new SiteContent().ChildPleaseMain(3, articles, 0));
        }

        [Fact]
        public void OutProgramXmlListsFifteenChannelsAPage()
        {
            for (int i = 1; i <= 17; i++)
            {
                // Channels 1 to 16 have SID 3, and 17 has SID 4.
                Run("insert into ZL_Program (Fname, Type, SID) values (@p0, 1, @p1)", "P" + i, i == 17 ? 4 : 3);
            }
            SiteProgram sp = new SiteProgram();

            // Splitting on <Program> gives one piece more than the entries; 0 is
            // StringSplitOptions.None.
            Assert.Equal(15, sp.outProgramXml(3, 1).ToString().Split(new[] { "<Program>" }, 0).Length - 1);
            // Page 2 holds only channel 16, since 17 belongs to SID 4.
            Assert.Equal("<pageszie>2</pageszie><Program><F_ID>16</F_ID><Fname>P16</Fname><Type>1</Type></Program>", sp.outProgramXml(3, 2).ToString());
            Assert.Equal("<pageszie>0</pageszie>", sp.outProgramXml(3, 0).ToString());
        }

        [Fact]
        public void XmlNodeGivesTheCategoryTree()
        {
            M_Node news = Node("News", 0, "");
            Node("Sport", news.NodeID, "");
            Node("Blog", 0, "");

            // Children nest inside their parent's <Node> under a root of NodeID 0 named
            // SiteServer, so Sport sits inside News.
            Assert.Equal("<xml><Node><NodeID>0</NodeID><NodeName>SiteServer</NodeName><Node><NodeID>1</NodeID><NodeName>News</NodeName><Node><NodeID>2</NodeID><NodeName>Sport</NodeName></Node></Node><Node><NodeID>3</NodeID><NodeName>Blog</NodeName></Node></Node></xml>", sn.xmlNode(0).ToString());
        }
    }
}
