using System.Data;
using EvreTix.BLL.Helper;

namespace EvreTix.BLL
{
    /// <summary>
    /// The sensitive words (ZL_Sensitivity).
    /// </summary>
    public class B_Sensitivity
    {
        /// <summary>
        /// The text with each sensitive word replaced by as many "*" as it has characters.
        /// </summary>
        public string ProcessSen(string text)
        {
            foreach (DataRow dr in SqlHelper.ExecuteDataSet("select Keyname from ZL_Sensitivity where Keyname<>''").Tables[0].Rows)
            {
                string word = dr["Keyname"].ToString();
                text = text.Replace(word, new string('*', word.Length));
            }
            return text;
        }
    }
}
