/*
 * Bundles a model's own columns with its field list, the shape SiteModel.OutModel writes as XML
 * and TrueoneMode reads back.
 */
using System.Collections.Generic;

namespace EvreTix.Model
{
    /// <summary>
    /// A content model: a row of ZL_Model with its fields.
    /// </summary>
    public class M_ModelInfo
    {
        public int ModelID { get; set; }
        public int ModelType { get; set; }
        public string ModelName { get; set; }
        public string Description { get; set; }
        public string TableName { get; set; }
        public string ItemName { get; set; }
        public string ItemUnit { get; set; }
        public string ItemIcon { get; set; }
        public string ContentModule { get; set; }
        public bool MultiFlag { get; set; }
        /// <summary>
        /// Starts empty, so a model read without &lt;ModelField&gt; elements has no fields instead
        /// of null.
        /// </summary>
        public List<M_ModelField> ModelField { get; set; } = new List<M_ModelField>();
    }
}
