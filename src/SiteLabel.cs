/*
 * Declares SiteLabel, an empty class whose only member is a parameterless constructor that does
 * nothing.
 */
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using EvreTix.Components;
using EvreTix.Common;
using EvreTix.Model;
using EvreTix.BLL;
using EvreTix.BLL.Helper;

namespace EvreTix.SiteServer
{
    public class SiteLabel
    {
        
        public SiteLabel()
        {
        }
    }
}
