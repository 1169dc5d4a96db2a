namespace EvreTix.Model
{
    /// <summary>
    /// A member site: a row of ZL_SitePas.
    /// </summary>
    public class M_SitePas
    {
        public string SiteIP { get; set; }
    }
}
