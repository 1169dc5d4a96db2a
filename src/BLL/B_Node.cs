using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Security;
using System.Text;
using System.Xml.Serialization;
using EvreTix.BLL.Helper;
using EvreTix.Model;

namespace EvreTix.BLL
{
    /// <summary>
    /// Categories (ZL_Node), with a copy of each in the node XML file.
    /// </summary>
    public class B_Node
    {
        /// <summary>
        /// ZL_Node's columns for the properties named otherwise.
        /// </summary>
        private static readonly string[] Aliases = { "NodePic=NodePicUrl", "OpenNew=OpenType", "ContentPageHtmlRule=ContentHtmlRule" };

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<M_Node>));

        /// <summary>
        /// The node XML file, read from the host's appSettings "NodeXmlPath" on first use.
        /// </summary>
        public static string NodeXmlPath { get; set; } = ConfigurationManager.AppSettings["NodeXmlPath"];

        /// <summary>
        /// Adds the node's row, sets its NodeID to the new key and returns it.
        /// </summary>
        public int AddNode(M_Node mn)
        {
            mn.NodeID = SqlHelper.Insert("ZL_Node", "NodeID", mn, Aliases);
            return mn.NodeID;
        }

        public void UpdateNode(M_Node mn)
        {
            SqlHelper.Update("ZL_Node", "NodeID", mn, Aliases);
        }

        /// <summary>
        /// The ZL_Node rows of the comma list of ids.
        /// </summary>
        public DataSet GetProNodeS(string ids)
        {
            return SqlHelper.ExecuteDataSet("select * from ZL_Node where " + SqlHelper.InList("NodeID") + " order by NodeID", ids);
        }

        public void AddNodeXML(M_Node mn)
        {
            List<M_Node> nodes = ReadNodes();
            nodes.Add(mn);
            WriteNodes(nodes);
        }

        /// <summary>
        /// Replaces the node's copy in the node XML file.
        /// </summary>
        public void UpdateNodeXML(M_Node mn)
        {
            List<M_Node> nodes = ReadNodes();
            int index = nodes.FindIndex(n => n.NodeID == mn.NodeID);
            if (index >= 0)
            {
                nodes[index] = mn;
                WriteNodes(nodes);
            }
        }

        /// <summary>
        /// The node's copy from the node XML file, empty when it is absent.
        /// </summary>
        public M_Node GetNodeXML(int nodeId)
        {
            return ReadNodes().Find(n => n.NodeID == nodeId) ?? new M_Node();
        }

        /// <summary>
        /// The children of parentId in the node XML file.
        /// </summary>
        public List<M_Node> GetNodeListXML(int parentId)
        {
            return ReadNodes().FindAll(n => n.ParentID == parentId);
        }

        /// <summary>
        /// Appends each child of parentId as a Node element with its NodeID, NodeName and its own
        /// children, and returns the builder.
        /// </summary>
        public StringBuilder XMLTreeNode(StringBuilder sb, int parentId, int sid)
        {
            foreach (M_Node mn in GetNodeListXML(parentId))
            {
                sb.Append("<Node><NodeID>" + mn.NodeID + "</NodeID><NodeName>" + SecurityElement.Escape(mn.NodeName) + "</NodeName>");
                XMLTreeNode(sb, mn.NodeID, sid);
                sb.Append("</Node>");
            }
            return sb;
        }

        private static List<M_Node> ReadNodes()
        {
            if (!File.Exists(NodeXmlPath))
            {
                return new List<M_Node>();
            }
            using (FileStream stream = File.OpenRead(NodeXmlPath))
            {
                return (List<M_Node>)Serializer.Deserialize(stream);
            }
        }

        private static void WriteNodes(List<M_Node> nodes)
        {
            using (FileStream stream = File.Create(NodeXmlPath))
            {
                Serializer.Serialize(stream, nodes);
            }
        }
    }
}
