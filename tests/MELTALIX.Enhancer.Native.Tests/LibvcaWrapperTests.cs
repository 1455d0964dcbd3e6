/*
 * Checks LibvcaWrapper on a camera project record: projecting floor points and 3D boxes into
 * picture coordinates divided by width and height, refusing an incomplete record, and deriving
 * access tokens. Each test owns a wrapper in a using block. ParseProject wraps the record in
 * base64 inside a metadata frame and takes it back through Hagrid, so SetProject gets the JSON as
 * that parser yields it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MELTALIX.Enhancer.DllLoader;
using MELTALIX.Enhancer.XMLParser;
using Xunit;

namespace MELTALIX.Enhancer.Native.Tests
{
    public class LibvcaWrapperTests
    {
        // A camera 3 m up looking straight down: fx = fy = 1000, centre (960, 540) of a 1920 x 1080 picture.
        const string Project = "{\"Tag\":\"Project\",\"Ver\":1,\"CamHeight\":3000,\"IsFishEye\":0,\"ModuleName\":\"IB9387\"," +
            "\"ORGWidth\":1920,\"ORGHeight\":1080,\"RollAngle\":0,\"TiltAngle\":0,\"ZoomPos\":0," +
            "\"M1\":[[1000,0,960],[0,1000,540],[0,0,1]],\"D1\":[[0],[0],[0],[0],[0]]}";

        // The project record as the camera sends it, parsed the way Maxime hands it to the 3D box builder.
        static Project ParseProject(string json) =>
            (Project)new Hagrid("<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\"><tt:VideoAnalytics>" +
                "<tt:Frame UtcTime=\"2026-12-18T10:00:00.000Z\"><MetaData>" + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) +
                "</MetaData></tt:Frame></tt:VideoAnalytics></tt:MetadataStream>").Events.Single();

        [Fact]
        public void ProjectsPointsAndBoxesFromTheCameraProject()
        {
            using (var libvca = new LibvcaWrapper())
            {
                Assert.True(libvca.SetProject(ParseProject(Project).JSON));

                // The origin lies on the optical axis and maps to the centre (960, 540), half of
                // each side.
                Assert.Equal(new PointF(0.5f, 0.5f), libvca.GetProjectedPoint2D(0, 0, 0));
                PointF p = libvca.GetProjectedPoint2D(1500, -600, 0);          // (1460, 340) in pixels
                // x: 960 + 1000 · 1500 / 3000 = 1460; y: 540 + 1000 · (−600) / 3000 = 340; each is
                // divided by the picture size.
                Assert.Equal(1460f / 1920, p.X, 5);
                Assert.Equal(340f / 1080, p.Y, 5);

                // 360 mm square on the ground, then raised 1800 mm: 3000 mm and 1200 mm below the camera.
                PointF[] box = libvca.GetBoundingBox(0, 0, 0, 1800, 360, 360).Points;
                // Half the square, 180 mm, spreads 1000 · 180 / 3000 = 60 px on the ground (x 900
                // to 1020, y 480 to 600). Raised, it spreads 1000 · 180 / 1200 = 150 px (x 810 to
                // 1110, y 390 to 690). The asserts check corners 0, 2, 4 and 6.
                Assert.Equal(8, box.Length);
                Assert.Equal(900f / 1920, box[0].X, 5);
                Assert.Equal(480f / 1080, box[0].Y, 5);
                Assert.Equal(1020f / 1920, box[2].X, 5);
                Assert.Equal(810f / 1920, box[4].X, 5);
                Assert.Equal(690f / 1080, box[6].Y, 5);
            }
        }

        [Fact]
        public void RejectsAProjectWithoutIntrinsics()
        {
            using (var libvca = new LibvcaWrapper())
            {
                // The record has only its tag and picture size: no M1 matrix, no D1 coefficients
                // and no camera height.
                Assert.False(libvca.SetProject("{\"Tag\":\"Project\",\"ORGWidth\":1920,\"ORGHeight\":1080}"));
            }
        }

        [Fact]
        public void GeneratesAnAccessTokenFromThePairToken()
        {
            using (var libvca = new LibvcaWrapper())
            {
                string token = libvca.GenAccessToken("pair-7Hq2", 1766052000);
                // The token holds only letters, digits, _, . and -. It is the same for the same
                // inputs and changes when the second argument moves by one; an empty pair token
                // gives an empty string.
                Assert.Matches(new Regex("^[A-Za-z0-9_.-]+$"), token);
                Assert.Equal(token, libvca.GenAccessToken("pair-7Hq2", 1766052000));
                Assert.NotEqual(token, libvca.GenAccessToken("pair-7Hq2", 1766052001));
                Assert.Equal("", libvca.GenAccessToken(""));
            }
        }
    }
}
