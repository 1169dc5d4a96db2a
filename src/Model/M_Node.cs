/*
 * Holds one category's columns plus any models sent with it. SiteNode.OutNode writes it as a
 * <Node> element, and TrueoneNode and oneNode read it back. On import, its ids are mapped to local
 * ones through ZL_UnionInfo rows of ISTYPE 1.
 */
using System.Collections.Generic;

namespace EvreTix.Model
{
    /// <summary>
    /// A category: a row of ZL_Node with the models it holds.
    /// </summary>
    public class M_Node
    {
        public int NodeID { get; set; }
        public string NodeName { get; set; }
        public int NodeType { get; set; }
        public string NodeDir { get; set; }
        public string NodeUrl { get; set; }
        public string NodeListUrl { get; set; }
        public string Tips { get; set; }
        /// <summary>
        /// On import this goes through the category mapping: a parent mapped from 1 to 2 gives
        /// ParentID 2, and an unmapped parent gives 0.
        /// </summary>
        public int ParentID { get; set; }
        public int OrderID { get; set; }
        public int Child { get; set; }
        public int Depth { get; set; }
        public string NodePic { get; set; }
        public string Description { get; set; }
        public string Meta_Keywords { get; set; }
        public string Meta_Description { get; set; }
        public bool OpenNew { get; set; }
        public bool PurviewType { get; set; }
        public bool CommentType { get; set; }
        public int HitsOfHot { get; set; }
        public string ListTemplateFile { get; set; }
        public string IndexTemplate { get; set; }
        /// <summary>
        /// Comma-separated model ids, e.g. "7,1"; importing a model swaps in or appends its new
        /// local id, giving "7,2".
        /// </summary>
        public string ContentModel { get; set; }
        public bool ItemOpenType { get; set; }
        /// <summary>
        /// Kept in the ContentHtmlRule column and XML element.
        /// </summary>
        public int ContentPageHtmlRule { get; set; }
        public int ListPageHtmlEx { get; set; }
        public int ContentFileEx { get; set; }
        public int HtmlPosition { get; set; }
        public int NodeListType { get; set; }
        public int ConsumePoint { get; set; }
        public int ConsumeType { get; set; }
        public int ConsumeTime { get; set; }
        public int ConsumeCount { get; set; }
        public int Shares { get; set; }
        public string Custom { get; set; }
        public string OpenTypeTrue { get; set; }
        public string ItemOpenTypeTrue { get; set; }
        public string LastinfoTemplate { get; set; }
        public string HotinfoTemplate { get; set; }
        public string ProposeTemplate { get; set; }
        /// <summary>
        /// Filled by oneNode from &lt;Model&gt; elements nested in the &lt;Node&gt;; a node without
        /// them keeps an empty list.
        /// </summary>
        public List<M_ModelInfo> ModelInfo { get; set; } = new List<M_ModelInfo>();
    }
}
