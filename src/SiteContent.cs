using System;
using System.Data;
using System.Text;
using System.Xml;
using System.Collections;
using EvreTix.Common;
using System.Web;
using EvreTix.BLL;
using EvreTix.Components;
using EvreTix.Model;
namespace EvreTix.SiteServer
{
    public class SiteContent
    {

        /// <summary>
        /// These helpers are created with each SiteContent instance and shared by all of its
        /// methods. mustChange and ChildmustChange declare local bf and bc that hide the fields of
        /// those names for the rest of their bodies.
        /// </summary>
        protected B_Program bp = new B_Program();
        protected B_Node bn = new B_Node();
        protected B_Model bm = new B_Model();
        protected B_ModelField bf = new B_ModelField();
        protected B_Content bc = new B_Content();
        protected B_UnionInfo bu = new B_UnionInfo();
        protected B_SitePas bsp = new B_SitePas();
        protected B_SiteInfoXMl bsx = new B_SiteInfoXMl();
        protected B_Sensitivity sll = new B_Sensitivity();
        /// <summary>
        /// 内容发送
        /// </summary>
        /// <param name="ArticleS">内容</param>
        /// <param name="sid">接收站点ID</param>
        /// <returns></returns>
        public void SendContentID(string ArticleS, int sid)
        {
            int t = 0;
            int SID = sid;
            string strContent = ArticleS;
            //查询此栏目下的所有内容
            DataSet dscontent = bc.PRoContent(strContent);
           
            // Round-tripping the DataSet through an XmlDocument lets each row be edited and posted
            // on its own. GetXml writes one element per row, named after its table.
            XmlDocument xdtable = new XmlDocument();
            xdtable.LoadXml(dscontent.GetXml());
            // The //Table path matches elements named Table at any depth, so each content row is
            // handled in turn; an empty result posts nothing.
            XmlNodeList xnltable = xdtable.SelectNodes("//Table");
            foreach (XmlNode xnodetable in xnltable)
            {
                // GID stays "0" when the row has no GeneralID element, and the query string then
                // carries GID=0.
                string GID = "0";
                if (xnodetable.HasChildNodes)
                {
                    XmlNodeList xlist = xnodetable.ChildNodes;
                    string tablename = "", itemid = "";
                    // ModelID and NodeID are matched but left unused here; only TableName, ItemID
                    // and GeneralID are read from the row.
                    foreach (XmlNode item in xlist)
                    {
                        switch (item.Name)
                        {
                            case "TableName":
                                tablename = item.InnerText;
                                break;
                            case "ItemID":
                                itemid = item.InnerText;
                                break;
                            case "ModelID":
                                break;
                            case "NodeID":
                                break;
                            case "GeneralID":
                                GID = item.InnerText;
                                break;
                        }
                    }
                    // Both values are needed to fetch related rows. A row missing either is posted
                    // without child elements, and the receiver's ChildData then has nothing to
                    // read.
                    if (!string.IsNullOrEmpty(tablename) && !string.IsNullOrEmpty(itemid))
                    {
                        DataSet chlidds = bc.PRoContentChilds(tablename, DataConverter.CLng(itemid));//添加关联关系
                        // The child rows of the related table are folded into this record as
                        // <child> elements: only the row tags are renamed, so data holding
                        // "Table" is sent unchanged. The receiver's ChildData reads the first
                        // <child> element.
                        xnodetable.InnerXml += chlidds.GetXml().Replace("<NewDataSet>", "").Replace("</NewDataSet>", "").Replace("<Table>", "<child>").Replace("</Table>", "</child>");
                    }
                }

                // info stays "false" unless the Server branch below runs, so with any other
                // ServerType this row is not posted.
                string info = "false";
    
                SiteHelper sh = new SiteHelper();
                // Only a server-type install posts here. The address comes from the site record's
                // trimmed SiteIP, with InfoClass=12, the sid and the row's GID in the query
                // string, and the row's own Table element is the body.
                if (SiteConfig.SiteOption.ServerType == "Server")
                {
                     M_SitePas mspa = bsp.GetSelectSID(SID);//根据站点的对象
                     info = sh.Sendinfo("http://" + mspa.SiteIP.Trim()+"/API/SitePortApi.aspx?InfoClass=12&Method=Getinfo&SID="+SID+"&ServerType=Server&GID=" + GID, xnodetable.OuterXml);
                }
                
                if (DataConverter.CBool(info))
                {
                    t++;
                }
            }

        }
        /// <summary>
        /// 提供权限请求
        /// </summary>
        /// <param name="sid"></param>
        /// <param name="fid"></param>
        /// <param name="pagesize"></param>
        /// <returns></returns>
        public string AccessPleaseContent(int sid, int fid, int pagesize)
        {
            SiteHelper sh = new SiteHelper();
            // Builds a run of sibling elements with no enclosing root, sent as one string. For
            // example, sid 3, fid 7 and pagesize 20 give
            // ...<SID>3</SID><ServerType>Client</ServerType><istype>2</istype><pagesize>20</pagesize><FID>7</FID>.
            string strEx = "<InfoClass>13</InfoClass>";
            strEx += "<orderid>1</orderid>";
            string strcontent;
            strEx += "<SID>" + sid + "</SID>";
            strEx += "<ServerType>Client</ServerType>";
            strEx += "<istype>2</istype>";
            strEx += "<pagesize>" + pagesize + "</pagesize>";
            strEx += "<FID>" + fid + "</FID>";
            // Goes to the configured ServerApiUrl rather than to a member site's IP, and the raw
            // reply is returned without parsing.
            strcontent = sh.Sendinfo(SiteConfig.SiteOption.ServerApiUrl.Trim() + "?Method=Getinfo", strEx);
            return strcontent;
        }
        /// <summary>
        /// 取得内容最大的GID
        /// </summary>
        /// <param name="sid"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public string MainPleaseContent(int sid, string ids)
        {
            SiteHelper sh = new SiteHelper();
            // Same fragment style as AccessPleaseContent, but with InfoClass 1 and istype 1. ids
            // is inserted as text without escaping, so it has to be plain text with no XML markup
            // characters.
            string strEx = "<InfoClass>1</InfoClass>";
            strEx += "<orderid>1</orderid>";
            strEx += "<ServerType>Client</ServerType>";
            strEx += "<istype>1</istype>";
            M_SitePas mspa;
            string strcontent;
            strEx += "<SID>" + sid + "</SID>";
            strEx += "<IDS>" + ids + "</IDS>";
            // Unlike AccessPleaseContent, the target is the member site's own SitePortApi page,
            // found through the SiteIP of the record for sid.
            mspa = bsp.GetSelectSID(sid);//根据站点的对象
            strcontent = sh.Sendinfo("http://" + mspa.SiteIP.Trim()+"/API/SitePortApi.aspx?Method=Getinfo", strEx);
            return strcontent;
        }
        /// <summary>
        /// 取得关联认栏目
        /// </summary>
        /// <param name="sid"></param>
        /// <param name="fid"></param>
        /// <param name="pagesize"></param>
        /// <returns></returns>
        public string ChildPleaseMain(int sid, int fid, int pagesize)
        {
            // The record returned for fid supplies ArticleS, which becomes the last argument of
            // the paging call below.
            M_Program pro_model = bp.GetSelect(fid);
            StringBuilder s = new StringBuilder("");
            // The element name keeps the spelling pageszie, the same one MainPleaseChild writes.
            s.Append("<pageszie>" + pagesize + "</pageszie>");
            
                // Only the first table of the paging result is read, and each of its rows yields
                // one Title element; no rows leaves just the pageszie element.
                DataTable dt = bsx.GetPageListContent("ZL_CommonModel", "GeneralID,title", 15, pagesize, "GeneralID", 0,pro_model.ArticleS).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // GeneralID goes into an attribute and the title into a CDATA section, so
                        // titles may hold < and & as they are. The "Title" index also finds a
                        // column named title, because DataRow column lookup ignores case when no
                        // two columns differ only by case.
                        s.Append("<Title GID=\"" + dt.Rows[i]["GeneralID"] + "\"><![CDATA[" + dt.Rows[i]["Title"] + "]]></Title>");
                
                    }
                }
            
            return s.ToString();
        }
        /// <summary>
        /// 按栏目列表接收内容并分析出相关的字段关联表
        /// </summary>
        /// <param name="lid">发送列表ID</param>
        /// <param name="fid"></param>
        /// <param name="type">内容接收类型</param>
        /// <returns></returns>
        public string proContent(int lid, int fid, int type)
        {
            B_SendList bsl = new B_SendList();
            string info = "false";
            int t = 0;
            // Each returned row describes one list of content to send and supplies the ArticleS,
            // SiteNode, F_ID and orderid values used in the loop.
            DataTable dscontent = bp.ProgramID(fid);
            // The send list fixes a single target, so every program row below goes to the same
            // SID.
            M_SendList In_sendlist = bsl.GetSelect(lid);
            if (dscontent.Rows.Count > 0)
            {
                for (int i = 0; i < dscontent.Rows.Count; i++)
                {
                    int sid = In_sendlist.SID;//取得站点ID
                        String strContent = dscontent.Rows[i]["ArticleS"].ToString();
                        DataSet content = bc.PRoContent(strContent);                            //查询此栏目下的所有内容
                        XmlDocument xdtable = new XmlDocument();
                        xdtable.LoadXml(content.GetXml());
                        XmlNodeList xnltable = xdtable.SelectNodes("//Table");
                        foreach (XmlNode xnodetable in xnltable)
                        {
                            // All three stay "0" when the element is absent. In Client mode a "0"
                            // is still looked up and is matched as the literal text
                            // <NodeID>0</NodeID> or <ModelID>0</ModelID>.
                            string modelid = "0", nodeid = "0", GID = "0";
                            //合成XML添加到原先的内容XML后
                            if (xnodetable.HasChildNodes)
                            {
                                XmlNodeList xlist = xnodetable.ChildNodes;
                                string tablename = "", itemid = "";
                                foreach (XmlNode item in xlist)
                                {
                                    switch (item.Name)
                                    {
                                        case "TableName":
                                            tablename = item.InnerText;
                                            break;
                                        case "ItemID":
                                            itemid = item.InnerText;
                                            break;
                                        case "ModelID":
                                            modelid = item.InnerText;
                                            break;
                                        case "NodeID":
                                            nodeid = item.InnerText;
                                            break;
                                        case "GeneralID":
                                            GID = item.InnerText;
                                            break;
                                    }
                                }
                                if (!string.IsNullOrEmpty(tablename) && !string.IsNullOrEmpty(itemid))
                                {
                                    DataSet chlidds = bc.PRoContentChilds(tablename, DataConverter.CLng(itemid));//XML关联关系
                                    // SiteNode is appended only together with the child rows. A
                                    // row without TableName or ItemID therefore reaches the
                                    // receiver with neither, and mustChange leaves its SiteNode
                                    // list empty.
                                    xnodetable.InnerXml = xnodetable.InnerXml + "<SiteNode>" + dscontent.Rows[i]["SiteNode"].ToString() +"</SiteNode>"+ chlidds.GetXml().Replace("<NewDataSet>", "").Replace("</NewDataSet>", "").Replace("<Table>", "<child>").Replace("</Table>", "</child>");
                                }
                            }
                            SiteHelper sh = new SiteHelper();
                            // Server mode prefixes the row with header elements (InfoClass 1, the
                            // row's F_ID and orderid, sid, type as istype, GID and lid). It then
                            // posts header plus Table element as one body to the site's
                            // SitePortApi page.
                            if (SiteConfig.SiteOption.ServerType == "Server")
                            {
                                 M_SitePas mspa = bsp.GetSelectSID(sid);//根据站点的对象
                                 string strEx= "<InfoClass>1</InfoClass>";
                                 strEx += "<FID>" + dscontent.Rows[i]["F_ID"].ToString() + "</FID>";
                                 strEx += "<orderid>" + dscontent.Rows[i]["orderid"].ToString() + "</orderid>";
                                 strEx = strEx + "<SID>" + sid + "</SID>";
                                 strEx += "<ServerType>Server</ServerType>";
                                 strEx += "<istype>" + type + "</istype>";
                                 strEx = strEx + "<GID>" + GID + "</GID>";
                                 strEx = strEx + "<lid>" + lid + "</lid>";
                                info = sh.Sendinfo("http://" + mspa.SiteIP.Trim() + "/API/SitePortApi.aspx?Method=Getinfo", strEx + xnodetable.OuterXml); 
                            }
                            // The two modes are tested separately. A ServerType that is neither
                            // Server nor Client posts nothing, and info keeps whatever value it
                            // already had.
                            if (SiteConfig.SiteOption.ServerType == "Client")//客户端方式
                            {
                                //判断内容里的相应的栏目转换为主系统里的栏目ID
                                StringBuilder sb = new StringBuilder();
                                sb.Append(xnodetable.OuterXml);
                                // Node and model IDs are replaced by the returned MainID (lookups
                                // typed 6 and 7 for this sid) only when the result has a U_ID
                                // above zero; otherwise the local ID is sent as it is.
                                M_UnionInfo m = bu.GetChildID(DataConverter.CLng(nodeid), 6, sid);
                                if (m.U_ID > 0)
                                    sb.Replace("<NodeID>" + nodeid + "</NodeID>", "<NodeID>" + m.MainID + "</NodeID>");

                                M_UnionInfo m1 = bu.GetChildID(DataConverter.CLng(modelid), 7, sid);
                                if (m1.U_ID > 0)
                                    sb.Replace("<ModelID>" + modelid + "</ModelID>", "<ModelID>" + m1.MainID + "</ModelID>");
                                // Client mode posts to the configured ServerApiUrl and carries
                                // FID, orderid and SID in the query string instead of header
                                // elements.
                                info = sh.Sendinfo(SiteConfig.SiteOption.ServerApiUrl.Trim() + "?InfoClass=1&Method=Getinfo&FID=" + dscontent.Rows[i]["F_ID"].ToString() + "&orderid=" + dscontent.Rows[i]["orderid"].ToString() + "&SID=" + sid, sb.ToString());
                            }
                            if (DataConverter.CBool(info))
                            {
                                t++;
                            }
                        }
                    
                }
            }
            // Only the reply to the most recent post is returned, since each post overwrites info.
            // "false" comes back when no row was posted at all.
            return info;
        }
        /// <summary>
        /// 按栏目ID接收内容并分析出相关的字段关联表
        /// </summary>
        /// <param name="fid"></param>
        /// <param name="type">内容接收类型</param>
        /// <returns></returns>
        public void proContentS(int fid, int type)
        {
            int t = 0;
            // Unlike proContent, each program row here carries its own SID, so different rows may
            // go to different sites.
            DataTable dscontent = bp.ProgramID(fid);
            // s is shared by all program rows and batches, and it is emptied only after a
            // Server-mode post.
            StringBuilder s = new StringBuilder();
            if (dscontent.Rows.Count > 0)
            {
                for (int i = 0; i < dscontent.Rows.Count; i++)
                {
                    int sid = DataConverter.CLng(dscontent.Rows[i]["SID"].ToString());//取得站点ID
                    string strContent = dscontent.Rows[i]["ArticleS"].ToString();
              
                    DataSet content = bc.PRoContent(strContent);//查询此栏目下的所有内容
                        
                        DataTable dt = content.Tables[0];
                        // Titles are sent in batches of sizeInt rows. AddInt counts the full
                        // batches and LastIndex the rows left over.
                        int sizeInt = 2;
                        if (dt.Rows.Count > 0)
                        {
                            int AddInt = dt.Rows.Count / sizeInt;
                            int LastIndex = dt.Rows.Count % sizeInt;
                            // The loop runs AddInt + 1 times: full batches first, then a remainder
                            // pass. For example, 5 rows give AddInt 2 and LastIndex 1, so the
                            // passes cover rows 0–1, 2–3 and then 4. With 4 rows the last pass
                            // adds no titles, yet it still reaches the post below with an empty s.
                            for (int j = 0; j <= AddInt; j++)
                            {
                                if (j != AddInt)
                                {
                                    // For pass j this covers rows j*2 up to j*2+1; pass 1, for
                                    // example, covers rows 2 and 3.
                                    for (int y = j * sizeInt; y < sizeInt + j * sizeInt; y++)
                                    {
                                        s.Append("<Title GID=\"" + dt.Rows[y]["GeneralID"] + "\"><![CDATA[" + dt.Rows[y]["Title"] + "]]></Title>");
                                    }
                                }
                                else
                                {
                                    if (LastIndex > 0)
                                    {
                                        // Covers only the leftover rows, starting right after the
                                        // last full batch.
                                        for (int z = j * sizeInt; z < (j * sizeInt) + LastIndex; z++)
                                        {
                                            s.Append("<Title GID=\"" + dt.Rows[z]["GeneralID"] + "\"><![CDATA[" + dt.Rows[z]["Title"] + "]]></Title>");
                                        }
                                    }
                                }
                                string info = "false";
                                SiteHelper sh = new SiteHelper();
                                if (SiteConfig.SiteOption.ServerType == "Server")
                                {
                                     M_SitePas mspa = bsp.GetSelectSID(sid);//根据站点的对象
                                     // Echoes the site IP and the HTML-encoded batch into the
                                     // current HTTP response, so this method needs a live
                                     // HttpContext.
                                     HttpContext.Current.Response.Write(HttpUtility.HtmlEncode(mspa.SiteIP) + "<br/>" + HttpUtility.HtmlEncode(s.ToString()));
                                     // InfoClass=10 with SID=0 in the query string; the batch of
                                     // Title elements is the body.
                                     info = sh.Sendinfo("http://" + mspa.SiteIP.Trim()+"/API/SitePortApi.aspx?InfoClass=10&Method=Getinfo&FID=" + dscontent.Rows[i]["F_ID"].ToString() + "&orderid=" + dscontent.Rows[i]["orderid"].ToString() + "&SID=" + 0 + "&ServerType=Server&istype=" + type, s.ToString());
                                     s.Remove(0, s.Length);//清空
                                }
                            
                                if (DataConverter.CBool(info))
                                {
                                    t++;
                                }
                            }
                        }
                   
                }
            }
        }
        /// <summary>
        /// 取得各个栏目GID对应的文章标题
        /// </summary>
        /// <param name="pageszie"></param>
        /// <param name="nodeid"></param>
        /// <returns></returns>
        public string MainPleaseChild(int pageszie, int nodeid)
        {
            StringBuilder s = new StringBuilder("");
            s.Append("<pageszie>" + pageszie + "</pageszie>");

            M_UnionInfo tlmodel = new M_UnionInfo();
            // Same paging call and output shape as ChildPleaseMain, but filtered by nodeid instead
            // of by a program's ArticleS.
            DataTable dt = bsx.GetPageList("ZL_CommonModel", "GeneralID,title", 15, pageszie, "GeneralID", 0,nodeid).Tables[0];
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each row's GeneralID is looked up with type 4 and SID 0. Only rows whose
                    // result has a U_ID of zero or less are listed.
                    tlmodel = bu.GetChildID(DataConverter.CLng(dt.Rows[i]["GeneralID"]), 4, 0);
                    //判断内容是否已发布站群站点
                    if (tlmodel.U_ID <= 0)
                    {
                        s.Append("<Title GID=\"" + dt.Rows[i]["GeneralID"] + "\"><![CDATA[" + dt.Rows[i]["Title"] + "]]></Title>");
                    }
                }
            }

            return s.ToString();
        }
        /// <summary>
        /// 将XML组装成commondata对象
        /// </summary>
        /// <param name="Xcontent"></param>
        /// <returns></returns>
        public M_CommonData oneCommonData(string Xcontent)
        {
            M_CommonData md = new M_CommonData();
            System.Xml.XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external resources that the document refers
            // to.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(Xcontent);
            // Only the first Table element is read. Xcontent must contain one, or objXmlNode is
            // null and the HasChildNodes call throws NullReferenceException.
            XmlNode objXmlNode = xmlDoc.SelectSingleNode("//Table");
            if (objXmlNode.HasChildNodes)
            {
                System.Xml.XmlNodeList xtable = objXmlNode.ChildNodes;
                foreach (XmlNode item in xtable)
                {
                    // Empty elements such as <Title/> have no child node and are skipped, so those
                    // properties keep their defaults.
                    if (item.HasChildNodes)
                    {
                        switch (item.Name)
                        {
                            case "GeneralID":
                                // Each value is the text of the element's first child node.
                                // Numbers go through CLng and dates through CDate, and element
                                // names not listed, such as SiteNode or child, are ignored.
                                md.GeneralID = DataConverter.CLng(item.FirstChild.InnerText);
                                break;
                            case "NodeID":
                                md.NodeID = DataConverter.CLng(item.FirstChild.InnerText);
                                break;
                            case "ModelID":
                                md.ModelID = DataConverter.CLng(item.FirstChild.InnerText);
                                break;
                            case "ItemID":
                                md.ItemID = DataConverter.CLng(item.FirstChild.InnerText);
                                break;
                            case "TableName":
                                md.TableName = item.FirstChild.InnerText;
                                break;
                            case "Title":
                                md.Title = item.FirstChild.InnerText;
                                break;
                            case "Inputer":
                                // Inputer tests the first child's InnerText, while the string
                                // cases below test its Value. A first child that is itself an
                                // element has a null Value, and those properties then become "".
                                md.Inputer = string.IsNullOrEmpty(item.FirstChild.InnerText) ? "" : item.FirstChild.InnerText;
                                break;
                            case "Hits":
                                md.Hits = DataConverter.CLng(item.FirstChild.InnerText);
                                break;
                            case "CreateTime":
                                md.CreateTime = DataConverter.CDate(item.FirstChild.InnerText);
                                break;
                            case "Status":
                                md.Status = DataConverter.CLng(item.FirstChild.InnerText);
                                break;
                            case "EliteLevel":
                                md.EliteLevel = DataConverter.CLng(item.FirstChild.InnerText);
                                break;
                            case "InfoID":
                                md.InfoID = string.IsNullOrEmpty(item.FirstChild.Value) ? "" : item.FirstChild.InnerText;
                                break;
                            case "SpecialID":
                                md.SpecialID = string.IsNullOrEmpty(item.FirstChild.Value) ? "" : item.FirstChild.InnerText;
                                break;
                            case "IsCreate":
                                md.IsCreate = DataConverter.CLng(item.FirstChild.InnerText);
                                break;
                            case "HtmlLink":
                                md.HtmlLink = string.IsNullOrEmpty(item.FirstChild.Value) ? "" : item.FirstChild.InnerText;
                                break;
                            case "Template":
                                md.Template = string.IsNullOrEmpty(item.FirstChild.Value) ? "" : item.FirstChild.InnerText;
                                break;
                            case "Tagkey":
                                md.TagKey = string.IsNullOrEmpty(item.FirstChild.Value) ? "" : item.FirstChild.InnerText;
                                break;
                            case "UpDateTime":
                                md.UpDateTime = DataConverter.CDate(item.FirstChild.InnerText);
                                break;

                            case "UpDateType":
                                md.UpDateType = DataConverter.CLng(item.FirstChild.InnerText);
                                break;

                        }

                    }
                }
            }
            // These two are set to "" whatever the XML holds.
            md.PdfLink = "";
            md.Titlecolor = "";
            return md;
        }

        /// <summary>
        /// 将XML转换成关联对象
        /// </summary>
        /// <param name="Xcontent"></param>
        /// <returns></returns>
        public Hashtable ChildData(string Xcontent)
        {
            Hashtable ht = new Hashtable();
            System.Xml.XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external resources that the document refers
            // to.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(Xcontent);
            // Only the first child element is used. XML without one makes objXmlNode null, and
            // HasChildNodes then throws.
            XmlNode objXmlNode = xmlDoc.SelectSingleNode("//child");
            if (objXmlNode.HasChildNodes)
            {
                System.Xml.XmlNodeList xtable = objXmlNode.ChildNodes;
                foreach (XmlNode item in xtable)
                {
                    if (item.HasChildNodes)
                    {
                        // Each column element becomes one entry keyed by its name, and empty
                        // elements map to "". Hashtable.Add throws ArgumentException if the same
                        // name appears twice, and later lookups by key are case-sensitive.
                        ht.Add(item.Name, string.IsNullOrEmpty(item.FirstChild.InnerText) ? "" : item.FirstChild.InnerText);
                    }
                    else
                    {
                        ht.Add(item.Name, "");
                    }
                }
            }
            return ht;
        }
        /// <summary>
        /// 插入/更新内容
        /// </summary>
        /// <param name="Xcontent">Xml数据</param>
        /// <param name="sid"></param>
        /// <returns></returns>
        public bool mustChange(string Xcontent, int sid)
        {
            B_ModelField bf = new B_ModelField();
            B_Content bc = new B_Content();
            // Xcontent is parsed three times: here for the common columns, below for SiteNode, and
            // in ChildData for the detail row.
            M_CommonData md = oneCommonData(Xcontent);
            //modelid替换
            M_UnionInfo un = bu.GetMainNodeID(md.ModelID, 3, 0);
            if (un.U_ID > 0)
            {
                md.ModelID = un.ChildID;
            }

            System.Xml.XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(Xcontent);
            XmlNode objXmlNode = xmlDoc.SelectSingleNode("//Table");
            string snode = "";
            // Any failure while reading SiteNode is swallowed and leaves snode empty, so no extra
            // node links are written later.
            try
            {
                if (objXmlNode.HasChildNodes)
                {
                    System.Xml.XmlNodeList xtable = objXmlNode.ChildNodes;
                    foreach (XmlNode item in xtable)
                    {
                        if (item.HasChildNodes && item.Name == "SiteNode")
                        {
                            snode = item.FirstChild.InnerText;
                        }
                    }
                }
            }
            catch
            {
            }

            //栏目ID替换
            M_UnionInfo nun = bu.GetMainNodeID(md.NodeID, 1, 0);
            if (nun.U_ID > 0)
            {
                md.NodeID = nun.ChildID;
            }

            //取得关联关系对象
            Hashtable ht = ChildData(Xcontent);
            //根据ModelName取得模型表中的字段
            DataTable dt = bf.GetModelFieldList(md.ModelID).Tables[0];
            //将字段添加到内容字段对象中
            DataTable dc = new DataTable();
            // dc collects one row per value to store: the field's own row, plus a FileSize or
            // ThumbField row placed before it when the field type calls for one.
            dc.Columns.Add(new DataColumn("FieldName", typeof(string)));
            dc.Columns.Add(new DataColumn("FieldType", typeof(string)));
            dc.Columns.Add(new DataColumn("FieldValue", typeof(string)));
            foreach (DataRow dr in dt.Rows)
            {
                // A required field that is missing from the child row, or is present but empty, is
                // reported through function.WriteErrMsg with the field alias. Because the lookup
                // is case-sensitive, a FieldName that differs from the element name only in case
                // counts as missing.
                if (DataConverter.CBool(dr["IsNotNull"].ToString()))
                {
                    if (string.IsNullOrEmpty(ht[dr["FieldName"].ToString()] == null ? "" : ht[dr["FieldName"].ToString()].ToString()))
                    {
                        function.WriteErrMsg(dr["FieldAlias"].ToString() + "不能为空!");
                    }
                }

                #region 附件处理
                if (dr["FieldType"].ToString() == "FileType")//处理文件类型字段
                {
                    // Content is read as comma-separated name=value pairs. The first value is a
                    // flag and the second is the name of a companion column. For example,
                    // "a=…,b=SizeCol" with a flag that converts to true yields a FileSize row for
                    // SizeCol holding this field's own value. Fewer than two pairs, or a pair
                    // without '=', throws IndexOutOfRangeException.
                    string[] crr = dr["Content"].ToString().Split(',');
                    bool tempbool = DataConverter.CBool(crr[0].Split('=')[1]);
                    string tempfield = crr[1].Split('=')[1];
                    if (tempbool && tempfield != "")
                    {

                        DataRow dri = dc.NewRow();
                        dri[0] = tempfield;
                        dri[1] = "FileSize";
                        dri[2] = ht[dr["FieldName"].ToString()] == null ? "" : ht[dr["FieldName"].ToString()].ToString();
                        dc.Rows.Add(dri);
                    }
                }
                ///处理缩略图
                if (dr["FieldType"].ToString() == "MultiPicType")
                {
                    // The same name=value layout as FileType; here the second value names the
                    // thumbnail column.
                    string[] ss = dr["Content"].ToString().Split(',');

                    bool bb = DataConverter.CBool(ss[0].Split('=')[1]);
                    string field = ss[1].Split('=')[1];
                    if (bb && field != "")
                    {
                        // Only this receiver demands a thumbnail value. ChildmustChange adds the
                        // ThumbField row without checking it.
                        if (string.IsNullOrEmpty(ht[dr["FieldName"].ToString()] == null ? "" : ht[dr["FieldName"].ToString()].ToString()))
                        {
                            function.WriteErrMsg(dr["FieldAlias"].ToString() + "的缩略图不能为空!");
                        }
                        DataRow sdr = dc.NewRow();
                        sdr[0] = field;
                        sdr[1] = "ThumbField";
                        sdr[2] = ht[dr["FieldName"].ToString()] == null ? "" : ht[dr["FieldName"].ToString()].ToString();
                        dc.Rows.Add(sdr);
                    }
                }

                #endregion
                DataRow sdr1 = dc.NewRow();
                sdr1[0] = dr["FieldName"].ToString();
                string occkkk = dr["FieldType"].ToString();
                sdr1[1] = occkkk;
                string ccc=ht[dr["FieldName"].ToString()] == null ? "" : ht[dr["FieldName"].ToString()].ToString();
                // Only these three text field types pass through sll.ProcessSen before storage;
                // every other type is stored as received.
                if(occkkk =="TextType" || occkkk =="MultipleTextType" || occkkk =="MultipleHtmlType"){
                        ccc=sll.ProcessSen(ccc);
                }
                sdr1[2]=ccc;
                dc.Rows.Add(sdr1);
            }
            bool isskk = false;
            //实现更新内容
            //根据相应的字段增加并取得此信息的主ID
            //判断此主ID是否在站群中存在，存在时替换成站群原有ID，不存在更新关联
            M_UnionInfo tlmodel = bu.GetMainNodeID(md.GeneralID, 4, 0);
            if (tlmodel.U_ID > 0)
            {
                try
                {
                    // ItemID is taken from the existing local record, so the update targets the
                    // stored item rather than the sender's ItemID.
                    md.GeneralID = tlmodel.ChildID;
                    M_CommonData tcd = bc.GetCommonData(md.GeneralID);
                    md.ItemID = tcd.ItemID;
                    bc.UpdateContent(dc, md);
                    isskk = true;
                }
                catch
                {
                    // Any failure in the lookup or update makes the method return false. In the
                    // else branch AddContent is outside a try, so its exceptions reach the caller.
                    isskk = false;
                }

            }
            else
            {

                //如果不存，用相应的ID增加新内容并取得ID
                int itemid = bc.AddContent(dc, md);
                //同步更新关联表,栏目(主节点-由GID页面获取栏目ID后，TLTYPEID=1)
                try
                {
                    if (!string.IsNullOrEmpty(snode))
                    {
                        // snode is a comma-separated list of node IDs, and empty entries are
                        // dropped. For example, "3,,8" gives two inserts, for nodes 3 and 8.
                        string[] part = snode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        // One M_MultiNode is reused, and only N_NodeID changes before each insert.
                        M_MultiNode mnode = new M_MultiNode();
                        B_MultiNode bmode = new B_MultiNode();
                        mnode.N_ItemID = itemid;
                        for (int i = 0; i < part.Length; i++)
                        {
                            mnode.N_NodeID = DataConverter.CLng(part[i]);
                            bmode.GetInsert(mnode);
                        }
                    }

                }
                catch
                {
                }

                //增加关联表

                M_UnionInfo tlu = new M_UnionInfo();
                // The incoming GeneralID is stored as MainID and the new item as ChildID with SID
                // 0. This is the pairing the type 4 lookup above is given on a later receipt.
                tlu.MainID = md.GeneralID;
                tlu.ChildID = itemid;
                tlu.addtime = DateTime.Now;
                tlu.ISTYPE = 4;
                tlu.SID = 0;//本地发起,SID=0
                bu.GetInsert(tlu);
                isskk = true;
            }
            return isskk;
        }
        /// <summary>
        /// 插入/更新附表内容
        /// </summary>
        /// <param name="Xcontent">Xml数据</param>
        /// <param name="sid"></param>
        /// <returns></returns>
        public bool ChildmustChange(string Xcontent, int sid)
        {
            B_ModelField bf = new B_ModelField();
            B_Content bc = new B_Content();
            M_CommonData md = oneCommonData(Xcontent);
            // The node ID is saved before any remapping, so the type 99 lookup after an update
            // below sees the sender's value.
            int nodeid = md.NodeID;//附表内容有本级栏目ID保存
            M_UnionInfo tlmodel;
            // Only positive model IDs are looked up with the sending sid, and a found record's
            // MainID replaces them.
            if (md.ModelID > 0)
            {
                tlmodel = bu.GetChildID(md.ModelID, 3, sid);
                if (tlmodel.U_ID > 0)
                {
                    md.ModelID = tlmodel.MainID;
                }
            }
            else
            {
                // A model ID of zero or below is not looked up; only its sign is dropped, so -12
                // becomes 12 and 0 stays 0.
                md.ModelID = Math.Abs(md.ModelID);
            }

            System.Xml.XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(Xcontent);
            // Reads SiteNode exactly as mustChange does, and any failure leaves snode empty.
            XmlNode objXmlNode = xmlDoc.SelectSingleNode("//Table");
            string snode = "";
            try
            {
                if (objXmlNode.HasChildNodes)
                {
                    System.Xml.XmlNodeList xtable = objXmlNode.ChildNodes;
                    foreach (XmlNode item in xtable)
                    {
                        if (item.HasChildNodes && item.Name == "SiteNode")
                        {
                            snode = item.FirstChild.InnerText;
                        }
                    }
                }
            }
            catch
            {
            }
            //取得关联关系对象
            Hashtable ht = ChildData(Xcontent);
            //根据ModelName取得模型表中的字段
            DataTable dt = bf.GetModelFieldList(md.ModelID).Tables[0];
            //将字段添加到内容字段对象中
            DataTable dc = new DataTable();
            dc.Columns.Add(new DataColumn("FieldName", typeof(string)));
            dc.Columns.Add(new DataColumn("FieldType", typeof(string)));
            dc.Columns.Add(new DataColumn("FieldValue", typeof(string)));
            // Builds the same field table as mustChange, except that an empty thumbnail value is
            // not reported.
            foreach (DataRow dr in dt.Rows)
            {

                if (DataConverter.CBool(dr["IsNotNull"].ToString()))
                {
                    if (string.IsNullOrEmpty(ht[dr["FieldName"].ToString()] == null ? "" : ht[dr["FieldName"].ToString()].ToString()))
                    {
                        function.WriteErrMsg(dr["FieldAlias"].ToString() + "不能为空!");
                    }
                }
                #region 附件处理
                if (dr["FieldType"].ToString() == "FileType")//处理文件类型字段
                {
                    string[] crr = dr["Content"].ToString().Split(',');
                    bool tempbool = DataConverter.CBool(crr[0].Split('=')[1]);
                    string tempfield = crr[1].Split('=')[1];
                    if (tempbool && tempfield != "")
                    {

                        DataRow dri = dc.NewRow();
                        dri[0] = tempfield;
                        dri[1] = "FileSize";
                        dri[2] = ht[dr["FieldName"].ToString()] == null ? "" : ht[dr["FieldName"].ToString()].ToString();
                        dc.Rows.Add(dri);
                    }
                }
                ///处理缩略图
                if (dr["FieldType"].ToString() == "MultiPicType")
                {
                    string[] ss = dr["Content"].ToString().Split(',');

                    bool bb = DataConverter.CBool(ss[0].Split('=')[1]);
                    string field = ss[1].Split('=')[1];
                    if (bb && field != "")
                    {
                        DataRow sdr = dc.NewRow();
                        sdr[0] = field;
                        sdr[1] = "ThumbField";
                        sdr[2] = ht[dr["FieldName"].ToString()] == null ? "" : ht[dr["FieldName"].ToString()].ToString();
                        dc.Rows.Add(sdr);
                    }
                }
                #endregion
                DataRow sdr1 = dc.NewRow();
                sdr1[0] = dr["FieldName"].ToString();
                string occkkk = dr["FieldType"].ToString();
                sdr1[1] = occkkk;
                string ccc=ht[dr["FieldName"].ToString()] == null ? "" : ht[dr["FieldName"].ToString()].ToString();
                if(occkkk =="TextType" || occkkk =="MultipleTextType" || occkkk =="MultipleHtmlType"){
                    ccc=sll.ProcessSen(ccc);
                }
                sdr1[2]=ccc;
                dc.Rows.Add(sdr1);
            }
            bool isskk = false;
            //要修改的ID
            M_UnionInfo tlmodel1 = new M_UnionInfo();
            //增加第二种关联方式，按节点ID进行转换（此种关联优先权更高）
            tlmodel1 = bu.GetChildID(md.NodeID, 99, sid);
            // The type 99 lookup is tried before the sign check, so negative node IDs are looked
            // up too. Only when it returns no record does the type 1 lookup or Math.Abs apply.
            if (tlmodel1.U_ID > 0)
            {
                md.NodeID = tlmodel1.MainID;
            }
            else
            {
                //取得栏目ID，大于0时才取ID，否则为附表标识
                if (md.NodeID > 0)
                {
                    tlmodel1 = bu.GetChildID(md.NodeID, 1, sid);
                    if (tlmodel1.U_ID > 0)
                    {
                        md.NodeID = tlmodel1.MainID;
                    }
                }
                else
                {
                    // Zero or negative node IDs skip the type 1 lookup and only lose their sign,
                    // so -5 becomes 5.
                    md.NodeID = Math.Abs(md.NodeID);
                }
            }
            //实现更新内容
            M_MultiNode mnew = new M_MultiNode();
            B_MultiNode bmnew = new B_MultiNode();
            //根据相应的字段增加并取得此信息的主ID
            //判断此主ID是否在站群中存在，存在时替换成站群原有ID，不存在更新关联
            //取得内容主ID为了修改
            tlmodel = new M_UnionInfo();
            // The record inserted in the else branch uses type 4 and this sid, with the new local
            // ID as MainID and the incoming GeneralID as ChildID. A returned U_ID above zero makes
            // its MainID the local ID to update.
            tlmodel = bu.GetChildID(md.GeneralID, 4, sid);
            if (tlmodel.U_ID > 0)
            {
                try
                {
                    // ItemID comes from the stored local record, so UpdateContent targets the
                    // existing item.
                    md.GeneralID = tlmodel.MainID;
                    M_CommonData tcd = bc.GetCommonData(md.GeneralID);
                    md.ItemID = tcd.ItemID;
                    bc.UpdateContent(dc, md);

                    //内容节点添加或更新到多栏目关联表
                    tlmodel = bu.GetChildID(nodeid, 99, sid);
                    // The multi-node row is added only when a type 99 record exists for the
                    // sender's original node and that item/node pair is not already recorded. This
                    // stops repeated receipts from adding duplicate links.
                    if (tlmodel.U_ID > 0 && !bmnew.isExistN_ID(md.GeneralID, tlmodel.MainID))
                    {
                        mnew.N_NodeID = tlmodel.MainID;
                        mnew.N_ItemID = md.GeneralID;
                        bmnew.GetInsert(mnew);
                    }
                    isskk = true;
                }
                catch
                {
                    isskk = false;
                }

            }
            else
            {
                //如果不存，用相应的ID增加新内容并取得ID
                int itemid = bc.AddContent(dc, md);
                //同步更新关联表,栏目(主节点-由GID页面获取栏目ID后，TLTYPEID=1)
                try
                {
                    if (!string.IsNullOrEmpty(snode))
                    {
                        // Empty entries are dropped, and each remaining ID is inserted only if
                        // that item/node pair does not exist yet.
                        string[] part = snode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        mnew.N_ItemID = itemid;
                        for (int i = 0; i < part.Length; i++)
                        {
                            //判断是否存在，不存在则增加，采集使用
                            if (!bmnew.isExistN_ID(itemid, DataConverter.CLng(part[i])))
                            {
                                mnew.N_NodeID = DataConverter.CLng(part[i]);
                                bmnew.GetInsert(mnew);
                            }
                        }
                    }
                }
                catch
                {
                }
                //增加关联表

                M_UnionInfo tlu = new M_UnionInfo();
                // Stored the other way round from mustChange: the new local item is MainID, the
                // incoming GeneralID is ChildID, and the sending sid is kept. This matches the
                // type 4 lookup with sid above.
                tlu.MainID = itemid;
                tlu.ChildID = md.GeneralID;
                tlu.addtime = DateTime.Now;

                tlu.ISTYPE = 4;

                tlu.SID = sid;//发起站点ID
                bu.GetInsert(tlu);
                
                isskk = true;
            }
            return isskk;
        }
    }
}
