/*
 * Exchanges categories (nodes), content models and model fields between sites as XML. Outgoing
 * methods look up a site record by SID, build a body of XML elements, post it with
 * SiteHelper.Sendinfo to that site's SitePortApi page and return the reply text; proNodes and
 * MustsendNandM also put local node, model and field data in that body. Incoming methods parse
 * received XML into M_Node, M_ModelInfo and M_ModelField objects (oneNode for a batch, TrueoneNode
 * for one Node), then create or update local nodes, models, fields and table columns. Each pairing
 * of a sender ID with a local ID is stored as a B_UnionInfo row, with ISTYPE 1 for nodes, 3 for
 * models and 12 for fields in this file. The mapping lookups rewrite IDs on the received objects
 * before the change* helpers copy those objects onto local ones, so that order has to be kept.
 */
using System;
using System.Data;
using EvreTix.Common;
using EvreTix.Model;
using EvreTix.BLL;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Web;
using EvreTix.Components;


namespace EvreTix.SiteServer
{
    /// <summary>
    /// Holds no state of its own besides the business-layer instances below, so each call works
    /// only from its arguments, the site configuration and the database.
    /// </summary>
    public class SiteNode
    {
        /// <summary>
        /// Business-layer helpers shared by the methods of one SiteNode; MustNode and xmlNode
        /// create their own instances of the same classes and do not use these fields.
        /// </summary>
        B_Program bp = new B_Program();
        B_Node bn = new B_Node();
        B_Model bm = new B_Model();
        B_ModelField bf = new B_ModelField();
        /// <summary>
        /// Used for the ID mapping rows: GetMainNodeID(id, type, sid) returns a row whose ChildID
        /// is read as the local ID, and code here treats U_ID above 0 as a hit.
        /// </summary>
        B_UnionInfo bu = new B_UnionInfo();
        B_SitePas bsp = new B_SitePas();
        /// <summary>
        /// Used only by ChildPleaseMain, for its paged read of ZL_Node rows.
        /// </summary>
        B_SiteInfoXMl bsx = new B_SiteInfoXMl();

        public SiteNode()
        { }

        /// <summary>
        /// Asks the site of sid for information: the body carries InfoClass 2, orderid 1, the SID,
        /// ServerType Client and istype 1, and the reply string comes back unchanged. The body is a
        /// run of elements with no root element, and the site record of sid decides which host is
        /// called.
        /// </summary>
        public string AccessNode(int sid)
        {
            SiteHelper sh = new SiteHelper();
            M_SitePas msp = bsp.GetSelectSID(sid);
            string content = "<InfoClass>2</InfoClass>";
            content = content + "<orderid>1</orderid>";
            content = content + "<SID>" + sid + "</SID>";
            content = content + "<ServerType>Client</ServerType>";
            content = content + "<istype>1</istype>";
            // This request repeats InfoClass 2 in the query string as well as the body;
            // ALLNodeInfo and MainPleaseNode send only Method=Getinfo in the query.
            string strData = sh.Sendinfo("http://" + msp.SiteIP + "/API/SitePortApi.aspx?InfoClass=2&Method=Getinfo", content);
            return strData;

        }

        /// <summary>
        /// Same request shape as AccessNode but with istype 2 and a nodeid element, so the remote
        /// side is asked about one node of the site of sid. The raw reply text is returned.
        /// </summary>
        public string ALLNodeInfo(int sid, int nodeid)
        {
            SiteHelper sh = new SiteHelper();
            M_SitePas msp = bsp.GetSelectSID(sid);
            string content = "<InfoClass>2</InfoClass>";
            content = content + "<orderid>1</orderid>";
            content = content + "<SID>" + sid + "</SID>";
            content = content + "<ServerType>Client</ServerType>";
            content = content + "<istype>2</istype>";
            content = content + "<nodeid>" + nodeid + "</nodeid>";
            string strData = sh.Sendinfo("http://" + msp.SiteIP + "/API/SitePortApi.aspx?Method=Getinfo", content);
            return strData;
        }

        /// <summary>
        /// Sends InfoClass 1 with ServerType Server, istype 2, a pagesize and a nodeid to the site
        /// of sid and returns its reply. The element order in the body follows the lines below:
        /// pagesize comes before nodeid.
        /// </summary>
        public string MainPleaseNode(int sid, int nodeid, int pagesize)
        {
            SiteHelper sh = new SiteHelper();
            M_SitePas msp = bsp.GetSelectSID(sid);
            string content = "<InfoClass>1</InfoClass>";
            content = content + "<orderid>1</orderid>";
            content = content + "<SID>" + sid + "</SID>";
            content = content + "<ServerType>Server</ServerType>";
            content = content + "<istype>2</istype>";
            content = content + "<pagesize>" + pagesize + "</pagesize>";
            content = content + "<nodeid>" + nodeid + "</nodeid>";
            string strData = sh.Sendinfo("http://" + msp.SiteIP + "/API/SitePortApi.aspx?Method=Getinfo", content);
            return strData;


        }

        /// <summary>
        /// Sends InfoClass 13 with istype 3, pagesize and FID. Unlike the three requests above, the
        /// URL comes from SiteConfig.SiteOption.ServerApiUrl plus ?Method=Getinfo rather than from
        /// the SiteIP of a site record.
        /// </summary>
        public string AccessPleaseNode(int sid, int fid, int pagesize)
        {
            SiteHelper sh = new SiteHelper();
            M_SitePas msp = bsp.GetSelectSID(sid);
            string content = "<InfoClass>13</InfoClass>";
            content = content + "<orderid>1</orderid>";
            content = content + "<SID>" + sid + "</SID>";
            content = content + "<ServerType>Client</ServerType>";
            content = content + "<istype>3</istype>";
            content = content + "<pagesize>" + pagesize + "</pagesize>";
            content = content + "<FID>" + fid + "</FID>";
            string strData = sh.Sendinfo(EvreTix.Components.SiteConfig.SiteOption.ServerApiUrl + "?Method=Getinfo", content);
            return strData;
        }

        /// <summary>
        /// Builds a reply fragment listing nodes for the program fid. It reads the program, asks
        /// GetPageListContent for ZL_Node with the columns NodeID,NodeName, the values 15 and
        /// pagesize, the key NodeID, 0 and the program's ArticleS, and turns each returned row into
        /// one Title element. The result has no root element and starts with the pagesize echo.
        /// </summary>
        public string ChildPleaseMain(int sid, int fid, int pagesize)
        {
            M_Program mp = bp.GetSelect(fid);
            StringBuilder againstr = new StringBuilder("");
            againstr.Append("<pageszie>" + pagesize + "</pageszie>");
            // Only the first table of the returned DataSet is read; an empty table leaves the
            // fragment holding just the pagesize element.
            DataTable dt = bsx.GetPageListContent("ZL_Node", "NodeID,NodeName", 15, pagesize, "NodeID", 0, mp.ArticleS).Tables[0];
            if (dt.Rows.Count > 0)
            {
                for (int s = 0; s < dt.Rows.Count; s++)
                {
                    // Each row becomes a Title whose GID attribute is the NodeID and whose text is
                    // the name in a CDATA section, so characters such as < and & in the name are
                    // sent as they are. For example row 7 named News gives <Title
                    // GID="7"><![CDATA[News]]></Title>.
                    againstr.Append("<Title GID=\"" + dt.Rows[s]["NodeID"] + "\"><![CDATA[" + dt.Rows[s]["NodeName"] + "]]></Title>");
                }
            }
            return againstr.ToString();
        }

        /// <summary>
        /// Pushes nodes to other sites. For every program row that bp.ProgramID returns for fid, it
        /// loads the nodes whose IDs are in the row's ArticleS list, builds for each node a Node
        /// element with its models and their fields nested inside, and posts that node alone to the
        /// row's site. The result text counts the posts whose reply DataConverter.CBool reads as
        /// true.
        /// </summary>
        public string proNodes(int lid, int fid, int type)
        {
            DataTable dtfid = bp.ProgramID(fid);
            int count = 0;
            if (dtfid.Rows.Count > 0)
            {
                StringBuilder sball = new StringBuilder();
                for (int i = 0; i < dtfid.Rows.Count; i++)
                {
                    // The SID and the node list come from the program row, so nodes of different
                    // rows can go to different sites.
                    int sid = DataConverter.CLng(dtfid.Rows[i]["SID"].ToString());
                    string nodeids = dtfid.Rows[i]["ArticleS"].ToString();
                    DataSet dsN = bn.GetProNodeS(nodeids);
                    XmlDocument xmlN = new XmlDocument();
                    // DataSet.GetXml writes one Table element per row inside a NewDataSet root,
                    // which is why the code below selects //Table and then renames Table tags.
                    xmlN.LoadXml(dsN.GetXml());
                    XmlNodeList xN = xmlN.SelectNodes("//Table");
                    foreach (XmlNode nX in xN)
                    {
                        //在这里处理每个节点
                        XmlNodeList xnl = nX.ChildNodes;
                        // conid stays "0" when the node row has no ContentModel value; otherwise
                        // it takes the whole text, which may be a list such as 5,9, and that text
                        // is passed to GetProModelS as it is.
                        string conid = "0";
                        foreach (XmlNode xn in xnl)
                        {
                            if (xn.Name == "ContentModel" && xn.HasChildNodes)
                            {
                                conid = xn.FirstChild.InnerText;
                            }
                        }
                        DataSet dsM = bm.GetProModelS(conid);
                        XmlDocument xmlM = new XmlDocument();
                        xmlM.LoadXml(dsM.GetXml());
                        XmlNodeList xM = xmlM.SelectNodes("//Table");
                        // Created per node, so the models of one node are not carried into the
                        // Node element of the next.
                        StringBuilder sbmsub = new StringBuilder();
                        foreach (XmlNode nM in xM)
                        {
                            //在这里处理每个节点
                            XmlNode mtest = nM.SelectSingleNode("//ModelID");
                            if (mtest != null)
                            {
                                // The first child of the model row is taken as the model ID for
                                // the field lookup, so this depends on the ID column coming first
                                // in what GetProModelS returns.
                                DataSet dsMF = bf.GetProModelFieldS(nM.FirstChild.InnerText);
                                XmlDocument xmlMF = new XmlDocument();
                                xmlMF.LoadXml(dsMF.GetXml());
                                XmlNodeList xmf = xmlMF.SelectNodes("//Table");
                                StringBuilder sbsub2 = new StringBuilder();
                                foreach (XmlNode nmf in xmf)
                                {
                                    // Each field row is renamed from Table to ModelField, giving
                                    // <ModelField>...</ModelField> entries in row order.
                                    sbsub2.Append(nmf.OuterXml.Replace("<Table>", "<ModelField>").Replace("</Table>", "</ModelField>"));
                                }
                                // The closing tag of the model row is replaced by the field XML
                                // followed by </Model>, which nests the fields inside their model:
                                // <Model>model columns<ModelField>...</ModelField></Model>.
                                sbmsub.Append(nM.OuterXml.Replace("<Table>", "<Model>").Replace("</Table>", sbsub2.ToString() + "</Model>"));
                                // Cleared so the next model row starts with no fields.
                                sbsub2.Remove(0, sbsub2.Length);
                            }
                        }
                        // Same replacement one level up: the node's columns are followed by its
                        // Model elements before </Node>, so one post carries node, models and
                        // fields together.
                        sball.Append(nX.OuterXml.Replace("<Table>", "<Node>").Replace("</Table>", sbmsub.ToString() + "</Node>"));
                        SiteHelper sh = new SiteHelper();
                        // "false" is kept as the reply when this site is not configured as Server,
                        // so no post is made and the count does not grow for that node.
                        string strData = "false";
                        if (EvreTix.Components.SiteConfig.SiteOption.ServerType == "Server")
                        {
                            //方便SiteHelper直接作客户端使用了
                            M_SitePas msp = bsp.GetSelectSID(sid);
                            // The query string carries the program row's F_ID and orderid, SID=0,
                            // ServerType=Server and istype set to type; the body is the single
                            // Node element built above.
                            strData = sh.Sendinfo("http://" + msp.SiteIP + "/API/SitePortApi.aspx?InfoClass=2&Method=Getinfo&FID=" + dtfid.Rows[i]["F_ID"].ToString() + "&orderid=" + dtfid.Rows[i]["orderid"].ToString() + "&SID=0&ServerType=Server&istype=" + type, sball.ToString());
                        }
                        // A reply that CBool reads as true, such as True, counts as one node sent.
                        if (DataConverter.CBool(strData))
                        {
                            count++;
                        }
                        // Cleared after every post, so each request body holds exactly one node.
                        sball.Remove(0, sball.Length);
                    }
                }
            }
            // For example three accepted posts give 成功发送3; with no program rows the count stays 0.
            return "成功发送" + count.ToString();
        }

        /// <summary>
        /// Applies one received node and its models. InsertCNode maps or creates the local node;
        /// then each model ID in the node's ContentModel list is handled: with a type-3 mapping at
        /// SID 0 the matching Model element is applied through SiteModel.UpCMode, otherwise it is
        /// parsed, passed through backM_ModelInfo and inserted through InsertMMode. Finally the
        /// stored node's ContentModel is rewritten to local IDs. Returns false if the node could
        /// not be created or any model step returned false; a failed model does not stop the
        /// others.
        /// </summary>
        public bool sendNandM(string Xcontent)
        {
            bool re = true;
            SiteModel sm = new SiteModel();
            XmlDocument xmlOne = new XmlDocument();
            // With no resolver, LoadXml does not fetch external resources named in the received
            // text.
            xmlOne.XmlResolver = null;
            xmlOne.LoadXml(Xcontent);
            // The first Node element anywhere in the text is used; Xcontent needs one, because a
            // missing Node makes xn null and the next line throws.
            XmlNode xn = xmlOne.SelectSingleNode("//Node");
            XmlNodeList xnlist = xmlOne.SelectNodes("//Model");
            M_Node mnode = InsertCNode(xn.OuterXml);
            // InsertCNode reports a failed create as NodeID 0; a mapped or newly created node
            // comes back with its local NodeID.
            if (mnode.NodeID == 0)
            {
                re = false;
            }
            else
            {
                // ContentModel here still holds the sender's model IDs; empty entries are dropped,
                // so "5,,9" gives two entries, 5 and 9.
                string[] contentmodel = mnode.ContentModel.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (contentmodel.Length > 0)
                {
                    for (int n = 0; n < contentmodel.Length; n++)
                    {
                        // Looked up as a type-3 mapping at SID 0 using the sender's model ID, so
                        // each entry is checked against the mappings stored without a site.
                        M_UnionInfo mu = bu.GetMainNodeID(DataConverter.CLng(contentmodel[n]), 3, 0);
                        if (mu.U_ID > 0)
                        {
                            if (xnlist.Count > 0)
                            {
                                foreach (XmlNode xn1 in xnlist)
                                {
                                    // Model elements are matched by comparing their ModelID text
                                    // with the list entry as strings, so "9" matches 9 but "09"
                                    // does not. Each Model element needs a ModelID child, or
                                    // SelectSingleNode returns null and InnerText throws.
                                    if (xn1.SelectSingleNode("ModelID").InnerText == contentmodel[n])
                                    {
                                        string sqlmodel = sm.OutModel(DataConverter.CLng(contentmodel[n]));
                                        string xmlmodel = xn1.OuterXml;
                                        // UpCMode gets the received Model XML, what
                                        // SiteModel.OutModel returns for the same ID, and the
                                        // local node ID; a false result marks the whole call false
                                        // while the loop carries on.
                                        if (!sm.UpCMode(xmlmodel, sqlmodel, mnode.NodeID))
                                        {
                                            re = false;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (xnlist.Count > 0)
                            {
                                foreach (XmlNode xn1 in xnlist)
                                {
                                    if (xn1.SelectSingleNode("ModelID").InnerText == contentmodel[n])
                                    {
                                        // The received Model element is parsed by TrueoneMode and
                                        // then passed through backM_ModelInfo before InsertMMode
                                        // receives it together with 0 and the local node ID.
                                        M_ModelInfo mi = sm.TrueoneMode(xn1.OuterXml);
                                        mi = sm.backM_ModelInfo(mi);
                                        if (!sm.InsertMMode(mi, 0, mnode.NodeID))
                                        {
                                            re = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The category's list is written once, from the received list in its order:
                    // each sender ID becomes the local ID it is mapped to, so an ID that was just
                    // written is never replaced again. An ID with no mapping is kept as received.
                    for (int n = 0; n < contentmodel.Length; n++)
                    {
                        // The mapping is read again here instead of reusing the first loop's
                        // result, so the rows as they stand after the first loop decide each local
                        // ID.
                        M_UnionInfo mm = bu.GetMainNodeID(DataConverter.CLng(contentmodel[n]), 3, 0);
                        if (mm.U_ID > 0)
                        {
                            contentmodel[n] = mm.ChildID.ToString();
                        }
                    }
                    // The node is read back by its local ID so that only ContentModel changes on
                    // the stored record. For example a received list "5,9" where 9 maps to local
                    // 20 and 5 has no mapping is saved as "5,20".
                    M_Node cnode = bn.GetNodeXML(mnode.NodeID);
                    cnode.ContentModel = string.Join(",", contentmodel);
                    bn.UpdateNode(cnode);
                    // UpdateNode and UpdateNodeXML get the same object, matching the paired
                    // AddNode and AddNodeXML calls used when nodes are created in this file.
                    bn.UpdateNodeXML(cnode);
                }
            }
            return re;
        }

        /// <summary>
        /// Builds an xml document for the site sid: a Node with NodeID 0 and the name SiteServer is
        /// opened, B_Node.XMLTreeNode appends under it starting from parent 0, and the Node and xml
        /// tags are closed after it. The builder is returned rather than a string.
        /// </summary>
        public StringBuilder xmlNode(int sid)
        {
            B_Node node = new B_Node();
            node.GetNodeListXML(0);
            StringBuilder strXml = new StringBuilder("<xml>");
            strXml.Append("<Node>");
            strXml.Append("<NodeID>0</NodeID>");
            strXml.Append("<NodeName>SiteServer</NodeName>");
            // XMLTreeNode takes the builder and returns one, and the returned builder is the one
            // the closing tags are appended to.
            strXml = node.XMLTreeNode(strXml, 0, sid);
            strXml.Append("</Node>");
            strXml.Append("</xml>");
            return strXml;
        }

        //导入最外层的栏目
        public string MustsendNandM(M_SendList ms, int istype)
        {
            // Sends one entry of a send list: ms.LC_ID is the local node and ms.SID the target
            // site. A type-1 mapping row for that node and site makes it return an xml reply with
            // return True and ms.L_ID without sending. Otherwise it exports the node with OutNode
            // and each of its models with SiteModel.OutModel and, when this site is configured as
            // Server, posts them and returns the reply; if not Server the result stays False.
            SiteModel sm = new SiteModel();
            //提交
            int nodeid = ms.LC_ID;
            int sid = ms.SID;
            string re = "False";
            SiteHelper sh = new SiteHelper();
            // The node is read before the mapping check because its ContentModel list is needed to
            // pick the models to export.
            M_Node mnode = bn.GetNodeXML(nodeid);
            M_UnionInfo mu = bu.GetMainNodeID(nodeid, 1, sid);
            if (mu.U_ID > 0)
            {
                re = "<xml><return>True</return>";
                re = re + "<lid>" + ms.L_ID + "</lid></xml>";
            }
            else
            {
                string lstr = OutNode(nodeid);
                StringBuilder sb = new StringBuilder();
                // Models are exported in list order; for example ContentModel "5,9" appends
                // OutModel(5) and then OutModel(9).
                string[] contentmodel = mnode.ContentModel.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (contentmodel.Length > 0)
                {
                    for (int n = 0; n < contentmodel.Length; n++)
                    {
                        sb.Append(sm.OutModel(DataConverter.CLng(contentmodel[n])));
                    }
                }
                if (EvreTix.Components.SiteConfig.SiteOption.ServerType == "Server")
                {
                    M_SitePas msp = bsp.GetSelectSID(sid);
                    string content = "<InfoClass>2</InfoClass>";
                    // The request carries ms.PID as FID, ms.SendType as istype and ms.L_ID as lid,
                    // so the reply can be tied back to the send-list entry.
                    content = content + "<FID>" + ms.PID + "</FID>";
                    content = content + "<SID>" + sid + "</SID>";
                    content = content + "<ServerType>Server</ServerType>";
                    content = content + "<istype>" + ms.SendType + "</istype>";
                    content = content + "<lid>" + ms.L_ID + "</lid>";
                    // The body is the request elements followed by a nodees element that holds the
                    // node XML and then the model texts.
                    re = sh.Sendinfo("http://" + msp.SiteIP + "/API/SitePortApi.aspx?Method=Getinfo", content + "<nodees>" + lstr + sb.ToString() + "</nodees>");
                }
            }
            return re;
        }

        /// <summary>
        /// Turns received text into a list of nodes. The text is wrapped in a Nodes root so several
        /// top-level Node elements load as one document; every Node found at any depth becomes an
        /// M_Node. Child elements with no content are skipped and names not listed below are
        /// ignored, so those properties keep their M_Node defaults. Model children are parsed into
        /// M_ModelInfo objects with their ModelField children and added to the node's ModelInfo in
        /// document order.
        /// </summary>
        public List<M_Node> oneNode(string Xcontent)
        {
            //字符变节点
            List<M_Node> list = new List<M_Node>();
            XmlDocument foxml = new XmlDocument();
            foxml.XmlResolver = null;
            foxml.LoadXml("<Nodes>"+Xcontent+"</Nodes>");
            XmlNodeList thisnode = foxml.SelectNodes("//Node");
            foreach (XmlNode node in thisnode)
            {
                M_Node mn = new M_Node();
                XmlNodeList xnlist = node.ChildNodes;
                foreach (XmlNode nlist in xnlist)
                {
                    //在这里处理每个节点
                    if (nlist.FirstChild != null)
                    {
                        switch (nlist.Name)
                        {
                            case "NodeID":
                                mn.NodeID = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "NodeName":
                                mn.NodeName = nlist.FirstChild.InnerText;
                                break;
                            case "NodeType":
                                mn.NodeType = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "NodeDir":
                                mn.NodeDir = nlist.FirstChild.InnerText;
                                break;
                            case "NodeUrl":
                                mn.NodeUrl = nlist.FirstChild.InnerText;
                                break;
                            case "NodeListUrl":
                                mn.NodeListUrl = nlist.FirstChild.InnerText;
                                break;
                            case "Tips":
                                mn.Tips = nlist.FirstChild.InnerText;
                                break;
                            case "ParentID":
                                mn.ParentID = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "OrderID":
                                mn.OrderID = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "Child":
                                mn.Child = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "Depth":
                                mn.Depth = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            // Some element names differ from the property they fill: NodePicUrl
                            // fills NodePic, OpenType fills OpenNew and ContentHtmlRule fills
                            // ContentPageHtmlRule, so renaming either side breaks the transfer of
                            // that value.
                            case "NodePicUrl":
                                mn.NodePic = nlist.FirstChild.InnerText;
                                break;
                            case "Description":
                                mn.Description = nlist.FirstChild.InnerText;
                                break;
                            case "Meta_Keywords":
                                mn.Meta_Keywords = nlist.FirstChild.InnerText;
                                break;
                            case "Meta_Description":
                                mn.Meta_Description = nlist.FirstChild.InnerText;
                                break;
                            case "OpenType":
                                mn.OpenNew = DataConverter.CBool(nlist.FirstChild.InnerText);
                                break;
                            case "PurviewType":
                                mn.PurviewType = DataConverter.CBool(nlist.FirstChild.InnerText);
                                break;
                            case "CommentType":
                                mn.CommentType = DataConverter.CBool(nlist.FirstChild.InnerText);
                                break;
                            case "HitsOfHot":
                                mn.HitsOfHot = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "ListTemplateFile":
                                mn.ListTemplateFile = nlist.FirstChild.InnerText;
                                break;
                            case "IndexTemplate":
                                mn.IndexTemplate = nlist.FirstChild.InnerText;
                                break;
                            case "ContentModel":
                                mn.ContentModel = nlist.FirstChild.InnerText;
                                break;
                            case "ItemOpenType":
                                mn.ItemOpenType = DataConverter.CBool(nlist.FirstChild.InnerText);
                                break;
                            case "ContentHtmlRule":
                                mn.ContentPageHtmlRule = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "ListPageHtmlEx":
                                mn.ListPageHtmlEx = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "ContentFileEx":
                                mn.ContentFileEx = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "HtmlPosition":
                                mn.HtmlPosition = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "NodeListType":
                                mn.NodeListType = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "ConsumePoint":
                                mn.ConsumePoint = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "ConsumeType":
                                mn.ConsumeType = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "ConsumeTime":
                                mn.ConsumeTime = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "ConsumeCount":
                                mn.ConsumeCount = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "Shares":
                                mn.Shares = DataConverter.CLng(nlist.FirstChild.InnerText);
                                break;
                            case "Custom":
                                mn.Custom = nlist.FirstChild.InnerText;
                                break;
                            case "Model":
                                M_ModelInfo mi = new M_ModelInfo();
                                XmlNodeList xnlistc = nlist.ChildNodes;
                                foreach (XmlNode xnl in xnlistc)
                                {
                                    if (xnl.FirstChild != null)
                                    {
                                        switch (xnl.Name)
                                        {
                                            case "ModelID":
                                                // Model and field values are read from
                                                // FirstChild.Value, which is the text only when the
                                                // first child is a text or CDATA node; node values
                                                // above use InnerText instead.
                                                mi.ModelID = DataConverter.CLng(xnl.FirstChild.Value);
                                                break;
                                            case "ModelName":
                                                mi.ModelName = xnl.FirstChild.Value;
                                                break;
                                            case "Description":
                                                mi.Description = xnl.FirstChild.Value;
                                                break;
                                            case "TableName":
                                                mi.TableName = xnl.FirstChild.Value;
                                                break;
                                            case "ItemName":
                                                mi.ItemName = xnl.FirstChild.Value;
                                                break;
                                            case "ItemUnit":
                                                mi.ItemUnit = xnl.FirstChild.Value;
                                                break;
                                            case "ItemIcon":
                                                mi.ItemIcon = xnl.FirstChild.Value;
                                                break;
                                            // The ContentTemplate element fills the ContentModule
                                            // property.
                                            case "ContentTemplate":
                                                mi.ContentModule = xnl.FirstChild.Value;
                                                break;
                                            case "ModelType":
                                                mi.ModelType = DataConverter.CLng(xnl.FirstChild.Value);
                                                break;
                                            case "MultiFlag":
                                                mi.MultiFlag = DataConverter.CBool(xnl.FirstChild.Value);
                                                break;
                                            // Every ModelField element yields a new M_ModelField
                                            // added to this model, so two ModelField elements give
                                            // two fields even if their content is the same.
                                            case "ModelField":
                                                M_ModelField mf = new M_ModelField();
                                                XmlNodeList xnlistcd = xnl.ChildNodes;
                                                foreach (XmlNode xd in xnlistcd)
                                                {
                                                    if (xd.FirstChild != null)
                                                    {
                                                        switch (xd.Name)
                                                        {
                                                            case "FieldID":
                                                                mf.FieldID = DataConverter.CLng(xd.FirstChild.Value);
                                                                break;
                                                            // Element names are matched case-sensitively: the
                                                            // field's model key is read from ModelId and its
                                                            // order from OrderId, while the model itself uses
                                                            // ModelID.
                                                            case "ModelId":
                                                                mf.ModelID = DataConverter.CLng(xd.FirstChild.Value);
                                                                break;
                                                            case "FieldName":
                                                                mf.FieldName = xd.FirstChild.Value;
                                                                break;
                                                            case "FieldAlias":
                                                                mf.FieldAlias = xd.FirstChild.Value;
                                                                break;
                                                            case "FieldTips":
                                                                mf.FieldTips = xd.FirstChild.Value;
                                                                break;
                                                            case "Description":
                                                                mf.Description = xd.FirstChild.Value;
                                                                break;
                                                            case "IsNotNull":
                                                                mf.IsNotNull = DataConverter.CBool(xd.FirstChild.Value);
                                                                break;
                                                            case "IsSearchForm":
                                                                mf.IsSearchForm = DataConverter.CBool(xd.FirstChild.Value);
                                                                break;
                                                            case "FieldType":
                                                                mf.FieldType = xd.FirstChild.Value;
                                                                break;
                                                            case "Content":
                                                                mf.Content = xd.FirstChild.Value;
                                                                break;
                                                            case "OrderId":
                                                                mf.OrderID = DataConverter.CLng(xd.FirstChild.Value);
                                                                break;
                                                            case "ShowList":
                                                                mf.ShowList = DataConverter.CBool(xd.FirstChild.Value);
                                                                break;
                                                            case "ShowWidth":
                                                                mf.ShowWidth = DataConverter.CLng(xd.FirstChild.Value);
                                                                break;
                                                            case "IsShow":
                                                                mf.IsShow = DataConverter.CBool(xd.FirstChild.Value);
                                                                break;
                                                            case "IsView":
                                                                mf.IsView = DataConverter.CBool(xd.FirstChild.Value);
                                                                break;
                                                        }
                                                    }
                                                }
                                                mi.ModelField.Add(mf);
                                                break;
                                        }
                                    }
                                }
                                // Models are attached to the node in the order their elements
                                // appear; the node's ContentModel text is kept separately and is
                                // not rebuilt from them.
                                mn.ModelInfo.Add(mi);
                                break;

                        }
                    }
                }
                // Nodes are returned in document order, which is the order MustNode processes them
                // in.
                list.Add(mn);
            }
            return list;
        }

        public bool InsertNode(string Xcontent, int sid)
        {
            // The received node is parsed first; its NodeID here is the sender's ID, which is what
            // the lookup below is keyed on.
            M_Node mnode = TrueoneNode(Xcontent);
            // A category already imported from this site is not created again.
            if (bu.GetChildID(mnode.NodeID, 1,sid).U_ID > 0)
            {
                return true;
            }
            //给旧的主键创建个新的栏目
            M_Node toNode = new M_Node();
            // changeM_Node does not copy NodeID, so the new object's key stays whatever a new
            // M_Node holds; ParentID is copied as received, with no mapping applied.
            toNode = changeM_Node(toNode, mnode, 0);
            int mnodeid = bn.AddNode(toNode);
            // AddNodeXML is called before the ID check below, so it runs whatever AddNode
            // returned.
            bn.AddNodeXML(toNode);
            //这里传时间过去，有的不用传时间的就直接赋予当前时间
            if (mnodeid > 0)
            {
                // In this method the row is written with the new local ID as MainID and the
                // received NodeID as ChildID, under the given sid; isExistMainID prevents a second
                // identical row.
                if (!bu.isExistMainID(mnode.NodeID, mnodeid, 1, 0))
                {
                    M_UnionInfo tonfo = new M_UnionInfo();
                    tonfo.MainID = mnodeid;
                    tonfo.ChildID = mnode.NodeID;
                    tonfo.ISTYPE = 1;
                    tonfo.SID = sid;
                    tonfo.addtime = DateTime.Now;
                    bu.GetInsert(tonfo);
                }
                return true;
            }
            else
            {
                // Returns false only when AddNode yields 0 or less; both other paths return true.
                return false;
            }
        }

        /// <summary>
        /// Resolves a received node against type-1 mappings at SID 0. ParentID is rewritten first:
        /// a mapped parent takes its local ID and an unmapped one becomes 0. A mapped node is
        /// returned with its local NodeID and nothing is written; otherwise a node is created and
        /// mapped. For example node 12 with parent 3, where 3 maps to 40 and 12 has no mapping, is
        /// added with ParentID 40; if AddNode returns 57, a row 12 to 57 is stored and NodeID 57
        /// returned.
        /// </summary>
        public M_Node InsertCNode(string Xcontent)
        {
            //上级栏目的NodeID肯定要变
            M_Node mnode = TrueoneNode(Xcontent);
            // The mapping is read with the sender's NodeID before anything on mnode is changed.
            M_UnionInfo mu = bu.GetMainNodeID(mnode.NodeID, 1,0);
            if (mnode.ParentID != 0)
            {
                M_UnionInfo fathermu = bu.GetMainNodeID(mnode.ParentID, 1, 0);
                if (fathermu.U_ID > 0)
                {
                    mnode.ParentID = fathermu.ChildID;
                }
                else
                {
                    mnode.ParentID = 0;
                }
            }
            if (mu.U_ID > 0)
            {
                mnode.NodeID = mu.ChildID;
                // A node that is already mapped is returned without updating its stored fields.
                return mnode;
            }
            //给旧的主键创建个新的栏目
            M_Node toNode = new M_Node();
            toNode = changeM_Node(toNode, mnode, 0);
            int mnodeid = bn.AddNode(toNode);
            bn.AddNodeXML(toNode);
            //这里传时间过去，有的不用传时间的就直接赋予当前时间
            if (mnodeid > 0)
            {
                M_UnionInfo tonfo = new M_UnionInfo();
                // Here MainID holds the sender's ID and ChildID the local one, with SID 0, which
                // is the direction GetMainNodeID reads.
                tonfo.MainID = mnode.NodeID;
                tonfo.ChildID = mnodeid;
                tonfo.ISTYPE = 1;
                tonfo.SID = 0;
                tonfo.addtime = DateTime.Now;
                bu.GetInsert(tonfo);
                mnode.NodeID = mnodeid;
                return mnode;
            }
            else
            {
                // NodeID 0 signals a failed create; sendNandM checks for it.
                mnode.NodeID = 0;
                return mnode;
            }
        }

        /// <summary>
        /// Imports a batch of nodes with their models and fields. For each node, the local node is
        /// found by a mapping of site sid or else one at SID 0; each model is found by a mapping of
        /// sid or else by table name, updated or created, and given a SID 0 mapping; fields are
        /// matched by mapping, then by name, else added with a new table column and mapped. Entries
        /// of the node's ContentModel are rewritten to local model IDs, and then the node is
        /// updated or added. The two branches share the same model code and differ only in the node
        /// write at the end.
        /// </summary>
        public string MustNode(string Xcontent, int sid)
        {
            B_Node node = new B_Node();
            B_Model bmode = new B_Model();
            B_ModelField bmf = new B_ModelField();
            B_UnionInfo bui = new B_UnionInfo();
            string truestr = "OK";
            //先对栏目进行处理,处理的时候进行事务处理
            List<M_Node> mn = oneNode(Xcontent);
            for (int i = 0; i < mn.Count; i++)
            {
                // Lookups here are scoped to the sending site's sid, but every mapping row this
                // method inserts uses SID 0: a category or field with no row of that site is
                // looked up in those rows, and a model by its table name.
                M_UnionInfo mu = bui.GetMainNodeID(mn[i].NodeID, 1, sid);
                M_Node mn1 = new M_Node();
                if (mu.U_ID > 0)
                {
                    // Once a mapping of this site is found, the received node carries the local ID
                    // from here on.
                    mn[i].NodeID = mu.ChildID;
                    //如果有的话那直接读取ChildID所对应的东西,然后直接啊进行栏目的修改
                    mn1 = node.GetNodeXML(mn[i].NodeID);
                }
                else
                {
                    // With no mapping of this site, the SID 0 mapping gives the local category;
                    // the sender's NodeID is never taken as a local ID.
                    mn1 = node.GetNodeXML(bui.GetMainNodeID(mn[i].NodeID, 1, 0).ChildID);
                    //如果没有的话那就啊进行栏目的创建
                    //如果创建则需要在两张表里面进行操作
                }
                // NodeID above 0 means a local category was found, so this branch updates it.
                // Otherwise the else branch creates a new one and maps it.
                // The received list is kept as sent: each model's entry is found in it by the
                // sender's ID, so an entry rewritten by an earlier model is not caught again.
                string[] recmodel = (mn[i].ContentModel ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (mn1.NodeID > 0)
                {
                    //有的话进行模型的查找,无模型的话那就不管
                    if (mn[i].ModelInfo.Count > 0)
                    {
                        for (int j = 0; j < mn[i].ModelInfo.Count; j++)
                        {
                            M_ModelInfo mdeoinfo = new M_ModelInfo();
                            // The sender's ModelID is kept here because the line setting the local
                            // ID below overwrites it on the received model.
                            int sendmodelid = mn[i].ModelInfo[j].ModelID;
                            M_UnionInfo mdoneinfo = bui.GetMainNodeID(mn[i].ModelInfo[j].ModelID,3,sid);
                            if (mdoneinfo.U_ID > 0)
                            {
                                //这是modelid和表名的替换
                                mn[i].ModelInfo[j].ModelID = mdoneinfo.ChildID;
                                mdeoinfo = bmode.GetModelById(mdoneinfo.ChildID);
                            }
                            else
                            {
                                EvreTix.Common.function.JsAlert(HttpUtility.JavaScriptStringEncode(mn[i].ModelInfo[j].TableName));
                                // Without a mapping of this site, a local model with the same
                                // table name is taken as the same model.
                                mdeoinfo = bmode.GetModelInfoTableName(mn[i].ModelInfo[j].TableName);
                            }
                            //表名寻找是否有相同的，如果有相同的则模型ID被修改了，栏目中的modelID也要修改
                            //在这里还有个问题，如果没有的话，那应该创建一个新的
                            if (mdeoinfo.ModelID > 0)
                            {
                                //判断模型是否相等如果模型ID真相等那久add模型的ID，不相等就进行栏目Model修改
                                if (mdeoinfo.ModelID != sendmodelid)
                                {
                                    // recmodel and cmodel start from the same list and each
                                    // rewrite replaces one entry with one, so both keep the same
                                    // length and the index c lines up in both. For example
                                    // received "5,9" with model 9 found locally as 14 becomes
                                    // "5,14".
                                    string[] cmodel = mn[i].ContentModel.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    string smodel = "";
                                    for (int c = 0; c < cmodel.Length; c++)
                                    {
                                        if (recmodel[c] == sendmodelid.ToString())
                                        {
                                            cmodel[c] = mdeoinfo.ModelID.ToString();
                                        }
                                        // The entries are joined with commas in their original
                                        // order; the first entry starts the string without a
                                        // leading comma.
                                        if (string.IsNullOrEmpty(smodel))
                                        {
                                            smodel = cmodel[c];
                                        }
                                        else
                                        {
                                            smodel = smodel + "," + cmodel[c];
                                        }
                                    }
                                    mn[i].ContentModel = smodel;
                                }
                                // A model found without its SID 0 mapping (by table name, or by
                                // a mapping of this site) gets one, as a created model does, so
                                // the articles of that model find it.
                                if (!bui.isExistMainID(sendmodelid, mdeoinfo.ModelID, 3, 0))
                                {
                                    M_UnionInfo mtab = new M_UnionInfo();
                                    mtab.MainID = sendmodelid;
                                    mtab.ChildID = mdeoinfo.ModelID;
                                    mtab.ISTYPE = 3;
                                    mtab.SID = 0;
                                    mtab.addtime = DateTime.Now;
                                    bui.GetInsert(mtab);
                                }
                                // The received model takes the local ModelID (mapped, or matched
                                // by table name), so changeM_ModelInfo keeps the local key.
                                mn[i].ModelInfo[j].ModelID = mdeoinfo.ModelID;
                                // ModelID on the received model already holds the local ID, so the
                                // copy keeps the local key; changeM_ModelInfo also hands over the
                                // received ModelField list.
                                mdeoinfo = changeM_ModelInfo(mdeoinfo, mn[i].ModelInfo[j], 1);
                                bmode.UpdateModel(mdeoinfo);
                                //模型字段替换，判断是新增或者是修改，跟Next模式类似
                                if (mn[i].ModelInfo[j].ModelField.Count > 0)
                                {
                                    for (int k = 0; k < mn[i].ModelInfo[j].ModelField.Count; k++)
                                    {
                                        M_ModelField mff = new M_ModelField();
                                        // Type 12 is the field mapping. A mapped field is fetched
                                        // by its local ID inside the local model. Without a mapping
                                        // of this site, the SID 0 mapping gives the local ID.
                                        M_UnionInfo mdofinfo = bui.GetMainNodeID(mn[i].ModelInfo[j].ModelField[k].FieldID, 12, sid);
                                        if (mdofinfo.U_ID > 0)
                                        {
                                            mn[i].ModelInfo[j].ModelField[k].FieldID = mdofinfo.ChildID;
                                            // The field is read by the local model ID, as a
                                            // string, together with the local field ID from the
                                            // mapping.
                                            mff = bmf.GetModelByID(mdeoinfo.ModelID.ToString(), mdofinfo.ChildID);
                                        }
                                        else
                                        {
                                            mff = bmf.GetModelByID(mdeoinfo.ModelID.ToString(), bui.GetMainNodeID(mn[i].ModelInfo[j].ModelField[k].FieldID, 12, 0).ChildID);
                                        }
                                        // FieldID above 0 means a field with that local ID exists
                                        // in this model, so it is updated in place.
                                        if (mff.FieldID > 0)
                                        {
                                            //主键存在进行修改
                                            mn[i].ModelInfo[j].ModelField[k].ModelID = mdeoinfo.ModelID;
                                            mn[i].ModelInfo[j].ModelField[k].FieldID = mff.FieldID;
                                            mff = changeM_ModelField(mff, mn[i].ModelInfo[j].ModelField[k], 1);
                                            bmf.Update(mff);
                                        }
                                        // 在这进行判断模型中的字段是否存在,如果存在则赋主键
                                        else
                                        {
                                            mn[i].ModelInfo[j].ModelField[k].ModelID = mdeoinfo.ModelID;
                                            // The copy here carries the received FieldID; only the
                                            // name-match branch below replaces it with a local
                                            // one.
                                            mff = changeM_ModelField(mff,mn[i].ModelInfo[j].ModelField[k], 0);
                                            // A field with no ID match but the same name in the
                                            // same model is treated as the same field and updated
                                            // under its local FieldID, not added. This keeps
                                            // repeated imports from creating duplicate columns.
                                            if (bmf.IsExists(mn[i].ModelInfo[j].ModelField[k].ModelID, mn[i].ModelInfo[j].ModelField[k].FieldName))
                                            {
                                                mff.FieldID = bmf.GetModelByName(mdeoinfo.ModelID, mff.FieldName).FieldID;
                                                bmf.Update(mff);
                                            }
                                            else
                                            {
                                                bmf.Add(mff);
                                                // AddField receives the model's TableName, the field
                                                // name and the SQL type that SiteModel.FieldSqlType
                                                // derives from FieldType.
                                                bmf.AddField(mdeoinfo.TableName, mff.FieldName, SiteModel.FieldSqlType(mff.FieldType), "");
                                                //这里取个最大的主键存进去
                                                int maxid = bmf.GetMaxID(mdeoinfo.ModelID);
                                                // The existence check keeps repeated imports of the
                                                // same field from storing a second mapping row.
                                                if (!bui.isExistMainID(mn[i].ModelInfo[j].ModelField[k].FieldID, maxid, 12, 0))
                                                {
                                                    M_UnionInfo mudd = new M_UnionInfo();
                                                    mudd.MainID = mn[i].ModelInfo[j].ModelField[k].FieldID;
                                                    mudd.ChildID = maxid;
                                                    mudd.ISTYPE = 12;
                                                    mudd.SID = 0;
                                                    mudd.addtime = DateTime.Now;
                                                    bui.GetInsert(mudd);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //当不存在的时候那存
                                mdeoinfo = changeM_ModelInfo(mdeoinfo, mn[i].ModelInfo[j], 0);
                                // ModelID is cleared after the copy so the stored record is not
                                // added under the sender's ID; the new ID is then read with
                                // GetMaxModelID.
                                mdeoinfo.ModelID = 0;
                                if (bmode.AddModel(mdeoinfo))
                                {
                                    int maxmodeid = bmode.GetMaxModelID();
                                    //转换栏目的N_Model
                                    string[] cmodel = mn[i].ContentModel.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    string smodel = "";
                                    for (int c = 0; c < cmodel.Length; c++)
                                    {
                                        // The entry is found in the received list by the sender's
                                        // ModelID. For example, "5,9" with 9 newly created as local
                                        // 20 becomes "5,20".
                                        if (recmodel[c] == sendmodelid.ToString())
                                        {
                                            cmodel[c] = maxmodeid.ToString();
                                        }
                                        if (string.IsNullOrEmpty(smodel))
                                        {
                                            smodel = cmodel[c];
                                        }
                                        else
                                        {
                                            smodel = smodel + "," + cmodel[c];
                                        }
                                    }
                                    mn[i].ContentModel = smodel;
                                    EvreTix.Common.function.JsAlert(maxmodeid.ToString());
                                    // In this branch the received ModelID was not overwritten, so
                                    // it still holds the sender's ID, the same value as
                                    // sendmodelid, and becomes MainID of the mapping.
                                    if (!bui.isExistMainID(mn[i].ModelInfo[j].ModelID, maxmodeid, 3, 0))
                                    {
                                        EvreTix.Common.function.JsAlert(maxmodeid.ToString());
                                        M_UnionInfo msno = new M_UnionInfo();
                                        msno.MainID = mn[i].ModelInfo[j].ModelID;
                                        msno.ChildID = maxmodeid;
                                        msno.ISTYPE = 3;
                                        msno.SID = 0;
                                        msno.addtime = DateTime.Now;
                                        bui.GetInsert(msno);
                                    }
                                    //不管原模型是否在系统中存在都增加此模型
                                    if (mn[i].ModelInfo[j].ModelField.Count > 0)
                                    {
                                        for (int k = 0; k < mn[i].ModelInfo[j].ModelField.Count; k++)
                                        {
                                            // GetMaxModelID is read again for each field; it gives
                                            // the same ID as maxmodeid as long as no other model
                                            // is added in between.
                                            mn[i].ModelInfo[j].ModelField[k].ModelID = bmode.GetMaxModelID();
                                            M_ModelField msf = new M_ModelField();
                                            msf = changeM_ModelField(msf,mn[i].ModelInfo[j].ModelField[k],0);
                                            bmf.Add(msf);
                                            // Columns go into the table named by the new model's
                                            // TableName, which was copied from the received model.
                                            bmf.AddField(mdeoinfo.TableName, msf.FieldName, SiteModel.FieldSqlType(msf.FieldType), "");
                                            // The highest field ID of the new model is taken as
                                            // the field just added and mapped from the received
                                            // FieldID.
                                            int maxmodeid2 = bmf.GetMaxID(maxmodeid);
                                            if (!bui.isExistMainID(mn[i].ModelInfo[j].ModelField[k].FieldID, maxmodeid2, 12, 0))
                                            {
                                                M_UnionInfo munf = new M_UnionInfo();
                                                munf.MainID = mn[i].ModelInfo[j].ModelField[k].FieldID;
                                                munf.ChildID = maxmodeid2;
                                                munf.ISTYPE = 12;
                                                munf.SID = 0;
                                                munf.addtime = DateTime.Now;
                                                bui.GetInsert(munf);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //节点的修改
                    mn1 = changeM_Node(mn1, mn[i], 0);
                    node.UpdateNode(mn1);
                    node.UpdateNodeXML(mn1);
                }
                else
                {
                    //无节点的情况下需要判断是否存在模型栏目 如果存在栏目那么先创建栏目再创建模型 如果无模型则直接添加
                    //有的话进行模型的查找,无模型的话那就不管
                    if (mn[i].ModelInfo.Count > 0)
                    {
                        // Same model and field handling as in the branch above; the only
                        // difference in this branch is that the node is added, not updated, once
                        // the models are done.
                        for (int j = 0; j < mn[i].ModelInfo.Count; j++)
                        {
                            M_ModelInfo mdeoinfo = new M_ModelInfo();
                            int sendmodelid = mn[i].ModelInfo[j].ModelID;
                            M_UnionInfo mdoneinfo = bui.GetMainNodeID(mn[i].ModelInfo[j].ModelID, 3, sid);
                            if (mdoneinfo.U_ID > 0)
                            {
                                //这是modelid和表名的替换
                                mn[i].ModelInfo[j].ModelID = mdoneinfo.ChildID;
                                mdeoinfo = bmode.GetModelById(mdoneinfo.ChildID);
                            }
                            else
                            {
                                EvreTix.Common.function.JsAlert(HttpUtility.JavaScriptStringEncode(mn[i].ModelInfo[j].TableName));
                                // As above, a table-name match stands in for a missing mapping of
                                // this site.
                                mdeoinfo = bmode.GetModelInfoTableName(mn[i].ModelInfo[j].TableName);
                            }
                            //表名寻找是否有相同的，如果有相同的则模型ID被修改了，栏目中的modelID也要修改
                            //在这里还有个问题，如果没有的话，那应该创建一个新的
                            if (mdeoinfo.ModelID > 0)
                            {
                                //判断模型是否相等如果模型ID真相等那久add模型的ID，不相等就进行栏目Model修改
                                if (mdeoinfo.ModelID != sendmodelid)
                                {
                                    string[] cmodel = mn[i].ContentModel.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    string smodel = "";
                                    for (int c = 0; c < cmodel.Length; c++)
                                    {
                                        // Same index rule as above: recmodel and cmodel have equal
                                        // length, so entry c is the same position in both lists.
                                        if (recmodel[c] == sendmodelid.ToString())
                                        {
                                            cmodel[c] = mdeoinfo.ModelID.ToString();
                                        }
                                        if (string.IsNullOrEmpty(smodel))
                                        {
                                            smodel = cmodel[c];
                                        }
                                        else
                                        {
                                            smodel = smodel + "," + cmodel[c];
                                        }
                                    }
                                    mn[i].ContentModel = smodel;
                                }
                                // A model found without its SID 0 mapping (by table name, or by
                                // a mapping of this site) gets one, as a created model does, so
                                // the articles of that model find it.
                                if (!bui.isExistMainID(sendmodelid, mdeoinfo.ModelID, 3, 0))
                                {
                                    M_UnionInfo mtab = new M_UnionInfo();
                                    mtab.MainID = sendmodelid;
                                    mtab.ChildID = mdeoinfo.ModelID;
                                    mtab.ISTYPE = 3;
                                    mtab.SID = 0;
                                    mtab.addtime = DateTime.Now;
                                    bui.GetInsert(mtab);
                                }
                                // Setting the local ID before the copy keeps changeM_ModelInfo
                                // from writing the sender's key onto the local model.
                                mn[i].ModelInfo[j].ModelID = mdeoinfo.ModelID;
                                mdeoinfo = changeM_ModelInfo(mdeoinfo, mn[i].ModelInfo[j], 1);
                                bmode.UpdateModel(mdeoinfo);
                                //模型字段替换，判断是新增或者是修改，跟Next模式类似
                                if (mn[i].ModelInfo[j].ModelField.Count > 0)
                                {
                                    for (int k = 0; k < mn[i].ModelInfo[j].ModelField.Count; k++)
                                    {
                                        M_ModelField mff = new M_ModelField();
                                        M_UnionInfo mdofinfo = bui.GetMainNodeID(mn[i].ModelInfo[j].ModelField[k].FieldID, 12, sid);
                                        if (mdofinfo.U_ID > 0)
                                        {
                                            mn[i].ModelInfo[j].ModelField[k].FieldID = mdofinfo.ChildID;
                                            mff = bmf.GetModelByID(mdeoinfo.ModelID.ToString(), mdofinfo.ChildID);
                                        }
                                        else
                                        {
                                            mff = bmf.GetModelByID(mdeoinfo.ModelID.ToString(), bui.GetMainNodeID(mn[i].ModelInfo[j].ModelField[k].FieldID, 12, 0).ChildID);
                                        }
                                        if (mff.FieldID > 0)
                                        {
                                            //主键存在进行修改
                                            mn[i].ModelInfo[j].ModelField[k].ModelID = mdeoinfo.ModelID;
                                            mn[i].ModelInfo[j].ModelField[k].FieldID = mff.FieldID;
                                            mff = changeM_ModelField(mff, mn[i].ModelInfo[j].ModelField[k], 1);
                                            bmf.Update(mff);
                                        }
                                        // 在这进行判断模型中的字段是否存在,如果存在则赋主键
                                        else
                                        {
                                            mn[i].ModelInfo[j].ModelField[k].ModelID = mdeoinfo.ModelID;
                                            mff = changeM_ModelField(mff,mn[i].ModelInfo[j].ModelField[k], 0);
                                            // A name match in the local model updates that field
                                            // under its local FieldID instead of adding another
                                            // column.
                                            if (bmf.IsExists(mn[i].ModelInfo[j].ModelField[k].ModelID, mn[i].ModelInfo[j].ModelField[k].FieldName))
                                            {
                                                mff.FieldID = bmf.GetModelByName(mdeoinfo.ModelID, mff.FieldName).FieldID;
                                                bmf.Update(mff);
                                            }
                                            else
                                            {
                                                bmf.Add(mff);
                                                bmf.AddField(mdeoinfo.TableName, mff.FieldName, SiteModel.FieldSqlType(mff.FieldType), "");
                                                //这里取个最大的主键存进去
                                                int maxid = bmf.GetMaxID(mdeoinfo.ModelID);
                                                if (!bui.isExistMainID(mn[i].ModelInfo[j].ModelField[k].FieldID, maxid, 12, 0))
                                                {
                                                    M_UnionInfo mudd = new M_UnionInfo();
                                                    mudd.MainID = mn[i].ModelInfo[j].ModelField[k].FieldID;
                                                    mudd.ChildID = maxid;
                                                    mudd.ISTYPE = 12;
                                                    mudd.SID = 0;
                                                    mudd.addtime = DateTime.Now;
                                                    bui.GetInsert(mudd);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //当不存在的时候那存
                                mdeoinfo = changeM_ModelInfo(mdeoinfo, mn[i].ModelInfo[j], 0);
                                // Cleared so AddModel does not receive the sender's ID; the new
                                // model's ID is read back below.
                                mdeoinfo.ModelID = 0;
                                if (bmode.AddModel(mdeoinfo))
                                {
                                    int maxmodeid = bmode.GetMaxModelID();
                                    //转换栏目的N_Model
                                    string[] cmodel = mn[i].ContentModel.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    string smodel = "";
                                    for (int c = 0; c < cmodel.Length; c++)
                                    {
                                        // The rewrite looks up the sender's ID in the received
                                        // list; for example "5,9" with 9 created as local 20
                                        // becomes "5,20".
                                        if (recmodel[c] == sendmodelid.ToString())
                                        {
                                            cmodel[c] = maxmodeid.ToString();
                                        }
                                        if (string.IsNullOrEmpty(smodel))
                                        {
                                            smodel = cmodel[c];
                                        }
                                        else
                                        {
                                            smodel = smodel + "," + cmodel[c];
                                        }
                                    }
                                    mn[i].ContentModel = smodel;
                                    EvreTix.Common.function.JsAlert(maxmodeid.ToString());
                                    // ModelID was not overwritten in this branch, so MainID is the
                                    // sender's model ID.
                                    if (!bui.isExistMainID(mn[i].ModelInfo[j].ModelID, maxmodeid, 3, 0))
                                    {
                                        EvreTix.Common.function.JsAlert(maxmodeid.ToString());
                                        M_UnionInfo msno = new M_UnionInfo();
                                        msno.MainID = mn[i].ModelInfo[j].ModelID;
                                        msno.ChildID = maxmodeid;
                                        msno.ISTYPE = 3;
                                        msno.SID = 0;
                                        msno.addtime = DateTime.Now;
                                        bui.GetInsert(msno);
                                    }
                                    //不管原模型是否在系统中存在都增加此模型
                                    if (mn[i].ModelInfo[j].ModelField.Count > 0)
                                    {
                                        for (int k = 0; k < mn[i].ModelInfo[j].ModelField.Count; k++)
                                        {
                                            // Each field of the new model is bound to the latest
                                            // model ID before being copied and added.
                                            mn[i].ModelInfo[j].ModelField[k].ModelID = bmode.GetMaxModelID();
                                            M_ModelField msf = new M_ModelField();
                                            msf = changeM_ModelField(msf,mn[i].ModelInfo[j].ModelField[k],0);
                                            bmf.Add(msf);
                                            bmf.AddField(mdeoinfo.TableName, msf.FieldName, SiteModel.FieldSqlType(msf.FieldType), "");
                                            // The highest field ID of the new model is stored as
                                            // the local side of the field mapping.
                                            int maxmodeid2 = bmf.GetMaxID(maxmodeid);
                                            if (!bui.isExistMainID(mn[i].ModelInfo[j].ModelField[k].FieldID, maxmodeid2, 12, 0))
                                            {
                                                M_UnionInfo munf = new M_UnionInfo();
                                                munf.MainID = mn[i].ModelInfo[j].ModelField[k].FieldID;
                                                munf.ChildID = maxmodeid2;
                                                munf.ISTYPE = 12;
                                                munf.SID = 0;
                                                munf.addtime = DateTime.Now;
                                                bui.GetInsert(munf);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //节点的添加
                    M_Node toNode = new M_Node();
                    // The new node takes the received values, with ContentModel already rewritten
                    // to local model IDs by the loop above and ParentID passed through unchanged.
                    toNode = changeM_Node(toNode, mn[i], 0);
                    int mnodeid = node.AddNode(toNode);
                    node.AddNodeXML(toNode);
                    // When no mapping of this site was found, mn[i].NodeID still holds the
                    // sender's ID and becomes MainID; the existence check avoids duplicate rows on
                    // repeated imports.
                    if (!bui.isExistMainID(mn[i].NodeID, mnodeid, 1, 0))
                    {
                        M_UnionInfo munion = new M_UnionInfo();
                        munion.MainID = mn[i].NodeID;
                        munion.ChildID = mnodeid;
                        munion.ISTYPE = 1;
                        munion.SID = 0;
                        munion.addtime = DateTime.Now;
                        bui.GetInsert(munion);
                    }
                }
            }
            // Maps the text status to the result string: OK gives True, Model gives False, and any
            // other value gives True.
            switch (truestr)
            {
                case "OK":
                    return "True";
                case "Model":
                    return "False";
                default:
                    return "True";
            }
        }

        #region 模型和字段的转换
        //要从另一个主机进行转换后保存进去
        public M_ModelField changeM_ModelField(M_ModelField mm, M_ModelField mn, int type)
        {
            // Copies every listed property of the received field mn onto mm and returns mm; null
            // or empty Description and FieldTips become "". FieldID and ModelID are copied too, so
            // callers set the local keys on mn before calling.
            mm.Content = mn.Content;
            mm.Description = (string.IsNullOrEmpty(mn.Description) ? "" : mn.Description);
            mm.DownServerID = mn.DownServerID;
            mm.FieldAlias = mn.FieldAlias;
            mm.FieldID = mn.FieldID;
            mm.FieldName = mn.FieldName;
            mm.FieldTips = (string.IsNullOrEmpty(mn.FieldTips) ? "" : mn.FieldTips);
            mm.FieldType = mn.FieldType;
            mm.IsDownField = mn.IsDownField;
            mm.IsNotNull = mn.IsNotNull;
            mm.IsSearchForm = mn.IsSearchForm;
            mm.IsShow = mn.IsShow;
            mm.IsView = mn.IsView;
            mm.ModelID = mn.ModelID;
            mm.OrderID = mn.OrderID;
            mm.ShowList = mn.ShowList;
            mm.ShowWidth = mn.ShowWidth;
            // The same mm instance is returned, so callers that assign the result still hold the
            // object they passed in.
            return mm; ;
        }

        /// <summary>
        /// Copies the received model mn onto mm and returns mm. ContentModule, Description,
        /// ItemIcon and ItemName turn null or empty into "", while ItemUnit, ModelName and
        /// TableName are copied as they are. ModelID is copied as well, and the ModelField list is
        /// shared by reference rather than duplicated.
        /// </summary>
        public M_ModelInfo changeM_ModelInfo(M_ModelInfo mm, M_ModelInfo mn, int type)
        {
            mm.ContentModule = (string.IsNullOrEmpty(mn.ContentModule) ? "" : mn.ContentModule);
            mm.Description = (string.IsNullOrEmpty(mn.Description) ? "" : mn.Description);
            mm.ItemIcon = (string.IsNullOrEmpty(mn.ItemIcon) ? "" : mn.ItemIcon);
            mm.ItemName = (string.IsNullOrEmpty(mn.ItemName) ? "" : mn.ItemName);
            mm.ItemUnit = mn.ItemUnit;
            mm.ModelField = mn.ModelField;
            mm.ModelName = mn.ModelName;
            mm.ModelType = mn.ModelType;
            mm.MultiFlag = mn.MultiFlag;
            mm.TableName = mn.TableName;
            mm.ModelID = mn.ModelID;
            return mm;
        }

        /// <summary>
        /// Copies the received node mn onto nn and returns nn; NodeID is not copied, so an existing
        /// local node keeps its key when updated. Text properties that are null or empty become "",
        /// OpenTypeTrue and ItemOpenTypeTrue are set to "", and the ModelInfo list is shared by
        /// reference.
        /// </summary>
        public M_Node changeM_Node(M_Node nn, M_Node mn, int type)
        {
            nn.NodeName = mn.NodeName;
            nn.Child = mn.Child;
            nn.CommentType = mn.CommentType;
            nn.ConsumeCount = mn.ConsumeCount;
            nn.ConsumePoint = mn.ConsumePoint;
            nn.ConsumeTime = mn.ConsumeTime;
            nn.ConsumeType = mn.ConsumeType;
            nn.ContentFileEx = mn.ContentFileEx;
            nn.ContentModel = (string.IsNullOrEmpty(mn.ContentModel) ? "" : mn.ContentModel);
            nn.ContentPageHtmlRule = mn.ContentPageHtmlRule;
            nn.Custom = (string.IsNullOrEmpty(mn.Custom) ? "" : mn.Custom);
            nn.Depth = mn.Depth;
            nn.Description = (string.IsNullOrEmpty(mn.Description) ? "" : mn.Description);
            nn.HitsOfHot = mn.HitsOfHot;
            nn.HtmlPosition = mn.HtmlPosition;
            nn.IndexTemplate = (string.IsNullOrEmpty(mn.IndexTemplate) ? "" : mn.IndexTemplate);
            nn.ItemOpenType = mn.ItemOpenType;
            nn.ListPageHtmlEx = mn.ListPageHtmlEx;
            nn.ListTemplateFile = (string.IsNullOrEmpty(mn.ListTemplateFile) ? "" : mn.ListTemplateFile);
            nn.Meta_Description = (string.IsNullOrEmpty(mn.Meta_Description) ? "" : mn.Meta_Description);
            nn.Meta_Keywords = (string.IsNullOrEmpty(mn.Meta_Keywords) ? "" : mn.Meta_Keywords);
            nn.ModelInfo = mn.ModelInfo;
            nn.NodeDir = mn.NodeDir;
            nn.NodeListType = mn.NodeListType;
            nn.NodeName = mn.NodeName;
            nn.NodePic = (string.IsNullOrEmpty(mn.NodePic) ? "" : mn.NodePic);
            nn.NodeType = mn.NodeType;
            nn.NodeUrl = (string.IsNullOrEmpty(mn.NodeUrl) ? "" : mn.NodeUrl);
            nn.NodeListUrl = (string.IsNullOrEmpty(mn.NodeListUrl) ? "" : mn.NodeListUrl);
            nn.OpenNew = mn.OpenNew;
            nn.OpenTypeTrue = "";
            nn.ItemOpenTypeTrue = "";
            nn.OrderID = mn.OrderID;
            nn.ParentID = mn.ParentID;
            nn.PurviewType = mn.PurviewType;
            nn.Shares = mn.Shares;
            nn.Tips = (string.IsNullOrEmpty(mn.Tips) ? "" : mn.Tips);
            nn.LastinfoTemplate = (string.IsNullOrEmpty(mn.LastinfoTemplate) ? "" : mn.LastinfoTemplate);
            nn.HotinfoTemplate = (string.IsNullOrEmpty(mn.HotinfoTemplate) ? "" : mn.HotinfoTemplate);
            nn.ProposeTemplate = (string.IsNullOrEmpty(mn.ProposeTemplate) ? "" : mn.ProposeTemplate);
            return nn;
        }
        #endregion

        /// <summary>
        /// Exports one node as XML: the rows GetProNodeS returns for nodeid are written by
        /// DataSet.GetXml, each Table tag is renamed Node and the NewDataSet wrapper removed. One
        /// node 7 gives &lt;Node&gt;&lt;NodeID&gt;7&lt;/NodeID&gt;...&lt;/Node&gt;, and several
        /// rows would give several Node elements with no root.
        /// </summary>
        public string OutNode(int nodeid)
        {
            StringBuilder Xcontent = new StringBuilder();
            DataSet dsN = bn.GetProNodeS(nodeid.ToString());
            XmlDocument xmlN = new XmlDocument();
            Xcontent.Append(dsN.GetXml().Replace("<Table>", "<Node>").Replace("</Table>", "</Node>").Replace("<NewDataSet>", "").Replace("</NewDataSet>", ""));
            return Xcontent.ToString();
        }

        /// <summary>
        /// Parses a single node from text that contains a Node element, using the first Node found
        /// at any depth. The element names and conversions match oneNode, but Model children are
        /// not parsed, so ModelInfo keeps its default. Empty elements leave their properties at
        /// default, and text with no Node element makes thisnode null so the next line throws.
        /// </summary>
        public M_Node TrueoneNode(string Xcontent)
        {
            M_Node mn = new M_Node();
            XmlDocument foxml = new XmlDocument();
            foxml.XmlResolver = null;
            foxml.LoadXml(Xcontent);
            XmlNode thisnode = foxml.SelectSingleNode("//Node");
            XmlNodeList xnlist = thisnode.ChildNodes;
            foreach (XmlNode nlist in xnlist)
            {
                //在这里处理每个节点
                if (nlist.FirstChild != null)
                {
                    switch (nlist.Name)
                    {
                        case "NodeID":
                            mn.NodeID = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "NodeName":
                            mn.NodeName = nlist.FirstChild.InnerText;
                            break;
                        case "NodeType":
                            mn.NodeType = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "NodeDir":
                            mn.NodeDir = nlist.FirstChild.InnerText;
                            break;
                        case "NodeUrl":
                            mn.NodeUrl = nlist.FirstChild.InnerText;
                            break;
                        case "NodeListUrl":
                            mn.NodeListUrl = nlist.FirstChild.InnerText;
                            break;
                        case "Tips":
                            mn.Tips = nlist.FirstChild.InnerText;
                            break;
                        case "ParentID":
                            mn.ParentID = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "OrderID":
                            mn.OrderID = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "Child":
                            mn.Child = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "Depth":
                            mn.Depth = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "NodePicUrl":
                            mn.NodePic = nlist.FirstChild.InnerText;
                            break;
                        case "Description":
                            mn.Description = nlist.FirstChild.InnerText;
                            break;
                        case "Meta_Keywords":
                            mn.Meta_Keywords = nlist.FirstChild.InnerText;
                            break;
                        case "Meta_Description":
                            mn.Meta_Description = nlist.FirstChild.InnerText;
                            break;
                        case "OpenType":
                            mn.OpenNew = DataConverter.CBool(nlist.FirstChild.InnerText);
                            break;
                        case "PurviewType":
                            mn.PurviewType = DataConverter.CBool(nlist.FirstChild.InnerText);
                            break;
                        case "CommentType":
                            mn.CommentType = DataConverter.CBool(nlist.FirstChild.InnerText);
                            break;
                        case "HitsOfHot":
                            mn.HitsOfHot = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "ListTemplateFile":
                            mn.ListTemplateFile = nlist.FirstChild.InnerText;
                            break;
                        case "IndexTemplate":
                            mn.IndexTemplate = nlist.FirstChild.InnerText;
                            break;
                        case "ContentModel":
                            mn.ContentModel = nlist.FirstChild.InnerText;
                            break;
                        case "ItemOpenType":
                            mn.ItemOpenType = DataConverter.CBool(nlist.FirstChild.InnerText);
                            break;
                        case "ContentHtmlRule":
                            mn.ContentPageHtmlRule = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "ListPageHtmlEx":
                            mn.ListPageHtmlEx = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "ContentFileEx":
                            mn.ContentFileEx = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "HtmlPosition":
                            mn.HtmlPosition = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "NodeListType":
                            mn.NodeListType = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "ConsumePoint":
                            mn.ConsumePoint = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "ConsumeType":
                            mn.ConsumeType = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "ConsumeTime":
                            mn.ConsumeTime = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "ConsumeCount":
                            mn.ConsumeCount = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "Shares":
                            mn.Shares = DataConverter.CLng(nlist.FirstChild.InnerText);
                            break;
                        case "Custom":
                            mn.Custom = nlist.FirstChild.InnerText;
                            break;
                    }
                }
            }
            // Both values are set to "" after parsing, as changeM_Node does, so a parsed node and
            // a copied one carry the same empty values for them.
            mn.OpenTypeTrue = "";
            mn.ItemOpenTypeTrue = "";
            return mn;
        }


    }
}
