namespace EvreTix.Model
{
    /// <summary>
    /// A queued send job: a row of ZL_SendList.
    /// </summary>
    public class M_SendList
    {
        public int L_ID { get; set; }
        public int L_Class { get; set; }
        public int LC_ID { get; set; }
        public int SendType { get; set; }
        public int SID { get; set; }
        public int PID { get; set; }
        public int Success { get; set; }
        public int SendNum { get; set; }
        public string Arites { get; set; }
    }
}
