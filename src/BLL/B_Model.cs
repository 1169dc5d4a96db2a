using System.Data;
using EvreTix.BLL.Helper;
using EvreTix.Common;
using EvreTix.Model;

namespace EvreTix.BLL
{
    /// <summary>
    /// Content models (ZL_Model), each with its content table.
    /// </summary>
    public class B_Model
    {
        /// <summary>
        /// ZL_Model's column for ContentModule.
        /// </summary>
        private const string Alias = "ContentModule=ContentTemplate";

        /// <summary>
        /// The ZL_Model rows of the comma list of ids, ModelID first.
        /// </summary>
        public DataSet GetProModelS(string ids)
        {
            return SqlHelper.ExecuteDataSet("select * from ZL_Model where " + SqlHelper.InList("ModelID") + " order by ModelID", ids);
        }

        /// <summary>
        /// Adds the model's row and creates its content table with an ID key.
        /// </summary>
        public bool AddModel(M_ModelInfo mi)
        {
            SqlHelper.Insert("ZL_Model", "ModelID", mi, Alias);
            SqlHelper.ExecuteNonQuery("create table [" + mi.TableName + "] (ID integer primary key autoincrement)");
            return true;
        }

        public int GetMaxModelID()
        {
            return DataConverter.CLng(SqlHelper.ExecuteScalar("select max(ModelID) from ZL_Model"));
        }

        public void UpdateModel(M_ModelInfo mi)
        {
            SqlHelper.Update("ZL_Model", "ModelID", mi, Alias);
        }

        /// <summary>
        /// Whether a model already has that table name.
        /// </summary>
        public bool isExistTableName(string tableName)
        {
            return GetModelInfoTableName(tableName).ModelID > 0;
        }

        /// <summary>
        /// The model modelId, empty when there is none.
        /// </summary>
        public M_ModelInfo GetModelById(int modelId)
        {
            return SqlHelper.ToModel<M_ModelInfo>(SqlHelper.ExecuteDataSet("select * from ZL_Model where ModelID=@p0", modelId), Alias);
        }

        /// <summary>
        /// The model of that table name, empty when there is none.
        /// </summary>
        public M_ModelInfo GetModelInfoTableName(string tableName)
        {
            return SqlHelper.ToModel<M_ModelInfo>(SqlHelper.ExecuteDataSet("select * from ZL_Model where TableName=@p0", tableName), Alias);
        }
    }
}
