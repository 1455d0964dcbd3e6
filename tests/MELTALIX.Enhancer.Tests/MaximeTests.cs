/*
 * Checks the class that keeps the VCA render options and the last project and rule metadata. The
 * tests cover converting the ten switches to and from strings and dictionaries, and when project,
 * rule or status frames are taken. Frames are built with the Frame and J helpers of the XML parser
 * tests, so each JSON payload travels base64-encoded inside a metadata stream frame.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Shapes;
using Xunit;
using static MELTALIX.Enhancer.Tests.XMLParserTests;

namespace MELTALIX.Enhancer.Tests
{
    public class MaximeTests
    {
        /// <summary>
        /// Only the camera height varies, so two project frames can differ in a single value.
        /// </summary>
        static string Project(int camHeight) => Frame(J(
            "{'Tag':'Project','CamHeight':" + camHeight + ",'IsFishEye':0,'ModuleName':'CamA','ORGWidth':1920,'ORGHeight':1080," +
            "'TiltAngle':30,'RollAngle':0,'ZoomPos':1,'M1':[[1,0,960],[0,1,540],[0,0,1]],'D1':[[0.5],[0.25]]}"));

        static string Status(string status) => Frame("{\"Tag\":\"Status\",\"PTZInfo\":{\"Status\":\"" + status + "\"}}");

        [Fact]
        public void OptionStringSetsEachSwitchAndABadOneGivesTheDefault()
        {
            var maxime = new Maxime();
            // One character per switch, in the order the assertion below lists them. Setting from
            // a string also sets VCAOptionChanged.
            maxime.ConvertStringToVCAOption("0110011001");
            var o = maxime.VCAOption;
            Assert.Equal(new[] { 0, 1, 1, 0, 0, 1, 1, 0, 0, 1 }, new[] { o.Enable, o.ShowRule, o.ShowRuleName, o.ShowTrackingBlock,
                o.ShowTrackingPosition, o.ShowObjectID, o.ShowObjectSpeed, o.ShowObjectDuration, o.ShowExclusiveArea, o.ShowCellMotion });
            Assert.Equal("0110011001", maxime.ConvertVCAOptionToString());
            Assert.True(maxime.VCAOptionChanged);

            // A string of the wrong length leaves the default pattern 1111000010 rather than a
            // partial update.
            maxime.ConvertStringToVCAOption("011");
            Assert.Equal("1111000010", maxime.ConvertVCAOptionToString());
        }

        [Fact]
        public void OptionDictionarySetsTheNamedSwitchesOnly()
        {
            var maxime = new Maxime();
            // The reset first puts every switch at the default 1111000010. Only known keys change
            // it: Enable goes to 0 and ShowCellMotion to 1, giving 0111000011, while Other is
            // ignored.
            maxime.ResetVCARenderOption();
            maxime.ConvertDictToVCAOption(new Dictionary<string, bool> { { "Enable", false }, { "ShowCellMotion", true }, { "Other", true } });
            Assert.Equal("0111000011", maxime.ConvertVCAOptionToString());
            var dict = maxime.ConvertVCAOptionToDict();
            Assert.Equal(10, dict.Count);
            Assert.False(dict["Enable"]);
            Assert.True(dict["ShowCellMotion"]);
            Assert.True(dict["ShowRuleName"]);
        }

        [Fact]
        public void ProjectAndRuleXmlAreKeptWhenValid()
        {
            var maxime = new Maxime();
            var project = Project(300);
            // A valid project frame is stored verbatim as VCAProjectXml and sets ProjectChanged.
            maxime.ParseVCAProjectXML(project);
            Assert.True(maxime.ProjectChanged);
            Assert.Equal(project, maxime.VCAProjectXml);

            var rules = Frame("{\"Tag\":\"Rule\",\"Ver\":\"1.0\"}");
            maxime.ParseVCARuleXML(rules);
            Assert.True(maxime.RuleChanged);
            Assert.Equal(rules, maxime.VCARuleXml);

            // A frame that is not a rule set does not replace the stored rule XML.
            maxime.ParseVCARuleXML(Frame("{\"Tag\":\"Weather\"}"));
            Assert.Equal(rules, maxime.VCARuleXml);
        }

        [Fact]
        public void MetadataXmlIsTakenOnlyWhenProjectOrStatusChanges()
        {
            var maxime = new Maxime();
            maxime.ResetVCARenderOption();

            // ParseMetadataXML returns true only when the status changes. Waiting sets Enable to
            // 1, a repeated Waiting returns false, and Tracking sets Enable to 0.
            Assert.True(maxime.ParseMetadataXML(Status("Waiting")));
            Assert.Equal(1, maxime.VCAOption.Enable);
            Assert.False(maxime.ParseMetadataXML(Status("Waiting")));
            Assert.True(maxime.ParseMetadataXML(Status("Tracking")));
            Assert.Equal(0, maxime.VCAOption.Enable);

            // An identical project frame is not taken again; one differing only in camera height
            // is taken and replaces the stored XML.
            Assert.True(maxime.ParseMetadataXML(Project(300)));
            Assert.Equal(Project(300), maxime.VCAProjectXml);
            Assert.False(maxime.ParseMetadataXML(Project(300)));
            Assert.True(maxime.ParseMetadataXML(Project(310)));
            Assert.Equal(Project(310), maxime.VCAProjectXml);
        }
    }
}
