using System.Data;
using EvreTix.BLL.Helper;

namespace EvreTix.BLL
{
    /// <summary>
    /// Pages of rows listed for the other site.
    /// </summary>
    public class B_SiteInfoXMl
    {
        /// <summary>
        /// A page of the rows whose orderField is one of the comma list ids.
        /// </summary>
        public DataSet GetPageListContent(string table, string fields, int size, int page, string orderField, int orderType, string ids)
        {
            return SqlHelper.GetPage(table, fields, size, page, orderField, orderType, SqlHelper.InList(orderField), ids);
        }

        /// <summary>
        /// A page of the rows with NodeID = nodeId.
        /// </summary>
        public DataSet GetPageList(string table, string fields, int size, int page, string orderField, int orderType, int nodeId)
        {
            return SqlHelper.GetPage(table, fields, size, page, orderField, orderType, "NodeID=@p0", nodeId);
        }
    }
}
