using System;
using System.Text;
using MELTALIX.Enhancer.XMLParser;
using Xunit;

namespace MELTALIX.Enhancer.Tests
{
    public class XMLParserTests
    {
        internal static string Frame(string json) =>
            "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\"><tt:VideoAnalytics>" +
            "<tt:Frame UtcTime=\"2026-12-18T10:00:00.000Z\"><MetaData>" +
            Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) +
            "</MetaData></tt:Frame></tt:VideoAnalytics></tt:MetadataStream>";

        [Fact]
        public void ParseFindsTheJsonTagAndTime()
        {
            var content = XMLParser.XMLParser.Parse(Frame("{\"Tag\":\"Status\"}"));
            Assert.Equal(XMLType.MetaData, content.XMLType);
            Assert.Equal(MetaDataJsonTag.Status, content.JsonRawDataTag);
            Assert.Equal("2026-12-18T10:00:00.000Z", content.XmlUTCTime);
        }
    }
}
