// Stand-in for Mono's internal Mono.Xml.SmallXmlParser (not part of .NET): the same handler
// interfaces, with the parsing handed on to System.Xml.XmlReader.
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Mono.Xml
{
    public class SmallXmlParser
    {
        public interface IContentHandler
        {
            void OnStartParsing(SmallXmlParser parser);
            void OnEndParsing(SmallXmlParser parser);
            void OnStartElement(string name, IAttrList attrs);
            void OnEndElement(string name);
            void OnProcessingInstruction(string name, string text);
            void OnChars(string text);
            void OnIgnorableWhitespace(string text);
        }

        /// <summary>
        /// Only lookup by name is offered here, while Mono's IAttrList also gives the attribute
        /// count and the names and values by index.
        /// </summary>
        public interface IAttrList
        {
            string GetValue(string name);
        }

        private class AttrList : IAttrList
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

            public string GetValue(string name)
            {
                string value;
                return Values.TryGetValue(name, out value) ? value : null;
            }
        }

        public void Parse(TextReader input, IContentHandler handler)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
            using (XmlReader reader = XmlReader.Create(input, settings))
            {
                handler.OnStartParsing(this);
                // Malformed input throws XmlReader's XmlException here, where Mono's parser throws
                // its own SmallXmlParserException.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            string name = reader.Name;
                            bool empty = reader.IsEmptyElement;
                            var attrs = new AttrList();
                            while (reader.MoveToNextAttribute())
                                attrs.Values[reader.Name] = reader.Value;
                            handler.OnStartElement(name, attrs);
                            if (empty)
                                handler.OnEndElement(name);
                            break;
                        case XmlNodeType.EndElement:
                            handler.OnEndElement(reader.Name);
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                            handler.OnChars(reader.Value);
                            break;
                        case XmlNodeType.Whitespace:
                        case XmlNodeType.SignificantWhitespace:
                            handler.OnIgnorableWhitespace(reader.Value);
                            break;
                        case XmlNodeType.ProcessingInstruction:
                            handler.OnProcessingInstruction(reader.Name, reader.Value);
                            break;
                    }
                }
                handler.OnEndParsing(this);
            }
        }
    }
}
