// Stand-in for the Axiom 3-D engine: the engine configuration file's FilePath rows.
using System.Collections.Generic;
using System.Xml;

namespace Axiom.Configuration
{
    /// <summary>
    /// Reads EngineConfig.xml: each FilePath element names a resource folder (src) and its
    /// archive type (type).
    /// </summary>
    public class EngineConfig
    {
        public class FilePathRow
        {
            public string src;
            public string type;
        }

        private readonly List<FilePathRow> filePath = new List<FilePathRow>();

        public List<FilePathRow> FilePath
        {
            get { return filePath; }
        }

        public void ReadXml(string fileName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(fileName);
            foreach (XmlElement element in document.GetElementsByTagName("FilePath"))
            {
                FilePathRow row = new FilePathRow();
                row.src = element.GetAttribute("src");
                row.type = element.GetAttribute("type");
                filePath.Add(row);
            }
        }
    }
}
