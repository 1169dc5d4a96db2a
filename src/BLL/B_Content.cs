using System.Collections.Generic;
using System.Data;
using EvreTix.BLL.Helper;
using EvreTix.Model;

namespace EvreTix.BLL
{
    /// <summary>
    /// Articles: their common row in ZL_CommonModel and their row in the model's content table.
    /// </summary>
    public class B_Content
    {
        /// <summary>
        /// The GeneralID of each article of the node.
        /// </summary>
        public DataTable GetCreateNodeList(string nodeId)
        {
            return SqlHelper.ExecuteDataSet("select GeneralID from ZL_CommonModel where NodeID=@p0 order by GeneralID", nodeId).Tables[0];
        }

        /// <summary>
        /// The ZL_CommonModel rows of the comma list of ids.
        /// </summary>
        public DataSet PRoContent(string ids)
        {
            return SqlHelper.ExecuteDataSet("select * from ZL_CommonModel where " + SqlHelper.InList("GeneralID") + " order by GeneralID", ids);
        }

        /// <summary>
        /// The content table's row ID = itemId.
        /// </summary>
        public DataSet PRoContentChilds(string tableName, int itemId)
        {
            return SqlHelper.ExecuteDataSet("select * from [" + tableName + "] where ID=@p0", itemId);
        }

        /// <summary>
        /// The article generalId's common row, empty when there is none.
        /// </summary>
        public M_CommonData GetCommonData(int generalId)
        {
            return SqlHelper.ToModel<M_CommonData>(SqlHelper.ExecuteDataSet("select * from ZL_CommonModel where GeneralID=@p0", generalId));
        }

        /// <summary>
        /// Adds a row of the fields (FieldName = FieldValue) to md.TableName and a ZL_CommonModel
        /// row pointing at it; returns the new GeneralID.
        /// </summary>
        public int AddContent(DataTable fields, M_CommonData md)
        {
            List<string> names = new List<string>();
            List<string> marks = new List<string>();
            foreach (DataRow dr in fields.Rows)
            {
                names.Add("[" + dr["FieldName"] + "]");
                marks.Add("@p" + marks.Count);
            }
            string sql = "insert into [" + md.TableName + "] (" + string.Join(",", names) + ") values (" + string.Join(",", marks) + ");select last_insert_rowid();";
            if (names.Count == 0)
            {
                sql = "insert into [" + md.TableName + "] default values;select last_insert_rowid();";
            }
            md.ItemID = (int)(long)SqlHelper.ExecuteScalar(sql, Values(fields));
            return SqlHelper.Insert("ZL_CommonModel", "GeneralID", md);
        }

        /// <summary>
        /// Writes the fields into the content row md.ItemID and md into the ZL_CommonModel row
        /// md.GeneralID.
        /// </summary>
        public void UpdateContent(DataTable fields, M_CommonData md)
        {
            List<string> sets = new List<string>();
            foreach (DataRow dr in fields.Rows)
            {
                sets.Add("[" + dr["FieldName"] + "]=@p" + sets.Count);
            }
            if (sets.Count > 0)
            {
                List<object> values = new List<object>(Values(fields));
                values.Add(md.ItemID);
                SqlHelper.ExecuteNonQuery("update [" + md.TableName + "] set " + string.Join(",", sets) + " where ID=@p" + sets.Count, values.ToArray());
            }
            SqlHelper.Update("ZL_CommonModel", "GeneralID", md);
        }

        private static object[] Values(DataTable fields)
        {
            List<object> values = new List<object>();
            foreach (DataRow dr in fields.Rows)
            {
                values.Add(dr["FieldValue"]);
            }
            return values.ToArray();
        }
    }
}
