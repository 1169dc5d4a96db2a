using System;

namespace EvreTix.Model
{
    /// <summary>
    /// An id mapping between this site and another: a row of ZL_UnionInfo.
    /// </summary>
    public class M_UnionInfo
    {
        public int U_ID { get; set; }
        public int MainID { get; set; }
        public int ChildID { get; set; }
        public int ISTYPE { get; set; }
        public int SID { get; set; }
        public DateTime addtime { get; set; }
    }
}
