using EvreTix.BLL.Helper;
using EvreTix.Model;

namespace EvreTix.BLL
{
    /// <summary>
    /// The id mappings between this site and the others (ZL_UnionInfo); ISTYPE tells what is
    /// mapped: 1 categories, 3 models, 4 articles, 12 model fields.
    /// </summary>
    public class B_UnionInfo
    {
        /// <summary>
        /// The first mapping with that MainID, type and site, empty when there is none.
        /// </summary>
        public M_UnionInfo GetMainNodeID(int mainId, int type, int sid)
        {
            return SqlHelper.ToModel<M_UnionInfo>(SqlHelper.ExecuteDataSet("select * from ZL_UnionInfo where MainID=@p0 and ISTYPE=@p1 and SID=@p2 order by U_ID limit 1", mainId, type, sid));
        }

        /// <summary>
        /// The first mapping with that ChildID, type and site, empty when there is none.
        /// </summary>
        public M_UnionInfo GetChildID(int childId, int type, int sid)
        {
            return SqlHelper.ToModel<M_UnionInfo>(SqlHelper.ExecuteDataSet("select * from ZL_UnionInfo where ChildID=@p0 and ISTYPE=@p1 and SID=@p2 order by U_ID limit 1", childId, type, sid));
        }

        /// <summary>
        /// Whether that mapping exists.
        /// </summary>
        public bool isExistMainID(int mainId, int childId, int type, int sid)
        {
            return (long)SqlHelper.ExecuteScalar("select count(*) from ZL_UnionInfo where MainID=@p0 and ChildID=@p1 and ISTYPE=@p2 and SID=@p3", mainId, childId, type, sid) > 0;
        }

        public void GetInsert(M_UnionInfo mu)
        {
            SqlHelper.Insert("ZL_UnionInfo", "U_ID", mu);
        }
    }
}
