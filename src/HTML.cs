using HtmlAgilityPack;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ProcedoCLI
{
    /// <summary>
    /// This class is responsible for carrying out HTML related task
    /// </summary>
    class HTML
    {
        /// <summary>
        /// Given an HTML text document as a string,
        /// the function parses the document and return an HtmlDocument object.
        /// </summary>
        /// <param name="htmlData"></param>
        /// <returns></returns>
        public static HtmlDocument Parse(string htmlData)
        {
            // HtmlAgilityPack builds a tree even from malformed or empty input, so any string,
            // including the raw output of the fetch, can be parsed here.
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(htmlData);

            if (document != null)
            {
                return document;
            }
            else
            {
                HtmlDocument emptyDocument = new HtmlDocument();
                emptyDocument.LoadHtml("<html><head></head><body></body></html>");
                return emptyDocument;
            }
        }

        /// <summary>
        /// Given an HtmlDocument, return a string representation 
        /// of the document.
        /// </summary>
        /// <param name="htmlDoc"></param>
        /// <returns></returns>
        public static string Stringify(HtmlDocument htmlDoc)
        {
            // A null document gives the markup of an empty html/head/body skeleton instead of
            // throwing.
            if (htmlDoc != null)
            {
                return htmlDoc.DocumentNode.OuterHtml;
            }
            else
            {
                HtmlDocument document = new HtmlDocument();
                document.LoadHtml("<html><head></head><body></body></html>");
                return document.DocumentNode.OuterHtml;
            }
        }

        /// <summary>
        /// Given an HtmlData object and filename,
        /// this function serializes the object into
        /// filename.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="filename"></param>
        public static void SaveToBinary(HtmlData data, string filename)
        {
            using (Stream stream = File.Open(filename, FileMode.Create))
            using (var writer = new BinaryWriter(stream))
            {
                // File layout: a presence flag, then the Data string in WriteString format.
                // LoadDataFromBinary reads the same fields in the same order, so the two must
                // change together.
                writer.Write(data != null);
                if (data != null)
                {
                    WriteString(writer, data.Data);
                }
            }
        }

        /// <summary>
        /// Given a List of Nodes and a filename,
        /// this function serializes the collection
        /// into filename.
        /// </summary>
        /// <param name="nodeList"></param>
        /// <param name="filename"></param>
        public static void SaveToBinary(List<Node> nodeList, string filename)
        {
            using (Stream stream = File.Open(filename, FileMode.Create))
            using (var writer = new BinaryWriter(stream))
            {
                // File layout: an Int32 count, with -1 standing for a null list, then for each
                // node a presence flag followed by Name and Data. LoadNodesFromBinary depends on
                // this exact order.
                writer.Write(nodeList != null ? nodeList.Count : -1);
                if (nodeList != null)
                {
                    foreach (var node in nodeList)
                    {
                        writer.Write(node != null);
                        if (node != null)
                        {
                            WriteString(writer, node.Name);
                            WriteString(writer, node.Data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Given the file name this function
        /// reads the contents of said file
        /// and retunrs an object of type HtmlData (Dto).
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static HtmlData LoadDataFromBinary(string filename)
        {
            // FileMode.Open throws FileNotFoundException when the file is missing, so the file
            // must already have been written by SaveToBinary.
            HtmlData data = new HtmlData();
            using (Stream stream = File.Open(filename, FileMode.Open))
            using (var reader = new BinaryReader(stream))
            {
                data = reader.ReadBoolean() ? new HtmlData { Data = ReadString(reader) } : null;
            }
            return data;
        }

        /// <summary>
        /// Given the file name, this function
        /// reads the contents of said file and returns
        /// a collection of the type List of Nodes.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static List<Node> LoadNodesFromBinary(string filename) 
        {
            List<Node> nodes = new List<Node>();
            using (Stream stream = File.Open(filename, FileMode.Open))
            using (var reader = new BinaryReader(stream))
            {
                int count = reader.ReadInt32();
                // A negative count means a null list was saved, so the caller receives null rather
                // than an empty list.
                if (count < 0)
                {
                    nodes = null;
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Object initializer assignments run in textual order, so Name is read
                        // before Data, matching the order in which they were written.
                        nodes.Add(reader.ReadBoolean() ? new Node { Name = ReadString(reader), Data = ReadString(reader) } : null);
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// Writes a possibly null string to the writer.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        private static void WriteString(BinaryWriter writer, string value)
        {
            // The flag keeps null and "" distinct after a round trip. BinaryWriter.Write(string)
            // stores a length prefix followed by UTF-8 bytes, which ReadString consumes.
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// Reads a possibly null string from the reader.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static string ReadString(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        /// <summary>
        /// Given an HtmlDocument, this function 
        /// counts the number of elements in the body and head tag.
        /// </summary>
        /// <param name="htmlDoc"></param>
        /// <returns></returns>
        public static int CountAll(HtmlDocument htmlDoc)
        {
            if (htmlDoc != null)
            {
                int headChildren = 0;
                int bodyChildren = 0;
                // SelectNodes returns null rather than an empty collection when nothing matches,
                // which is why both results are null-checked.
                var head = htmlDoc.DocumentNode.SelectNodes("//head/*");
                var body = htmlDoc.DocumentNode.SelectNodes("//body/*");
                if (body != null || head != null)
                {
                    // Only direct child elements are counted. For example, head with one title and
                    // body with one div holding a p gives 1 + 1 = 2.
                    headChildren = head != null ? head.ToList().Count : 0;
                    bodyChildren = body != null ? body.ToList().Count : 0;
                }
                return headChildren + bodyChildren;
            }
            else
            {
                return 0;
            }
        }
    }
}
