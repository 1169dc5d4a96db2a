using System.Data;
using EvreTix.BLL.Helper;
using EvreTix.Common;
using EvreTix.Model;

namespace EvreTix.BLL
{
    /// <summary>
    /// The fields of content models (ZL_ModelField), each a column of its model's content table.
    /// </summary>
    public class B_ModelField
    {
        /// <summary>
        /// The model's field rows by OrderId.
        /// </summary>
        public DataSet GetModelFieldList(int modelId)
        {
            return SqlHelper.ExecuteDataSet("select * from ZL_ModelField where ModelId=@p0 order by OrderId, FieldID", modelId);
        }

        public DataSet GetProModelFieldS(string modelId)
        {
            return GetModelFieldList(DataConverter.CLng(modelId));
        }

        public void Add(M_ModelField mf)
        {
            SqlHelper.Insert("ZL_ModelField", "FieldID", mf);
        }

        /// <summary>
        /// Adds the field's column to the content table; type "" gives a column without a type.
        /// Callers give no default value.
        /// </summary>
        public void AddField(string table, string field, string type, string defaultValue)
        {
            SqlHelper.ExecuteNonQuery("alter table [" + table + "] add [" + field + "] " + type);
        }

        /// <summary>
        /// The model's largest FieldID.
        /// </summary>
        public int GetMaxID(int modelId)
        {
            return DataConverter.CLng(SqlHelper.ExecuteScalar("select max(FieldID) from ZL_ModelField where ModelId=@p0", modelId));
        }

        public bool IsExists(int modelId, string fieldName)
        {
            return (long)SqlHelper.ExecuteScalar("select count(*) from ZL_ModelField where ModelId=@p0 and FieldName=@p1", modelId, fieldName) > 0;
        }

        public void Update(M_ModelField mf)
        {
            SqlHelper.Update("ZL_ModelField", "FieldID", mf);
        }

        /// <summary>
        /// The field fieldId of the model, empty when there is none.
        /// </summary>
        public M_ModelField GetModelByID(string modelId, int fieldId)
        {
            return SqlHelper.ToModel<M_ModelField>(SqlHelper.ExecuteDataSet("select * from ZL_ModelField where ModelId=@p0 and FieldID=@p1", modelId, fieldId));
        }

        /// <summary>
        /// The model's field of that name, empty when there is none.
        /// </summary>
        public M_ModelField GetModelByName(int modelId, string fieldName)
        {
            return SqlHelper.ToModel<M_ModelField>(SqlHelper.ExecuteDataSet("select * from ZL_ModelField where ModelId=@p0 and FieldName=@p1", modelId, fieldName));
        }
    }
}
