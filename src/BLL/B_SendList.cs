using System;
using EvreTix.BLL.Helper;
using EvreTix.Model;

namespace EvreTix.BLL
{
    /// <summary>
    /// The queue of send jobs (ZL_SendList).
    /// </summary>
    public class B_SendList
    {
        /// <summary>
        /// The job id, empty when there is none.
        /// </summary>
        public M_SendList GetSelect(int id)
        {
            return SqlHelper.ToModel<M_SendList>(SqlHelper.ExecuteDataSet("select * from ZL_SendList where L_ID=@p0", id));
        }

        /// <summary>
        /// Writes the job back to its row.
        /// </summary>
        public void GetUpdate(M_SendList ms)
        {
            SqlHelper.Update("ZL_SendList", "L_ID", ms);
        }

        /// <summary>
        /// Queues one class-1 job holding the article ids per site in siteList.
        /// </summary>
        public void GetInsert(string ids, int sendType, int order, string siteList, int pid)
        {
            GetNInsertClass("0", sendType, order, siteList, pid, 1, ids);
        }

        /// <summary>
        /// Queues one job of class lclass per id in sendList and site in siteList (comma lists).
        /// </summary>
        public void GetNInsertClass(string sendList, int sendType, int order, string siteList, int pid, int lclass, string arites)
        {
            foreach (string id in sendList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (string sid in siteList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    SqlHelper.ExecuteNonQuery("insert into ZL_SendList (LC_ID,L_Class,L_Order,SendType,SID,PID,Arites) values (@p0,@p1,@p2,@p3,@p4,@p5,@p6)", id, lclass, order, sendType, sid, pid, arites);
                }
            }
        }
    }
}
