/*
 * Builds the XML requests and reply fragments for program (channel) data exchanged between a
 * client site and the main site. AccessProgram and AccessProgramIDS send InfoClass 13 requests to
 * the configured server API. They send only when a ServerApiUrl is set and this site's ServerType
 * is Client, and otherwise return empty text. outProgramXml and ChildPleaseMain build paged reply
 * fragments from program rows and from the node list of one program. MainPleaseProgram sends a
 * Server request for one program's data.
 */
using System;
using System.Data;
using System.Security;
using EvreTix.BLL;
using System.Text;
using EvreTix.Model;
using EvreTix.Components;

namespace EvreTix.SiteServer
{
    public class SiteProgram
    {
        /// <summary>
        /// Business-layer helpers are created with each SiteProgram and used by its methods.
        /// </summary>
        B_Program bp = new B_Program();
        B_Node bn = new B_Node();
        B_Model bm = new B_Model();
        B_ModelField bf = new B_ModelField();
        B_UnionInfo bu = new B_UnionInfo();
        B_SitePas bsp = new B_SitePas();
        B_SiteInfoXMl bsx = new B_SiteInfoXMl();
        public SiteProgram()
        {
        }
        #region 通过站点序列号SID访问主站频道数据

        /// <summary>
        /// 通过站点序列号SID访问主站频道数据
        /// </summary>
        /// <param name="sid">站点序列号</param>
        /// <param name="pagesize">pagesize=0即返回所有(默认是每次返回15条数据)</param>
        /// <returns></returns>
        public string AccessProgram(int sid, int pagesize)
        {
            if (!string.IsNullOrEmpty(SiteConfig.SiteOption.ServerApiUrl))
            {
                if (SiteConfig.SiteOption.ServerType == "Client")
                {
                    SiteHelper sh = new SiteHelper();
                    // The request has no root element. It carries InfoClass 13 and istype 1, the
                    // SID, and the page value in the element named pageszie, marked as a Client
                    // request.
                    string oData = "<InfoClass>13</InfoClass>";
                    oData += "<orderid>1</orderid>";
                    oData += "" + "<SID>" + sid + "</SID>";
                    oData += "<ServerType>Client</ServerType>";
                    oData += "<istype>1</istype>";
                    oData += "" + "<pageszie>" + pagesize + "</pageszie>";
                    // The configured URL is trimmed and the Getinfo method appended; the reply is
                    // returned as received.
                    string pp = sh.Sendinfo(SiteConfig.SiteOption.ServerApiUrl.Trim() + "?Method=Getinfo", oData);
                    return pp;
                }
            }
            return "";
        }
        /// <summary>
        /// 通过站点序列号SID访问主站,频道数据集合
        /// </summary>
        /// <param name="sid">站点序列</param>
        /// <param name="fids">频道对应ID</param>
        /// <param name="Ftype">频道类型</param>
        /// <returns></returns>
        public string AccessProgramIDS(string IDS, string fids, int Ftype,int sid)
        {
            if (!string.IsNullOrEmpty(SiteConfig.SiteOption.ServerApiUrl))
            {
                if (SiteConfig.SiteOption.ServerType == "Client")
                {
                    SiteHelper sh = new SiteHelper();
                    string oData = "<InfoClass>13</InfoClass>";
                    oData += "<orderid>1</orderid>";
                    oData += "<ServerType>Client</ServerType>";
                    // istype 4 asks for a set of programs. The IDS and FIDs lists and the Ftype
                    // value are inserted as raw text without escaping.
                    oData += "<istype>4</istype>";
                    oData += "" + "<SID>" + sid + "</SID>";
                    oData += "" + "<FIDs>" + fids + "</FIDs>";
                    oData += "" + "<IDS>" + IDS + "</IDS>";
                    oData += "" + "<Ftype>" + Ftype + "</Ftype>";
                    string ss = sh.Sendinfo(SiteConfig.SiteOption.ServerApiUrl.Trim() + "?Method=Getinfo", oData);
                    return ss;
                }
            }
            return "";
        }
        #endregion
        /// <summary>
        /// 返回子站对应的频道名，频道序列，pagesize=0什么都不返回
        /// </summary>
        /// <param name="pagesize">pagesize=0什么都不返回</param>
        /// <returns></returns>
        public StringBuilder outProgramXml(int sid,int pagesize)
        {
            StringBuilder getXml = new StringBuilder();

            // The page value is written first, followed by one Program element per row.
            getXml.Append("<pageszie>" + pagesize + "</pageszie>");


            DataTable mdt = bp.GetPageListContent("ZL_Program", "F_ID,Type,Fname", 15, pagesize, "F_ID", 0,sid.ToString()).Tables[0];
            if (mdt.Rows.Count > 0)
            {
                for (int i = 0; i < mdt.Rows.Count; i++)
                {
                    // Fname is escaped with SecurityElement.Escape so characters such as & and <
                    // keep the XML well-formed; F_ID and Type are written as they are.
                    getXml.Append("<Program><F_ID>" + mdt.Rows[i]["F_ID"] + "</F_ID>" + "<Fname>" + SecurityElement.Escape(mdt.Rows[i]["Fname"].ToString()) + "</Fname>" + "<Type>" + mdt.Rows[i]["Type"] + "</Type></Program>");
                }
            }
            return getXml;
        }
        /// <summary>
        /// 通过频道ID返回对应的文章标题
        /// </summary>
        /// <param name="fid">频道ID</param>
        /// <param name="pagesize">pagesize=0什么都不返回</param>
        /// <param name="sid">站点序列</param>
        /// <returns></returns>
        public string ChildPleaseMain(int sid, int fid, int pagesize)
        {
            // The program's ArticleS value is passed as the filter of the node query.
            M_Program mp = bp.GetSelect(fid);
           
            StringBuilder strcc = new StringBuilder("");
            strcc.Append("<pageszie>" + pagesize + "</pageszie>");

            DataTable mdt = bsx.GetPageListContent("ZL_Node", "NodeID,NodeName", 15, pagesize, "NodeID", 0,mp.ArticleS).Tables[0];
            if (mdt.Rows.Count > 0)
            {
                for (int i = 0; i < mdt.Rows.Count; i++)
                {
                    // Each node becomes a Title element with its NodeID in the GID attribute and
                    // its NodeName inside a CDATA section instead of being escaped.
                    strcc.Append("<Title GID=\"" + mdt.Rows[i]["NodeID"] + "\"><![CDATA[" + mdt.Rows[i]["NodeName"] + "]]></Title>");

                }
            }

            return strcc.ToString();
        }
        /// <summary>
        /// 通过主站关联码和页数返回主站对应的数据
        /// </summary>
        /// <param name="fid">主站关联码</param>
        /// <param name="pagesize">页数</param>
        /// <param name="sid">站点序列</param>
        /// <returns></returns>
        public string MainPleaseProgram(int fid, int pagesize, int sid)
        {
            SiteHelper sh = new SiteHelper();
            M_SitePas mpas = bsp.GetSelectSID(sid);
            string oData = "<InfoClass>13</InfoClass>";
            oData += "<orderid>1</orderid>";
            oData += "" + "<SID>" + sid + "</SID>";
            oData += "" + "<FID>" + fid + "</FID>";
            oData += "<ServerType>Server</ServerType>";
            oData += "<istype>2</istype>";
            oData += "" + "<pagesize>" + pagesize + "</pagesize>";
            // Unlike the client requests, this one is sent without checking ServerApiUrl or
            // ServerType, and the page value travels in an element named pagesize.
            string ss = sh.Sendinfo(SiteConfig.SiteOption.ServerApiUrl.Trim() + "?Method=Getinfo", oData);

            return ss;
        }
    }
}
