/*
 * Turns publish requests into send-list records, then expands stored records into further
 * send-list inserts. The Set methods store a request through B_SendList with a class code.
 * ApiSetList and ApiSetListChild load a record by id and, by its L_Class, insert a new record
 * listing content ids taken either from a node or from a program. UpList then writes the result of
 * a send back to a record.
 */
using System;
using System.Text;
using System.Data;

using System.Timers;
using EvreTix.Common;
using EvreTix.Components;
using EvreTix.Model;
using EvreTix.BLL;

namespace EvreTix.SiteServer
{
    public class SendList
    {
        private SiteContent sc = new SiteContent();
        private SiteNode sn = new SiteNode();
        private B_SendList bsl = new B_SendList();
        private B_Content bc = new B_Content();
        private B_Program bp = new B_Program();

        /// <summary>
        /// Stores the request with class 5, which ApiSetList later handles by looking up the
        /// program given by PID; the order argument sent on is always 0.
        /// </summary>
        public void SetList(string sendList, int SendType, int SendOrder, string SiteList, int PID)
        {
            bsl.GetNInsertClass(sendList, SendType, 0, SiteList, PID, 5, "");
        }
        /// <summary>
        /// Class 2 makes ApiSetList later expand the node in LC_ID into its content ids.
        /// </summary>
        public void SetNList(string sendList, int SendType, int SendOrder, string SiteList, int PID)
        {
            bsl.GetNInsertClass(sendList, SendType, 0, SiteList, PID, 2, "");
        }

        /// <summary>
        /// Lclass is passed through unchanged, so the caller picks which Api method branch will
        /// handle the record; AriteS is what ApiSetListChild reads as Arites for class 6.
        /// </summary>
        public void SetNListClass(string sendList, int SendType, int SendOrder, string SiteList, int PID, int Lclass, string AriteS)
        {
            bsl.GetNInsertClass(sendList, SendType, 0, SiteList, PID, Lclass, AriteS);
        }
        public void SetListClass(string sendList, int SendType, int SendOrder, string SiteList, int PID, int Lclass, string AriteS)
        {
            bsl.GetNInsertClass(sendList, SendType, 0, SiteList, PID, Lclass, AriteS);
        }

        /// <summary>
        /// Returns true on every path, and lid goes through DataConverter.CLng before the lookup.
        /// Classes other than 1, 2 and 5 add nothing.
        /// </summary>
        public bool ApiSetList(string lid)
        {
            bool tt = true;
            M_SendList indent = bsl.GetSelect(DataConverter.CLng(lid));
            if (indent.L_Class == 1)//如果生成内容标志为true
            {
                return tt;
            }
            if (indent.L_Class == 2)
            {
                StringBuilder strCid = new StringBuilder();
                DataTable Hdt = bc.GetCreateNodeList(indent.LC_ID.ToString());
                if (Hdt.Rows.Count > 0)
                {
                    for (int i = 0; i < Hdt.Rows.Count; i++)//如果是根目录生成批量生成子节点文章
                    {
                        // Rows whose GeneralID is "0" are skipped and the rest are joined with
                        // commas, so ids 12, 0 and 15 give "12,15".
                        if (Hdt.Rows[i]["GeneralID"].ToString() != "0")
                        {
                            if (string.IsNullOrEmpty(strCid.ToString()))
                            {
                                strCid.Append(Hdt.Rows[i]["GeneralID"]);
                            }
                            else
                            {
                                strCid.Append("," + Hdt.Rows[i]["GeneralID"]);
                            }
                        }
                    }
                    // The new record keeps the original site list and program and uses order 1; if
                    // every row was skipped, the id list is empty.
                    bsl.GetInsert(strCid.ToString(), indent.SendType, 1, indent.SID.ToString(), indent.PID);
                }
            }
            if (indent.L_Class == 5)
            { //父栏目
                M_Program mp2 = bp.GetSelect(indent.PID);
                // A program is queued only if its F_ID is positive, and then with its own ArticleS
                // and orderid.
                if (mp2.F_ID > 0)
                {
                    bsl.GetInsert(mp2.ArticleS, indent.SendType, mp2.orderid, indent.SID.ToString(), indent.PID);
                }
            }
            return tt;
        }
        /// <summary>
        /// Works like ApiSetList, but class 7 takes the node-expansion path and class 6 the program
        /// path; it also returns true on every path.
        /// </summary>
        public bool ApiSetListChild(string lid)
        {
            bool tt = true;
            M_SendList indent = bsl.GetSelect(DataConverter.CLng(lid));
            if (indent.L_Class == 1)//如果生成内容标志为true
            {
                return tt;
            }
            if (indent.L_Class == 7)
            {
                StringBuilder strCid = new StringBuilder();
                DataTable Hdt = bc.GetCreateNodeList(indent.LC_ID.ToString());
                if (Hdt.Rows.Count > 0)
                {
                    for (int i = 0; i < Hdt.Rows.Count; i++)//如果是根目录生成批量生成子节点文章
                    {
                        if (Hdt.Rows[i]["GeneralID"].ToString() != "0")
                        {
                            if (string.IsNullOrEmpty(strCid.ToString()))
                            {
                                strCid.Append(Hdt.Rows[i]["GeneralID"]);
                            }
                            else
                            {
                                strCid.Append("," + Hdt.Rows[i]["GeneralID"]);
                            }
                        }
                    }
                    bsl.GetInsert(strCid.ToString(), indent.SendType, 1, indent.SID.ToString(), indent.PID);
                }
            }
            if (indent.L_Class == 6)
            { //父栏目
                // An empty or "0" Arites falls back to the program's article list; otherwise the
                // stored Arites is queued as it is, with order 1.
                if (string.IsNullOrEmpty(indent.Arites) || indent.Arites == "0")
                {
                    M_Program mp2 = bp.GetSelect(indent.PID);
                    if (mp2.F_ID > 0)
                    {
                        bsl.GetInsert(mp2.ArticleS, indent.SendType, mp2.orderid, indent.SID.ToString(), indent.PID);
                    }
                }
                else
                {
                    bsl.GetInsert(indent.Arites, indent.SendType, 1, indent.SID.ToString(), indent.PID);
                }
            }
            return tt;
        }

        public void UpList(int id, string type)
        {
            M_SendList mc = bsl.GetSelect(id);

            // The type text is compared after lowercasing, so "True" counts as success (2); any
            // other text sets 0.
            if (type.ToLower() == "true")
            {
                mc.Success = 2;
            }
            else
            {
                mc.Success = 0;
            }
            // At 20 or more sends the status becomes 3 whatever the result, so SendNum 20 with
            // type "true" stores 3, not 2.
            if (mc.SendNum >= 20)
            {
                mc.Success = 3;
            }
            bsl.GetUpdate(mc);
        }
    }
}
