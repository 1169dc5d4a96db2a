using System.Web;

namespace EvreTix.Common
{
    /// <summary>
    /// Messages written to the current web response.
    /// </summary>
    public static class function
    {
        /// <summary>
        /// Writes the message to the response and ends it.
        /// </summary>
        public static void WriteErrMsg(string msg)
        {
            HttpContext.Current.Response.Write(msg);
            HttpContext.Current.Response.End();
        }

        /// <summary>
        /// Writes a script that shows the message in an alert box.
        /// </summary>
        public static void JsAlert(string msg)
        {
            HttpContext.Current.Response.Write("<script>alert('" + msg + "');</script>");
        }
    }
}
