/*
 * Checks how SiteContent stores articles received from another site. Each test builds the received
 * <Table> XML with Received, then reads ZL_CommonModel, the content table, ZL_MultiNode and
 * ZL_UnionInfo back as strings. Every test starts with the constructor's Article model and the
 * sensitive word bad. In ZL_UnionInfo, ISTYPE 1 rows map categories, 3 models and 4 articles.
 * mustChange keeps the sender's id in MainID, while ChildmustChange keeps it in ChildID.
 */
using System;
using System.Collections;
using System.Data;
using EvreTix.Model;
using Xunit;

namespace EvreTix.SiteServer.Tests
{
    public class ImportTests : SiteTest
    {
        private readonly SiteContent sc = new SiteContent();
        private readonly int modelId;

        public ImportTests()
        {
            modelId = Model("Article", "C_Article", "Body:MultipleHtmlType");
            Run("insert into ZL_Sensitivity (Keyname) values ('bad')");
        }

        /// <summary>
        /// An article as SendContentID and proContent send it: its ZL_CommonModel row, the
        /// SiteNode list and its content-table row as child.
        /// </summary>
        private static string Received(int generalId, int nodeId, int modelId, string siteNode, string body)
        {
            // Body is the only content column, so the tests vary it to tell a first import from
            // later ones.
            return "<Table><GeneralID>" + generalId + "</GeneralID><NodeID>" + nodeId + "</NodeID><ModelID>" + modelId + "</ModelID><ItemID>7</ItemID>"
                + "<TableName>C_Article</TableName><Title>Hello</Title><Hits>3</Hits><CreateTime>2026-01-02T03:04:05+00:00</CreateTime><Status>99</Status>"
                + "<SiteNode>" + siteNode + "</SiteNode><child><ID>7</ID><Body>" + body + "</Body></child></Table>";
        }

        private static string Articles()
        {
            string s = "";
            // The join on ItemID shows each common row points at its own content-table row.
            foreach (DataRow dr in Rows("select * from ZL_CommonModel c join C_Article a on a.ID = c.ItemID order by GeneralID").Rows)
            {
                s += dr["GeneralID"] + "/" + dr["NodeID"] + "/" + dr["ModelID"] + "/" + dr["Title"] + "/" + dr["Hits"] + "/" + dr["Body"] + ";";
            }
            return s;
        }

        [Fact]
        public void MustChangeAddsThenUpdatesAReceivedArticle()
        {
            // Maps the sender's model 40 to modelId and its category 30 to 8.
            Run("insert into ZL_UnionInfo (MainID, ChildID, ISTYPE, SID) values (40, @p0, 3, 0), (30, 8, 1, 0)", modelId);

            Assert.True(sc.mustChange(Received(500, 30, 40, "8,9", "a bad word"), 0));
            // Same GeneralID 500 again, so the stored article is updated instead of added.
            Assert.True(sc.mustChange(Received(500, 30, 40, "8,9", "now bad"), 0));

            // 500 became local 1, category 30 became 8, model 40 became modelId and bad was
            // starred.
            Assert.Equal("1/8/" + modelId + "/Hello/3/now ***;", Articles());
            // SiteNode 8,9 gives two extra-node rows for article 1, and the second call adds none.
            Assert.Equal("1:8,1:9", Joined("select N_ItemID, N_NodeID from ZL_MultiNode order by ID"));
            // One article mapping row, sender's id first, SID 0.
            Assert.Equal("500:1:4:0", Joined("select MainID, ChildID, ISTYPE, SID from ZL_UnionInfo where ISTYPE=4"));
            Assert.Equal("", Output.ToString());
        }

        [Fact]
        public void MustChangeStarsSensitiveWordsInTextFieldsOnly()
        {
            int other = Model("Other", "C_Other", "Note:NumType");
            Assert.True(sc.mustChange(Received(500, 8, modelId, "", "a bad word"), 0));
            // Replacing Body> renames both tags of the child field to Note, and the table name
            // becomes C_Other.
            Assert.True(sc.mustChange(Received(501, 8, other, "", "bad").Replace("Body>", "Note>").Replace("C_Article", "C_Other"), 0));

            Assert.Equal("a *** word", Rows("select Body from C_Article").Rows[0][0]);
            // Note is NumType, so bad is kept as sent.
            Assert.Equal("bad", Rows("select Note from C_Other").Rows[0][0]);
        }

        [Fact]
        public void MustChangeReportsAnEmptyRequiredField()
        {
            sc.mustChange(Received(500, 8, modelId, "", ""), 0);

            // Body is required, so its empty value writes this message to Output.
            Assert.Equal("Body不能为空!", Output.ToString());
        }

        [Fact]
        public void ChildmustChangeAddsThenUpdatesAChildSitesArticle()
        {
            // Here MainID holds the local id: model 40 maps to modelId, category 30 to 8 through a
            // row of ISTYPE 99, and 31 to 10.
            Run("insert into ZL_UnionInfo (MainID, ChildID, ISTYPE, SID) values (@p0, 40, 3, 5), (8, 30, 99, 5), (10, 31, 1, 5)", modelId);

            Assert.True(sc.ChildmustChange(Received(500, 30, 40, "9", "bad"), 5));
            Assert.True(sc.ChildmustChange(Received(500, 30, 40, "9", "one"), 5));
            Assert.True(sc.ChildmustChange(Received(500, 30, 40, "9", "two"), 5));
            Assert.True(sc.ChildmustChange(Received(600, 31, 40, "", "other"), 5));

            // Three imports of 500 leave one article with the last body, and 600 in category 31
            // becomes article 2 in category 10.
            Assert.Equal("1/8/" + modelId + "/Hello/3/two;2/10/" + modelId + "/Hello/3/other;", Articles());
            // Article 1 gets 9 from SiteNode, then its own category 8; article 2, with an empty
            // SiteNode, gets none.
            Assert.Equal("1:9,1:8", Joined("select N_ItemID, N_NodeID from ZL_MultiNode order by ID"));
            // Local id first, then the sender's, each with SID 5.
            Assert.Equal("1:500:5,2:600:5", Joined("select MainID, ChildID, SID from ZL_UnionInfo where ISTYPE=4 order by U_ID"));
        }

        [Fact]
        public void ParsingKeepsDefaultsAndReadsTheFirstChild()
        {
            // A self-closed Title stays null and an empty Hits stays 0, while PdfLink and
            // Titlecolor, though absent, come back as empty strings.
            M_CommonData md = sc.oneCommonData("<Table><GeneralID>5</GeneralID><Title /><Hits></Hits><InfoID>x</InfoID></Table>");
            M_CommonData none = sc.oneCommonData("<Table />");
            // Only the first child is read: ID, Body and the empty Note, which becomes an empty
            // string.
            Hashtable ht = sc.ChildData("<Table><child><ID>1</ID><Body>first</Body><Note /></child><child><ID>2</ID><Body>second</Body></child></Table>");

            Assert.Equal(new object[] { 5, null, 0, "x", "", "" }, new object[] { md.GeneralID, md.Title, md.Hits, md.InfoID, md.PdfLink, md.Titlecolor });
            Assert.Equal(new object[] { 0, null, DateTime.MinValue }, new object[] { none.GeneralID, none.Title, none.CreateTime });
            Assert.Equal(3, ht.Count);
            Assert.Equal(new object[] { "1", "first", "" }, new[] { ht["ID"], ht["Body"], ht["Note"] });
        }
    }
}
