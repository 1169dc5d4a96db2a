using System.Data;
using EvreTix.BLL.Helper;
using EvreTix.Model;

namespace EvreTix.BLL
{
    /// <summary>
    /// The channels (ZL_Program).
    /// </summary>
    public class B_Program
    {
        /// <summary>
        /// The channel fid, empty when there is none.
        /// </summary>
        public M_Program GetSelect(int fid)
        {
            return SqlHelper.ToModel<M_Program>(ProgramID(fid).DataSet);
        }

        /// <summary>
        /// The ZL_Program rows with F_ID = fid.
        /// </summary>
        public DataTable ProgramID(int fid)
        {
            return SqlHelper.ExecuteDataSet("select * from ZL_Program where F_ID=@p0", fid).Tables[0];
        }

        /// <summary>
        /// A page of the table's rows with SID = sid.
        /// </summary>
        public DataSet GetPageListContent(string table, string fields, int size, int page, string orderField, int orderType, string sid)
        {
            return SqlHelper.GetPage(table, fields, size, page, orderField, orderType, "SID=@p0", sid);
        }
    }
}
