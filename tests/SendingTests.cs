/*
 * Drives the site classes that post content, nodes, models and programs to another site, against a
 * PeerSite stub whose recorded Requests pair each request's path and query (Key) with its body
 * (Value). Each test gets a fresh database holding one member site at the peer's address and the
 * Article model, so GeneralIDs, ModelIDs and item IDs start at 1. Setting SiteOption.ServerType to
 * "Client" and ServerApiUrl to ApiUrl changes which fields and query a call sends, and the base
 * class resets both before every test.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvreTix.Components;
using EvreTix.Model;
using EvreTix.SiteServer.Stubs;
using Xunit;

namespace EvreTix.SiteServer.Tests
{
    public class SendingTests : SiteTest
    {
        /// <summary>
        /// Calls that reach this peer return "true", the text the peer is built with.
        /// </summary>
        private readonly PeerSite peer = new PeerSite("true");
        private readonly int sid;
        private readonly int modelId;

        public SendingTests()
        {
            sid = Site(peer.SiteIP);
            // Article() always writes to C_Article, so this model's table and Body field must
            // match it. As the first model, it gets ModelID 1.
            modelId = Model("Article", "C_Article", "Body:MultipleHtmlType");
        }

        /// <summary>
        /// The body of request i, without the indentation between elements.
        /// </summary>
        private string Body(int i)
        {
            return Flat(peer.Requests[i].Value);
        }

        public override void Dispose()
        {
            // Closes the peer before the base class deletes the temporary database folder.
            peer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The peer's API page, used as ServerApiUrl where a call runs as Client.
        /// </summary>
        private string ApiUrl
        {
            get { return "http://" + peer.SiteIP + "/API/SitePortApi.aspx"; }
        }

        [Fact]
        public void SendContentIDPostsEachArticleWithItsContentRow()
        {
            int a = Article(modelId, 8, "One", "first body");
            int b = Article(modelId, 8, "Two", "Table of costs");

            new SiteContent().SendContentID(a + "," + b, sid);
            SiteConfig.SiteOption.ServerType = "Client";
            // As Client, the second call adds no requests to the peer, so both counted requests
            // come from the Server call, one per article, with the article id in GID.
            new SiteContent().SendContentID(a + "," + b, sid);

            Assert.Equal(2, peer.Requests.Count);
            Assert.Equal("/API/SitePortApi.aspx?InfoClass=12&Method=Getinfo&SID=" + sid + "&ServerType=Server&GID=" + b, peer.Requests[1].Key);
            Assert.StartsWith("<Table><GeneralID>" + a + "</GeneralID><NodeID>8</NodeID>", Body(0));
            Assert.Contains("<Title>One</Title>", Body(0));
            // The C_Article row closes each Table, and its ID is the ItemID that Article()
            // inserted, 1 and then 2.
            Assert.EndsWith("<child><ID>1</ID><Body>first body</Body></child></Table>", Body(0));
            Assert.EndsWith("<child><ID>2</ID><Body>Table of costs</Body></child></Table>", Body(1));
        }

        [Fact]
        public void ProContentPostsTheChannelsArticlesToTheJobsSite()
        {
            int a = Article(modelId, 8, "One", "Table of costs");
            int fid = Run("insert into ZL_Program (ArticleS, orderid, SiteNode, SID) values (@p0, 4, '8,9', 0)", a.ToString());
            // Creates job L_ID 1 for the peer's site, which supplies the SID and lid in the body,
            // even though the program's own SID column is 0.
            new SendList().SetListClass("0", 1, 0, sid.ToString(), fid, 1, "");

            Assert.Equal("true", new SiteContent().proContent(1, fid, 2));

            Assert.Single(peer.Requests);
            string body = Body(0);
            Assert.StartsWith("<InfoClass>1</InfoClass><FID>" + fid + "</FID><orderid>4</orderid><SID>" + sid + "</SID><ServerType>Server</ServerType><istype>2</istype><GID>" + a + "</GID><lid>1</lid><Table><GeneralID>" + a + "</GeneralID>", body);
            // SiteNode from the program is written into the Table after the article's columns and
            // before its content row.
            Assert.EndsWith("<SiteNode>8,9</SiteNode><child><ID>1</ID><Body>Table of costs</Body></child></Table>", body);
        }

        [Fact]
        public void ProContentOnAClientMapsNodeAndModelToTheMainSite()
        {
            int a = Article(modelId, 8, "One", "first body");
            int fid = Run("insert into ZL_Program (ArticleS, orderid, SiteNode) values (@p0, 4, '8')", a.ToString());
            new SendList().SetListClass("0", 1, 0, sid.ToString(), fid, 1, "");
            // Maps node 8 to 80 (ISTYPE 6) and the model to 70 (ISTYPE 7) for this site.
            Run("insert into ZL_UnionInfo (MainID, ChildID, ISTYPE, SID) values (80, 8, 6, @p0), (70, @p1, 7, @p0)", sid, modelId);
            SiteConfig.SiteOption.ServerType = "Client";
            SiteConfig.SiteOption.ServerApiUrl = ApiUrl;

            new SiteContent().proContent(1, fid, 2);

            Assert.Single(peer.Requests);
            // As Client, FID, orderid and SID move into the query string, and the Table carries
            // the mapped 80 and 70 instead of node 8 and the real ModelID.
            Assert.Equal("/API/SitePortApi.aspx?InfoClass=1&Method=Getinfo&FID=" + fid + "&orderid=4&SID=" + sid, peer.Requests[0].Key);
            Assert.StartsWith("<Table><GeneralID>" + a + "</GeneralID><NodeID>80</NodeID><ModelID>70</ModelID>", Body(0));
        }

        [Fact]
        public void ProContentSSendsTheChannelsTitlesInBatchesOfTwo()
        {
            // The five articles get GeneralIDs 1 to 5, all listed in ArticleS.
            string ids = string.Join(",", Enumerable.Range(1, 5).Select(i => Article(modelId, 8, "T" + i, "")));
            int fid = Run("insert into ZL_Program (ArticleS, orderid, SID) values (@p0, 4, @p1)", ids, sid);

            new SiteContent().proContentS(fid, 3);

            // Counts "<Title " in each body, so five titles in batches of two give 2, 2 and 1.
            Assert.Equal(new[] { 2, 2, 1 }, peer.Requests.Select(r => r.Value.Split(new[] { "<Title " }, 0).Length - 1));
            Assert.Equal("/API/SitePortApi.aspx?InfoClass=10&Method=Getinfo&FID=" + fid + "&orderid=4&SID=0&ServerType=Server&istype=3", peer.Requests[0].Key);
            Assert.Equal("<Title GID=\"5\"><![CDATA[T5]]></Title>", Body(2));
            // The peer's address followed by <br/> is written to the response captured in Output.
            Assert.Contains(peer.SiteIP + "<br/>", Output.ToString());
        }

        [Fact]
        public void RequestsReachTheOtherSiteAndReturnItsReply()
        {
            SiteConfig.SiteOption.ServerApiUrl = ApiUrl;
            // As Server, AccessProgram returns empty text and nothing reaches the peer, which the
            // request count below confirms.
            Assert.Equal("", new SiteProgram().AccessProgram(sid, 2));
            SiteConfig.SiteOption.ServerType = "Client";
            string head = "<orderid>1</orderid><SID>" + sid + "</SID>";
            // Array elements are evaluated in order, so call i pairs with Requests[i]. Bodies are
            // compared exactly as sent, without Flat.
            var calls = new[]
            {
                new { Reply = new SiteContent().AccessPleaseContent(sid, 5, 2), Url = "?Method=Getinfo", Body = "<InfoClass>13</InfoClass>" + head + "<ServerType>Client</ServerType><istype>2</istype><pagesize>2</pagesize><FID>5</FID>" },
                new { Reply = new SiteContent().MainPleaseContent(sid, "3,4"), Url = "?Method=Getinfo", Body = "<InfoClass>1</InfoClass><orderid>1</orderid><ServerType>Client</ServerType><istype>1</istype><SID>" + sid + "</SID><IDS>3,4</IDS>" },
                new { Reply = new SiteNode().AccessNode(sid), Url = "?InfoClass=2&Method=Getinfo", Body = "<InfoClass>2</InfoClass>" + head + "<ServerType>Client</ServerType><istype>1</istype>" },
                new { Reply = new SiteNode().ALLNodeInfo(sid, 7), Url = "?Method=Getinfo", Body = "<InfoClass>2</InfoClass>" + head + "<ServerType>Client</ServerType><istype>2</istype><nodeid>7</nodeid>" },
                new { Reply = new SiteNode().MainPleaseNode(sid, 7, 2), Url = "?Method=Getinfo", Body = "<InfoClass>1</InfoClass>" + head + "<ServerType>Server</ServerType><istype>2</istype><pagesize>2</pagesize><nodeid>7</nodeid>" },
                new { Reply = new SiteNode().AccessPleaseNode(sid, 5, 2), Url = "?Method=Getinfo", Body = "<InfoClass>13</InfoClass>" + head + "<ServerType>Client</ServerType><istype>3</istype><pagesize>2</pagesize><FID>5</FID>" },
                new { Reply = new SiteModel().ALLModelInfo(sid, 6), Url = "?Method=Getinfo", Body = "<InfoClass>4</InfoClass>" + head + "<ServerType>Server</ServerType><istype>2</istype><model>6</model>" },
                new { Reply = new SiteProgram().AccessProgram(sid, 2), Url = "?Method=Getinfo", Body = "<InfoClass>13</InfoClass>" + head + "<ServerType>Client</ServerType><istype>1</istype><pageszie>2</pageszie>" },
                new { Reply = new SiteProgram().AccessProgramIDS("3,4", "5", 1, sid), Url = "?Method=Getinfo", Body = "<InfoClass>13</InfoClass><orderid>1</orderid><ServerType>Client</ServerType><istype>4</istype><SID>" + sid + "</SID><FIDs>5</FIDs><IDS>3,4</IDS><Ftype>1</Ftype>" },
                new { Reply = new SiteProgram().MainPleaseProgram(5, 2, sid), Url = "?Method=Getinfo", Body = "<InfoClass>13</InfoClass>" + head + "<FID>5</FID><ServerType>Server</ServerType><istype>2</istype><pagesize>2</pagesize>" },
            };

            // Equal counts show that each call in the array posted exactly one request.
            Assert.Equal(calls.Length, peer.Requests.Count);
            for (int i = 0; i < calls.Length; i++)
            {
                Assert.Equal("true", calls[i].Reply);
                Assert.Equal("/API/SitePortApi.aspx" + calls[i].Url, peer.Requests[i].Key);
                Assert.Equal(calls[i].Body, peer.Requests[i].Value);
            }
        }

        [Fact]
        public void ProNodesSendsEachCategoryWithItsModelsAndFields()
        {
            int other = Model("Other", "C_Other", "Note:NumType");
            // Node n1 holds both models and n2 only the Article model, each given as a comma list
            // in ContentModel.
            int n1 = Run("insert into ZL_Node (NodeName, ContentModel) values ('News', @p0)", modelId + "," + other);
            int n2 = Run("insert into ZL_Node (NodeName, ContentModel) values ('Blog', @p0)", modelId.ToString());
            // Here the program's ArticleS lists node ids, not articles.
            int fid = Run("insert into ZL_Program (ArticleS, orderid, SID) values (@p0, 4, @p1)", n1 + "," + n2, sid);

            // The reply ends with 2, matching the two nodes, each posted as its own request.
            Assert.Equal("成功发送2", new SiteNode().proNodes(1, fid, 2));

            Assert.Equal("/API/SitePortApi.aspx?InfoClass=2&Method=Getinfo&FID=" + fid + "&orderid=4&SID=0&ServerType=Server&istype=2", peer.Requests[0].Key);
            string body = Body(0);
            Assert.StartsWith("<Node><NodeID>" + n1 + "</NodeID><NodeName>News</NodeName>", body);
            // ModelIDs 1 and 2 are written as literals: they are the Article model and Other,
            // created first and second in the fresh database, and each model carries its fields.
            Assert.Matches("^<Node>.*<Model><ModelID>1</ModelID>.*<ModelField>.*<FieldName>Body</FieldName>.*</ModelField></Model><Model><ModelID>2</ModelID>.*<FieldName>Note</FieldName>.*</ModelField></Model></Node>$", body);
            Assert.Matches("^<Node><NodeID>" + n2 + "</NodeID>.*<Model><ModelID>1</ModelID>.*</Model></Node>$", Body(1));
        }

        [Fact]
        public void MustsendNandMSendsANodeWithItsModelsOnce()
        {
            M_Node node = Node("News", 0, modelId.ToString());
            // PID becomes FID in the body, and L_ID becomes lid.
            M_SendList job = new M_SendList { L_ID = 9, LC_ID = node.NodeID, SID = sid, PID = 4, SendType = 2 };

            Assert.Equal("true", new SiteNode().MustsendNandM(job, 2));
            // Once a ZL_UnionInfo row of ISTYPE 1 maps the node for this site, the call posts
            // nothing and answers True with the job's lid.
            Run("insert into ZL_UnionInfo (MainID, ChildID, ISTYPE, SID) values (@p0, 50, 1, @p1)", node.NodeID, sid);
            Assert.Equal("<xml><return>True</return><lid>9</lid></xml>", new SiteNode().MustsendNandM(job, 2));

            Assert.Single(peer.Requests);
            string body = Body(0);
            Assert.StartsWith("<InfoClass>2</InfoClass><FID>4</FID><SID>" + sid + "</SID><ServerType>Server</ServerType><istype>2</istype><lid>9</lid><nodees><Node><NodeID>" + node.NodeID + "</NodeID>", body);
            // The node is followed by each of its models with their fields, all inside nodees.
            Assert.Matches("</Node><Model><ModelID>" + modelId + "</ModelID>.*<ModelField>.*</ModelField></Model></nodees>$", body);
        }

        [Fact]
        public void AnUnreachableSiteAnswersFalseAndTheNextArticleIsStillSent()
        {
            // Port 0 lets the system pick a free port. The thread accepts each connection, closes
            // it at once and counts it, until Stop makes AcceptTcpClient throw.
            TcpListener dead = new TcpListener(IPAddress.Loopback, 0);
            dead.Start();
            int attempts = 0;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = dead.AcceptTcpClient();
                        Interlocked.Increment(ref attempts);
                        client.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            int deadSid = Site("127.0.0.1:" + ((IPEndPoint)dead.LocalEndpoint).Port);
            int a = Article(modelId, 8, "One", "");
            int b = Article(modelId, 8, "Two", "");

            new SiteContent().SendContentID(a + "," + b, deadSid);

            // Two attempts show the second article was still posted after the first failed.
            Assert.Equal(2, attempts);
            // A direct Sendinfo to the same address answers "false".
            Assert.Equal("false", new SiteHelper().Sendinfo("http://" + new EvreTix.BLL.B_SitePas().GetSelectSID(deadSid).SiteIP + "/", "<x/>"));
            dead.Stop();
        }
    }
}
