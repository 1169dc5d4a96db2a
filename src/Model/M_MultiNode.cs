namespace EvreTix.Model
{
    /// <summary>
    /// An extra node of an article: a row of ZL_MultiNode.
    /// </summary>
    public class M_MultiNode
    {
        public int N_ItemID { get; set; }
        public int N_NodeID { get; set; }
    }
}
