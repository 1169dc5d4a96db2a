/*
 * Checks how SendList queues jobs in ZL_SendList and expands or updates them, comparing each whole
 * queue as one string from Jobs. Lid numbers assume the fresh per-test database, where L_ID starts
 * at 1.
 */
using System.Data;
using Xunit;

namespace EvreTix.SiteServer.Tests
{
    public class SendListTests : SiteTest
    {
        private readonly SendList sl = new SendList();

        /// <summary>
        /// Returns the matching jobs in L_ID order, each as LC_ID/SID/L_Class/L_Order/Arites/PID
        /// followed by ';', so an empty Arites shows as '//'.
        /// </summary>
        private static string Jobs(string where)
        {
            string s = "";
            foreach (DataRow dr in Rows("select * from ZL_SendList where " + where + " order by L_ID").Rows)
            {
                s += dr["LC_ID"] + "/" + dr["SID"] + "/" + dr["L_Class"] + "/" + dr["L_Order"] + "/" + dr["Arites"] + "/" + dr["PID"] + ";";
            }
            return s;
        }

        [Fact]
        public void QueuesOneJobPerIdAndSite()
        {
            sl.SetList("3,4", 1, 9, "1,2", 7);
            sl.SetNList("5", 1, 9, "1", 7);
            sl.SetListClass("6", 1, 9, "2", 7, 6, "12,15");
            sl.SetNListClass("8", 1, 9, "1", 7, 7, "0");

            // Ids and sites pair up, so "3,4" with "1,2" gives four jobs. The four methods set
            // L_Class to 5, 2, 6 and 7, and the two class methods keep their last argument as
            // Arites.
            Assert.Equal("3/1/5/0//7;3/2/5/0//7;4/1/5/0//7;4/2/5/0//7;5/1/2/0//7;6/2/6/0/12,15/7;8/1/7/0/0/7;", Jobs("1=1"));
        }

        [Fact]
        public void ApiSetListExpandsNodeAndProgramJobs()
        {
            Run("insert into ZL_CommonModel (GeneralID, NodeID) values (0, 8), (12, 8), (15, 8), (16, 9)");
            int fid = Run("insert into ZL_Program (ArticleS, orderid) values ('20,21', 4)");
            sl.SetNList("8", 1, 0, "3", fid);
            sl.SetList("8", 1, 0, "3", fid);
            // Program fid + 1 does not exist, yet ApiSetList still returns true for this job and
            // adds no job from it.
            sl.SetList("8", 1, 0, "3", fid + 1);

            for (int lid = 1; lid <= 3; lid++)
            {
                Assert.True(sl.ApiSetList(lid.ToString()));
            }

            // Node 8's job lists 12 and 15 only, leaving out GeneralID 0 and node 9's article.
            Assert.Equal("0/3/1/1/12,15/" + fid + ";0/3/1/4/20,21/" + fid + ";", Jobs("L_Class=1"));
        }

        [Fact]
        public void ApiSetListChildExpandsChildNodeAndProgramJobs()
        {
            Run("insert into ZL_CommonModel (GeneralID, NodeID) values (12, 8), (15, 8)");
            int fid = Run("insert into ZL_Program (ArticleS, orderid) values ('20,21', 4)");
            sl.SetNListClass("8", 1, 0, "3", fid, 7, "");
            sl.SetNListClass("8", 1, 0, "3", fid, 6, "31,32");
            sl.SetNListClass("8", 1, 0, "3", fid, 6, "0");

            for (int lid = 1; lid <= 3; lid++)
            {
                sl.ApiSetListChild(lid.ToString());
            }

            // Empty Arites takes node 8's articles, "31,32" stays as given, and "0" takes the
            // program's ArticleS and orderid 4.
            Assert.Equal("0/3/1/1/12,15/" + fid + ";0/3/1/1/31,32/" + fid + ";0/3/1/4/20,21/" + fid + ";", Jobs("L_Class=1"));
        }

        [Fact]
        public void UpListRecordsTheOutcome()
        {
            sl.SetNList("1,2,3", 1, 0, "1", 0);
            Run("update ZL_SendList set SendNum=20 where L_ID=3");

            sl.UpList(1, "True");
            sl.UpList(2, "false");
            sl.UpList(3, "True");

            // SendNum 20 turns "True" into 3, where job 1 gets 2, and "false" gives 0.
            Assert.Equal("2,0,3", Rows("select group_concat(Success) from (select Success from ZL_SendList order by L_ID)").Rows[0][0]);
        }
    }
}
