/*
 * Shows application settings as a tree by serializing them to XML and mirroring that XML node by
 * node. Set parses the serialized text and calls AddNode from the root element with force set, so
 * every level is expanded into tree nodes. A node's attributes are appended to its text as "
 * (name=value)". SaveNode, GetAttributes and SplitAttribute go the other way: they parse that text
 * form and write tree nodes back out as XML elements and text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using WelnoRio.Serialization.Application;
using WelnoRio.UI.Internal;
using WelnoRio.Helpers;

namespace WelnoRio.UI.Internal
{
    public class ApplicationSettingsTreeView : TreeView
    {

        public ApplicationSettings AppSettings { get; set; }

        /// <summary>
        /// Element names that are descended into even without force or bAccess; the list is empty,
        /// so only forced or access-granted calls recurse.
        /// </summary>
        private string[] m_strPublicNodes = { };

        public ApplicationSettingsTreeView() { }

        public void Set(ApplicationSettings settings)
        {
            if (settings == null) return;
        
            AppSettings = settings;

            XmlDocument objDoc = new XmlDocument();
            
            try
            {
                objDoc.LoadXml(XmlStringSerialization.Serialize(settings, true));
            }
            catch (Exception e)
            {
                MessageBox.Show(Messages.Error(e.Message));
            }

            // A failed parse leaves the document without a root element, so after the error
            // message the tree keeps its previous nodes.
            if (objDoc == null || objDoc.DocumentElement == null || objDoc.DocumentElement.Name == null) return;

            this.Nodes.Clear();

            this.Nodes.Add(new TreeNode(objDoc.DocumentElement.Name));
            AddNode(objDoc.DocumentElement, this.Nodes[0], true);

            this.Nodes[0].Expand();
        }

        private void AddNode(XmlNode inXmlNode, TreeNode inTreeNode, bool force = false, bool bAccess = false)
        {
            XmlNode xNode;
            TreeNode tNode;
            XmlNodeList nodeList;
            int i;

            if (inXmlNode.HasChildNodes)
            {
                 foreach(XmlAttribute xa in inXmlNode.Attributes)
                 {
                     inTreeNode.Text += " (" + xa.Name + "=" + xa.Value + ")";
                 }

                nodeList = inXmlNode.ChildNodes;
                 for (i = 0; i <= nodeList.Count - 1; i++)
                {
                    xNode = inXmlNode.ChildNodes[i];
                    // Every child gets a tree node, text nodes included, named "#text". tNode is
                    // looked up by index because tree nodes are added in the same order as
                    // ChildNodes.
                    inTreeNode.Nodes.Add(new TreeNode(xNode.Name));
                    tNode = inTreeNode.Nodes[i];

                    if (m_strPublicNodes.Contains(xNode.Name) | force | bAccess)
                    {
                        AddNode(xNode, tNode, force, bAccess);
                    }
                 }
            }
            else
            {
                if (inXmlNode.Attributes != null)
                {
                    foreach (XmlAttribute xa in inXmlNode.Attributes)
                    {
                        inTreeNode.Text += " (" + xa.Name + "=" + xa.Value +")";
                    }
                }

                // Example: <Port>8080</Port> gives a "Port" node with a "#text" child, and the
                // recursion into the text node renames that child to "8080". This replaces any
                // attribute text set above. Text longer than 100 characters is cut to its first
                // 100.
                if (!string.IsNullOrWhiteSpace(inXmlNode.InnerText))
                {
                     inTreeNode.Text = inXmlNode.InnerText.Count() > 100 ? new string(inXmlNode.InnerText.Take(100).ToArray()) :  inXmlNode.InnerText;
                }
            }
        }

        private void SaveNode(TreeNodeCollection tnc, ref XmlTextWriter xr)
        {
            string[] attributes;

            foreach (TreeNode tn in tnc)
            {
                if (tn.Nodes.Count > 0)
                {
                    // Only the first parsed attribute is written back; one without '=' gives an
                    // empty key and is skipped.
                    string node = GetAttributes(tn.Text, out attributes);

                    xr.WriteStartElement(node);
                    if (attributes.Count() > 0)
                    {
                        var kvpAttribute = SplitAttribute(attributes.First());

                        if (!string.IsNullOrWhiteSpace(kvpAttribute.Key))
                        {
                            xr.WriteAttributeString(kvpAttribute.Key, kvpAttribute.Value);
                        }
                    }
                    SaveNode(tn.Nodes, ref xr);
                    xr.WriteEndElement();
                    xr.WriteWhitespace(Environment.NewLine);
                }
                else
                {
                    // Leaf nodes become text content of the enclosing element, not elements.
                    xr.WriteString(tn.Text);
                }
            }
        }

        private string GetAttributes(string s, out string[] attributes)
        {
            // Example: "Server (host=a) (port=1)" splits into "Server ", "host=a", " ", "port=1"
            // and "". The non-empty parts after the first, "host=a", " " and "port=1", become the
            // attributes, and "Server" is returned.
            string[] strParts = s.Trim().Split('(', ')');
            if (strParts.Count() > 1)
            {
                var attributesList = new List<string>();
                foreach (string attribute in strParts.Reverse().Take(strParts.Count() - 1).Reverse().ToArray())
                {
                    if (attribute.Length > 0)
                    {
                        attributesList.Add(attribute);
                    }
                }

                attributes = attributesList.ToArray();
            } else
            {
                attributes = new string[] { };
            }

            return strParts[0].Trim();

        }

        private KeyValuePair<string, string> SplitAttribute(string s)
        {
            // Only the parts either side of the first '=' are used, so "a=b=c" gives key "a" and
            // value "b".
            string[] strParts = s.Trim().Split('=');

            if (strParts.Count() <= 1) return new KeyValuePair<string, string>("", "");

            return new KeyValuePair<string, string>(strParts[0], strParts[1]);
        }
    }
}
