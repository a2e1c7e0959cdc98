// Stand-in for the maker's library SXCL, written from its callers: reads and writes attributes of an XML config file.
using System;
using System.IO;
using System.Xml;

namespace SXCL.IO
{
    public class Config
    {
        private readonly string fileName;
        private readonly XmlDocument document = new XmlDocument();

        /// <summary>Loads the XML file (a path with '\' or '/' separators).</summary>
        public Config(string fileName)
        {
            this.fileName = (fileName ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            document.PreserveWhitespace = true;
            if (File.Exists(this.fileName)) document.Load(this.fileName);
        }

        /// <summary>The attribute of the node the XPath selects; "" when either is missing.</summary>
        public string GetNodeAttributeValue(string xpath, string attribute)
        {
            XmlElement node = document.SelectSingleNode(xpath) as XmlElement;
            if (node == null || !node.HasAttribute(attribute)) return string.Empty;
            return node.GetAttribute(attribute);
        }

        /// <summary>Sets the attribute of the node the XPath selects and saves the file (IOException when it can't be written).</summary>
        public void SetNodeAttributeValue(string xpath, string attribute, string value)
        {
            XmlElement node = document.SelectSingleNode(xpath) as XmlElement;
            if (node == null) return;
            node.SetAttribute(attribute, value ?? string.Empty);
            try
            {
                document.Save(fileName);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new IOException(ex.Message, ex);
            }
        }
    }
}
