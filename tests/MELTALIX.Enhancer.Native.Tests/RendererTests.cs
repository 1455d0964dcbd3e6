/*
 * Drives the Renderer, attached to a Windows Forms control, against pinned RGBA pictures. Open
 * points the renderer's input and output at Picture buffers. Shapes in normalised coordinates go
 * through ShapesConverter into the renderer's setters, and OneFrame draws into the output so
 * single pixels can be read back. The tests cover rule and object overlays, a renderer built
 * without the overlay, and the fisheye view with its pan, tilt, zoom, mouse and joystick input.
 * Each renderer is disposed inside the using blocks that own the pictures, so the pinned buffers
 * outlive it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MELTALIX.Enhancer.DllLoader;
using MELTALIX.Enhancer.Shapes;
using Xunit;
using static MELTALIX.Enhancer.Shapes.Shapes;

namespace MELTALIX.Enhancer.Native.Tests
{
    // Pictures are 201 x 101, so a normalised point p lands on pixel (p.X * 200, p.Y * 100).
    // The shapes are made here: Maxime's shape builders hold PresentationCore types, which Mono has not.
    public class RendererTests
    {
        /// <summary>
        /// Three-argument FromArgb gives alpha 255, matching what Picture.At returns.
        /// </summary>
        static readonly Color Green = Color.FromArgb(0, 255, 0), Red = Color.FromArgb(255, 0, 0),
            Blue = Color.FromArgb(0, 0, 255), Yellow = Color.FromArgb(255, 255, 0), Black = Color.FromArgb(0, 0, 0);

        /// <summary>
        /// Flags tell the renderer which fields of RendererOption to read; here both headers and
        /// both buffers are set in one call. The tests read output.Bytes after OneFrame, so they
        /// rely on the renderer drawing through the pinned output address.
        /// </summary>
        static Renderer Open(Control control, bool overlay, Picture input, Picture output)
        {
            var renderer = new Renderer(control, overlay);
            renderer.SetOption(new RendererOption
            {
                Flags = (uint)(RendererOptionFlag.OPTION_INPICTUREHEADER | RendererOptionFlag.OPTION_INPICTUREBUFFER |
                               RendererOptionFlag.OPTION_OUTPICTUREHEADER | RendererOptionFlag.OPTION_OUTPICTUREBUFFER),
                InVPicture = input.VPicture,
                OutVPicture = output.VPicture,
            });
            return renderer;
        }

        /// <summary>
        /// Takes a flat x, y list two values at a time; an odd count throws
        /// IndexOutOfRangeException at xy[i + 1].
        /// </summary>
        static List<PointF> Points(params float[] xy)
        {
            var points = new List<PointF>();
            for (int i = 0; i < xy.Length; i += 2) points.Add(new PointF(xy[i], xy[i + 1]));
            return points;
        }

        [Fact]
        public void RuleShapesReachTheOverlayAtTheirPointsWithTheLiveStatus()
        {
            using (var form = new Form())
            using (var input = new Picture(201, 101, true))
            using (var output = new Picture(201, 101))
            {
                var renderer = Open(form, true, input, output);
                var lines = new List<LineDetection> { new LineDetection { Name = "Door", DirectionText = "In", Points = Points(0.1f, 0.2f, 0.5f, 0.2f, 0.9f, 0.6f) } };
                var fields = new List<FieldDetection> { new FieldDetection { Name = "Zone", Points = Points(0.1f, 0.5f, 0.4f, 0.5f, 0.4f, 0.9f, 0.1f, 0.9f) } };
                fields[0].ObjectPoints.Add(new Polygon { Points = Points(0.2f, 0.6f, 0.3f, 0.6f, 0.3f, 0.8f) });
                var areas = new List<Polygon> { new Polygon { Points = Points(0.6f, 0.7f, 0.9f, 0.7f, 0.9f, 0.9f) } };
                var motion = new List<Polygon> { new Polygon { Points = Points(0.45f, 0.5f, 0.55f, 0.5f, 0.55f, 0.6f) } };
                var counting = new List<Counting> { new Counting { Name = "Gate", Points = Points(0.6f, 0.35f, 0.75f, 0.35f, 0.9f, 0.35f) } };

                // Line, motion alert and counting converters return a value for the renderer's
                // setter, which reports success. The field and exclusive-area converters take the
                // renderer by ref and apply their shapes themselves, so there is nothing to assert
                // for them.
                Assert.True(renderer.SetVCALineDetection(ShapesConverter.ConvertLineDetection(lines)));
                ShapesConverter.ConvertFieldDetection(fields, ref renderer);
                ShapesConverter.ConvertExclusiveArea(areas, ref renderer);
                Assert.True(renderer.SetMotionDetectionAlert(ShapesConverter.ConvertMotionDetectionAlert(motion)));
                Assert.True(renderer.SetVCACounting(ShapesConverter.ConvertCounting(counting)));
                renderer.SetLiveStatusText("REC", RendererVTextColor.VOUTTEXTCOLOR_RED);
                renderer.OneFrame();

                // Rule lines, field edges, motion alerts and counting lines draw green; the object
                // inside the field draws red; the exclusive area draws blue.
                Assert.Equal(Green, output.At(60, 20));      // line (20,20)-(100,20)
                Assert.Equal(Green, output.At(180, 60));     // its end (180,60)
                Assert.Equal(Green, output.At(50, 90));      // field bottom edge (20,90)-(80,90)
                Assert.Equal(Red, output.At(50, 60));        // object in the field (40,60)-(60,60)
                Assert.Equal(Blue, output.At(150, 70));      // exclusive area edge (120,70)-(180,70)
                Assert.Equal(Green, output.At(100, 50));     // motion alert (90,50)-(110,50)
                Assert.Equal(Green, output.At(165, 35));     // counting line (120,35)-(180,35)
                Assert.Equal(Red, output.At(5, 5));          // live status text
                // Away from every shape the output pixel equals the input pixel, so the overlay is
                // drawn over a copy of the input picture.
                Assert.Equal(input.At(150, 30), output.At(150, 30));

                // After Clear the output pixel is black. The second Dispose checks that disposing
                // twice does not throw.
                renderer.Clear();
                Assert.Equal(Black, output.At(150, 30));
                renderer.Dispose();
                renderer.Dispose();
            }
        }

        [Fact]
        public void ObjectShapesAreDrawnAsTrackingBlocks()
        {
            using (var form = new Form())
            using (var input = new Picture(201, 101, true))
            using (var output = new Picture(201, 101))
            {
                var renderer = Open(form, true, input, output);
                // The box spans pixels (20,10) to (60,40). Loitering set to true is what turns its
                // edge red in the assertions below.
                var boxes = new List<BoundingBox> { new BoundingBox { ID = 1, Left = 0.1f, Top = 0.1f, Right = 0.3f, Bottom = 0.4f, Loitering = true } };
                var humans = new List<Human> { new Human { ID = 2, Is2DBlockStyle = true, Points = Points(0.5f, 0.1f, 0.7f, 0.1f, 0.7f, 0.5f, 0.5f, 0.5f), Durations = new List<int> { 4 } } };
                var vehicles = new List<Vehicle> { new Vehicle { Points = Points(0.1f, 0.6f, 0.4f, 0.6f, 0.4f, 0.9f, 0.1f, 0.9f), Durations = new List<int>() } };
                var faces = new List<Face> { new Face { X = 0.8f, Y = 0.1f, Width = 0.1f, Height = 0.2f } };
                var missing = new List<Polygon> { new Polygon { Points = Points(0.5f, 0.7f, 0.7f, 0.7f, 0.7f, 0.9f) } };

                Assert.True(renderer.SetVCABoundingBox(ShapesConverter.ConvertBoundingBox(boxes)));
                ShapesConverter.ConvertHuman(humans, ref renderer);
                ShapesConverter.ConvertVehicle(vehicles, ref renderer);
                Assert.True(renderer.SetVCAFace(ShapesConverter.ConvertFace(faces)));
                Assert.True(renderer.SetVCAMissingObject(ShapesConverter.ConvertMissingObject(missing)));
                renderer.OneFrame();

                // Apart from the loitering box, every object shape here is drawn yellow.
                Assert.Equal(Red, output.At(40, 10));        // loitering box top edge (20,10)-(60,10)
                Assert.Equal(Yellow, output.At(120, 10));    // human block (100,10)-(140,10)
                Assert.Equal(Yellow, output.At(50, 60));     // vehicle (20,60)-(80,60)
                Assert.Equal(Yellow, output.At(170, 10));    // face (160,10)-(180,10)
                Assert.Equal(Yellow, output.At(120, 70));    // missing object (100,70)-(140,70)
                renderer.Dispose();
            }
        }

        [Fact]
        public void WithoutTheOverlayTheVCASettersRefuseAndTheFrameStillDraws()
        {
            using (var form = new Form())
            using (var input = new Picture(201, 101, true))
            using (var output = new Picture(201, 101))
            {
                // A null control is rejected in the constructor with ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => new Renderer(null, true));
                var lines = new List<LineDetection> { new LineDetection { Points = Points(0.1f, 0.2f, 0.5f, 0.2f, 0.9f, 0.6f) } };

                using (var plain = Open(form, false, input, output))
                {
                    // Without the overlay, VCA setters and even the default VCA option return
                    // false. OneFrame with a text still copies the input, so (60,20), where the
                    // line would lie, shows the input pixel.
                    Assert.False(plain.SetVCALineDetection(ShapesConverter.ConvertLineDetection(lines)));
                    Assert.False(plain.SetVCAOption(Renderer.GetVCADefaultOption()));
                    plain.OneFrame("Hi");
                    Assert.Equal(input.At(60, 20), output.At(60, 20));
                }
            }
        }

        [Fact]
        public void FisheyeViewFollowsPanTiltZoomMouseWheelAndJoystick()
        {
            using (var form = new Form())
            using (var input = new Picture(201, 101, true))
            using (var output = new Picture(201, 101))
            using (var renderer = Open(form, false, input, output))
            {
                // An empty model name is refused; the model is then set through the ModelName
                // property instead.
                Assert.False(renderer.SetModelName(""));
                renderer.ModelName = "FE9391";
                // The fisheye circle is given in input-picture pixels: centre (100,50), radius 50.
                renderer.SetOption(new RendererOption
                {
                    Flags = (uint)RendererOptionFlag.OPTION_FISHEYEOPTION,
                    FisheyeOption = new RendererFisheyeOption
                    {
                        Flags = (uint)(RendererFisheyeOptionFlag.OPTION_ENABLE | RendererFisheyeOptionFlag.OPTION_FOVCENTER | RendererFisheyeOptionFlag.OPTION_FOVRADIUS),
                        bEnable = 1,
                        FOVCenter = new Point(100, 50),
                        FOVRadius = 50,
                    },
                });

                // Half way out to the right of the circle: pan 0, tilt 45.
                var ptz = renderer.GetPanTiltZoomFromInVPicturePoint(125, 50);
                // The input point (125,50) is half a radius to the right of the centre. That gives
                // pan 0, tilt 45 and the starting zoom of 1.
                Assert.Equal(0f, ptz.Pan, 3);
                Assert.Equal(45f, ptz.Tilt, 3);
                Assert.Equal(1f, ptz.Zoom);
                renderer.SetPanTiltZoom(ptz);
                // For this view, the output centre (100,50) maps back to input (125,50). After
                // OneFrame, the output centre shows that input pixel.
                Assert.Equal(new Point(125, 50), renderer.UpdatePolygon(100, 50));
                renderer.OneFrame();
                Assert.Equal(input.At(125, 50), output.At(100, 50));

                // A move with no button down returns false. A drag from (100,50) to (110,50)
                // returns true and lowers the tilt; after the mouse goes up, moves return false
                // again.
                Assert.False(renderer.SetMouseMove(120, 50));
                renderer.SetMouseDown(100, 50);
                Assert.True(renderer.SetMouseMove(110, 50));
                renderer.SetMouseUp(110, 50);
                var moved = renderer.GetPanTiltZoom();
                Assert.True(moved.Tilt < 45f);
                Assert.False(renderer.SetMouseMove(130, 60));

                // One wheel step of 120 raises zoom from 1 to 1.1. The ref overload of
                // GetPanTiltZoom reads the same state.
                Assert.True(renderer.SetMouseWheel(120));
                var current = new RendererFisheyePTZ();
                renderer.GetPanTiltZoom(ref current);
                Assert.Equal(1.1f, current.Zoom, 4);

                // An all-zero joystick input returns false. A second value of 500 adds 5 degrees
                // to the tilt left by the drag.
                Assert.False(renderer.SetJoystickControl(0, 0, 0));
                Assert.True(renderer.SetJoystickControl(0, 500, 0));
                Assert.Equal(moved.Tilt + 5f, renderer.GetPanTiltZoom().Tilt, 3);

                // With zoom set to 8, a further wheel step is refused and returns false.
                renderer.SetPanTiltZoom(new RendererFisheyePTZ { Pan = 10, Tilt = 20, Zoom = 8 });
                Assert.False(renderer.SetMouseWheel(120));
            }
        }
    }
}
