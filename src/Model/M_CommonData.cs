/*
 * Plain properties with no logic, filled by SiteContent.oneCommonData from a received <Table>
 * element. An absent or empty number stays 0, an absent or self-closed Title stays null, and
 * CreateTime stays DateTime.MinValue.
 */
using System;

namespace EvreTix.Model
{
    /// <summary>
    /// The common part of an article: a row of ZL_CommonModel.
    /// </summary>
    public class M_CommonData
    {
        /// <summary>
        /// This holds the sender's id, which import does not reuse: in ImportTests, 500 is stored
        /// as local 1 and the pair is mapped in ZL_UnionInfo.
        /// </summary>
        public int GeneralID { get; set; }
        public int NodeID { get; set; }
        public int ModelID { get; set; }
        public int ItemID { get; set; }
        public int Hits { get; set; }
        public int Status { get; set; }
        public int EliteLevel { get; set; }
        public int IsCreate { get; set; }
        public int UpDateType { get; set; }
        public string TableName { get; set; }
        public string Title { get; set; }
        public string Inputer { get; set; }
        public string InfoID { get; set; }
        public string SpecialID { get; set; }
        public string HtmlLink { get; set; }
        public string Template { get; set; }
        public string TagKey { get; set; }
        public string PdfLink { get; set; }
        public string Titlecolor { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpDateTime { get; set; }
    }
}
