using EvreTix.BLL.Helper;
using EvreTix.Model;

namespace EvreTix.BLL
{
    /// <summary>
    /// The member sites (ZL_SitePas).
    /// </summary>
    public class B_SitePas
    {
        /// <summary>
        /// The site sid, empty when there is none.
        /// </summary>
        public M_SitePas GetSelectSID(int sid)
        {
            return SqlHelper.ToModel<M_SitePas>(SqlHelper.ExecuteDataSet("select * from ZL_SitePas where SID=@p0", sid));
        }
    }
}
