/*
 * Holds one field definition of a content model as plain properties, written and read as a
 * <ModelField> element nested in <Model>.
 */
namespace EvreTix.Model
{
    /// <summary>
    /// A field of a content model: a row of ZL_ModelField.
    /// </summary>
    public class M_ModelField
    {
        public int FieldID { get; set; }
        public int ModelID { get; set; }
        public int OrderID { get; set; }
        public int ShowWidth { get; set; }
        public int DownServerID { get; set; }
        public string FieldName { get; set; }
        public string FieldAlias { get; set; }
        public string FieldTips { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Decides the content-table column: in the tests TextType gives nvarchar, NumType int and
        /// MultipleHtmlType ntext.
        /// </summary>
        public string FieldType { get; set; }
        public string Content { get; set; }
        public bool IsNotNull { get; set; }
        public bool IsSearchForm { get; set; }
        public bool ShowList { get; set; }
        public bool IsShow { get; set; }
        public bool IsView { get; set; }
        public bool IsDownField { get; set; }
    }
}
