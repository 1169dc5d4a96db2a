namespace EvreTix.Model
{
    /// <summary>
    /// A channel: a row of ZL_Program.
    /// </summary>
    public class M_Program
    {
        public int F_ID { get; set; }
        public int orderid { get; set; }
        public string ArticleS { get; set; }
    }
}
