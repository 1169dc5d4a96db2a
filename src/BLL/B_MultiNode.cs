using EvreTix.BLL.Helper;
using EvreTix.Model;

namespace EvreTix.BLL
{
    /// <summary>
    /// The extra nodes of articles (ZL_MultiNode).
    /// </summary>
    public class B_MultiNode
    {
        public void GetInsert(M_MultiNode mn)
        {
            SqlHelper.Insert("ZL_MultiNode", "ID", mn);
        }

        /// <summary>
        /// Whether the article already lists that node.
        /// </summary>
        public bool isExistN_ID(int itemId, int nodeId)
        {
            return (long)SqlHelper.ExecuteScalar("select count(*) from ZL_MultiNode where N_ItemID=@p0 and N_NodeID=@p1", itemId, nodeId) > 0;
        }
    }
}
