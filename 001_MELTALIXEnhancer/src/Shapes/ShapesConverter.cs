/*
 * Turns the managed shape data from the Shapes type into the Renderer* structures a renderer
 * consumes. For converters that take a list, each input shape yields one output element at the
 * same index. The plain Convert* methods only build and return values. The overloads that take a
 * Renderer by ref build the lists, pass them to the matching SetVCA* call, and then make
 * per-object calls keyed by each shape's index. Names get a trailing null character, booleans
 * become 1 or 0, and fixed-size point arrays are filled only when the input has the exact expected
 * count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using static MELTALIX.Enhancer.Shapes.Shapes;
using MELTALIX.Enhancer.DllLoader;

namespace MELTALIX.Enhancer.Shapes
{
    public class ShapesConverter
    {
        /// <summary>
        /// Builds one alert per polygon. Points receives the address of the polygon's copied point
        /// array, read inside a fixed block, and Count receives that array's length, so a
        /// five-point polygon gives Count 5.
        /// </summary>
        public static List<RendererVCAMotionDetectionAlert> ConvertMotionDetectionAlert(List<Polygon> shapes)
        {
            List<RendererVCAMotionDetectionAlert> rendererVCAMotionDetectionAlerts = new List<RendererVCAMotionDetectionAlert>();
            for (int id = 0; id < shapes.Count(); id++)
            {
                RendererVCAMotionDetectionAlert vcaMotionDetectionAlert = new RendererVCAMotionDetectionAlert();
                // ToArray gives each polygon its own new array, separate from the shape's Points
                // collection.
                PointF[] pts = shapes[id].Points.ToArray();

                unsafe
                {
                    fixed (PointF* ptsPtr = pts)
                    {
                        vcaMotionDetectionAlert.Points = (IntPtr)ptsPtr;
                    }
                }

                vcaMotionDetectionAlert.Count = pts.Length;
                rendererVCAMotionDetectionAlerts.Add(vcaMotionDetectionAlert);
            }
            return rendererVCAMotionDetectionAlerts;
        }

        /// <summary>
        /// Copies the name, direction text and trigger state of each line rule. The point array is
        /// filled only when the rule has exactly three points; otherwise Points keeps its default
        /// value.
        /// </summary>
        public static List<RendererVCALineDetection> ConvertLineDetection(List<LineDetection> shapes)
        {
            List<RendererVCALineDetection> rendererVCALineDetections = new List<RendererVCALineDetection>();
            for (int id = 0; id < shapes.Count(); id++)
            {
                RendererVCALineDetection vcaLineDetection = new RendererVCALineDetection();
                // Appending the null character gives the text an explicit terminator. A null Name
                // still yields a string holding only that terminator, because string concatenation
                // treats null as empty.
                vcaLineDetection.RuleName = shapes[id].Name + "\0";
                // Triggered is an int flag: true maps to 1 and false maps to 0.
                vcaLineDetection.Triggered = (shapes[id].Triggered) ? 1 : 0;
                vcaLineDetection.DirectionText = shapes[id].DirectionText + "\0";
                // A count of 2 or 4 skips the copy entirely; the points are neither truncated nor
                // padded.
                if (shapes[id].Points.Count == 3)
                {
                    vcaLineDetection.Points = new PointF[3];
                    vcaLineDetection.Points[0] = shapes[id].Points[0];
                    vcaLineDetection.Points[1] = shapes[id].Points[1];
                    vcaLineDetection.Points[2] = shapes[id].Points[2];
                }
                rendererVCALineDetections.Add(vcaLineDetection);
            }
            return rendererVCALineDetections;
        }

        /// <summary>
        /// Works in two passes: first it copies the points, then it pairs each array's address and
        /// length with the same shape's name, trigger flag and LineType.
        /// </summary>
        public static List<RendererVCAFieldDetection> ConvertFieldDetection(List<FieldDetection> shapes)
        {
            List<PointF[]> fieldDetections = new List<PointF[]>();
            foreach (var shape in shapes)
            {
                // ToArray makes one new array per shape in order, so index id in fieldDetections
                // and in shapes refers to the same rule.
                fieldDetections.Add(shape.Points.ToArray());
            }
            List<RendererVCAFieldDetection> rendererVCAFieldDetections = new List<RendererVCAFieldDetection>();
			for (int id = 0; id < fieldDetections.Count; id++)
            {
                unsafe
                {
                    // The element is built and added while ptsPtr is still in scope of the fixed
                    // statement, which is where its address is read.
                    fixed (PointF* ptsPtr = fieldDetections[id])
                    {
                        RendererVCAFieldDetection fieldDetection = new RendererVCAFieldDetection()
                        {
                            RuleName = shapes[id].Name + "\0",
                            Triggered = (shapes[id].Triggered) ? 1 : 0,
                            Count = fieldDetections[id].Length,
                            Points = (IntPtr)ptsPtr,
                            LineType = shapes[id].LineType,
                        };
                        rendererVCAFieldDetections.Add(fieldDetection);
                    }
                }
            }
            return rendererVCAFieldDetections;
        }

        /// <summary>
        /// Returns one polygon per entry in the rule's ObjectPoints. An empty ObjectPoints returns
        /// an empty list straight away. shape must not be null, because ObjectPoints is read before
        /// anything else.
        /// </summary>
        public static List<RendererVCAPolygon> ConvertFieldDetectionObjects(FieldDetection shape)
        {
            List<RendererVCAPolygon> rendererVCAPolygons = new List<RendererVCAPolygon>();
            if (shape.ObjectPoints.Count == 0)
                return rendererVCAPolygons;

            List<PointF[]> fieldDetectionObjects = new List<PointF[]>();
            foreach (var objectPoint in shape.ObjectPoints)
            {
                fieldDetectionObjects.Add(objectPoint.Points.ToArray());
            }
			// Each polygon records its array's address and point count; for example, a triangle
			// outline gives Count 3.
			foreach (var points in fieldDetectionObjects)
            {
                unsafe
                {
                    fixed (PointF* ptsPtr = points)
                    {
                        RendererVCAPolygon fieldDetectionObject = new RendererVCAPolygon()
                        {
                            Points = (IntPtr)ptsPtr,
                            Count = points.Length
                        };
                        rendererVCAPolygons.Add(fieldDetectionObject);
                    }
                }
            }
            return rendererVCAPolygons;
        }
        
        /// <summary>
        /// Sends all field rules first, then the objects of each rule. The uint index passed to
        /// SetVCAFieldDetectionObjects is the rule's position in shapes, which matches its position
        /// in the list just set, so both calls depend on the same ordering.
        /// </summary>
        public static void ConvertFieldDetection(List<FieldDetection> shapes, ref Renderer renderer)
        {
            List<RendererVCAFieldDetection> rendererVCAFieldDetections = ConvertFieldDetection(shapes);
            renderer.SetVCAFieldDetection(rendererVCAFieldDetections);

			for (int id = 0; id < shapes.Count; id++)
            {
                List<RendererVCAPolygon> rendererVCAPolygons = ConvertFieldDetectionObjects(shapes[id]);

                renderer.SetVCAFieldDetectionObjects((uint)id, rendererVCAPolygons);
            }
        }

        /// <summary>
        /// Follows the line-rule pattern: name with terminator, trigger flag, in and out totals,
        /// and either exactly three points or none.
        /// </summary>
        public static List<RendererVCACounting> ConvertCounting(List<Counting> shapes)
        {
            List<RendererVCACounting> rendererVCACountings = new List<RendererVCACounting>();
            for (int id = 0; id < shapes.Count(); id++)
            {
                RendererVCACounting counting = new RendererVCACounting();
                counting.RuleName = shapes[id].Name + "\0";
                counting.Triggered = (shapes[id].Triggered) ? 1 : 0;
                counting.TotalIn = shapes[id].TotalIn;
                counting.TotalOut = shapes[id].TotalOut;
                if (shapes[id].Points.Count == 3)
                {
                    counting.Points = new PointF[3];
                    counting.Points[0] = shapes[id].Points[0];
                    counting.Points[1] = shapes[id].Points[1];
                    counting.Points[2] = shapes[id].Points[2];
                }
                rendererVCACountings.Add(counting);
            }
            return rendererVCACountings;
        }

        /// <summary>
        /// Flow paths carry 14 points; any other count leaves Points at its default. The copy loop
        /// runs over the new array's length, so it reads exactly indexes 0 to 13 of the source.
        /// </summary>
        public static List<RendererVCAFlowPathCounting> ConvertFlowPathCounting(List<FlowPathCounting> shapes)
        {
            List<RendererVCAFlowPathCounting> rendererVCAFlowPathCountings = new List<RendererVCAFlowPathCounting>();
            for (int id = 0; id < shapes.Count(); id++)
            {
                RendererVCAFlowPathCounting flowPathCounting = new RendererVCAFlowPathCounting();
                flowPathCounting.RuleName = shapes[id].Name + "\0";
                flowPathCounting.Triggered = (shapes[id].Triggered) ? 1 : 0;
                flowPathCounting.TotalIn = shapes[id].TotalIn;
                flowPathCounting.TotalOut = shapes[id].TotalOut;
                if (shapes[id].Points.Count == 14)
                {
                    flowPathCounting.Points = new PointF[14];
                    for (int i = 0; i < flowPathCounting.Points.Length; i++)
                        flowPathCounting.Points[i] = shapes[id].Points[i];
                }
                rendererVCAFlowPathCountings.Add(flowPathCounting);
            }
            return rendererVCAFlowPathCountings;
        }

        /// <summary>
        /// Builds exclusive areas without calling the renderer. Each element gets the address of
        /// its own copied point array and that array's length, as in the motion alert converter.
        /// </summary>
        public static List<RendererVCAExclusiveArea> ConvertExclusiveArea(List<Polygon> shapes)
        {
            List<RendererVCAExclusiveArea> rendererVCAExclusiveAreas = new List<RendererVCAExclusiveArea>();
            for (int id = 0; id < shapes.Count(); id++)
            {
                RendererVCAExclusiveArea vcaExclusiveArea = new RendererVCAExclusiveArea();
                PointF[] pts = shapes[id].Points.ToArray();

                unsafe
                {
                    fixed (PointF* ptsPtr = pts)
                    {
                        vcaExclusiveArea.Points = (IntPtr)ptsPtr;
                    }
                }

                vcaExclusiveArea.Count = pts.Length;
                rendererVCAExclusiveAreas.Add(vcaExclusiveArea);
            }
            return rendererVCAExclusiveAreas;
        }

        /// <summary>
        /// Pins every copied point array with a GCHandle before building the elements. The handles
        /// are freed only after SetVCAExclusiveArea returns, so the garbage collector cannot move
        /// the arrays while the renderer receives their addresses.
        /// </summary>
        public static void ConvertExclusiveArea(List<Polygon> shapes, ref Renderer renderer)
        {
            List<PointF[]> exclusiveAreas = new List<PointF[]>();
            foreach (var shape in shapes)
            {
                exclusiveAreas.Add(shape.Points.ToArray());
            }
            List<RendererVCAExclusiveArea> rendererVCAExclusiveAreas = new List<RendererVCAExclusiveArea>();
            // ToList allocates all handles now. A lazy Select would allocate new handles on each
            // enumeration, and the handles freed at the end would not be the ones whose addresses
            // were used.
            List<GCHandle> pins = exclusiveAreas.Select(points => GCHandle.Alloc(points, GCHandleType.Pinned)).ToList();
            foreach (var pin in pins)
            {
                RendererVCAExclusiveArea exclusiveArea = new RendererVCAExclusiveArea()
                {
                    Points = pin.AddrOfPinnedObject(),
                    Count = ((PointF[])pin.Target).Length
                };
                rendererVCAExclusiveAreas.Add(exclusiveArea);
            }
            renderer.SetVCAExclusiveArea(rendererVCAExclusiveAreas);
            pins.ForEach(pin => pin.Free());
        }

        /// <summary>
        /// Copies only the in and out totals; shapes must not be null.
        /// </summary>
        public static RendererVCASummary ConvertSummary(Summary shapes)
        {
            return new RendererVCASummary()
            {
                TotalIn = shapes.TotalIn,
                TotalOut = shapes.TotalOut
            };
        }

        /// <summary>
        /// Copies each box's ID and four edges unchanged and turns Loitering into 1 or 0. No point
        /// arrays or pinning are involved.
        /// </summary>
        public static List<RendererVCABoundingBox> ConvertBoundingBox(List<BoundingBox> shapes)
        {
            List<RendererVCABoundingBox> rendererVCABoundingBoxs = new List<RendererVCABoundingBox>();
            for (int id = 0; id < shapes.Count(); id++)
            {
                RendererVCABoundingBox vcaBoundingBox = new RendererVCABoundingBox();
                vcaBoundingBox.ID = shapes[id].ID;
                vcaBoundingBox.Left = shapes[id].Left;
                vcaBoundingBox.Top = shapes[id].Top;
                vcaBoundingBox.Right = shapes[id].Right;
                vcaBoundingBox.Bottom = shapes[id].Bottom;
                vcaBoundingBox.Loitering = (shapes[id].Loitering) ? 1 : 0;
                rendererVCABoundingBoxs.Add(vcaBoundingBox);
            }
            return rendererVCABoundingBoxs;
        }

        /// <summary>
        /// Private list builder used by the public overload below. Besides copying the scalar
        /// fields, it fills an eight-slot point array when the human has 8 or 4 points.
        /// </summary>
        private static List<RendererVCAHuman> ConvertHuman(List<Human> shapes)
        {
            List<RendererVCAHuman> rendererVCAHumans = new List<RendererVCAHuman>();
            for (int id = 0; id < shapes.Count(); id++)
            {
                RendererVCAHuman vcaHuman = new RendererVCAHuman();
                vcaHuman.ID = shapes[id].ID;
                vcaHuman.Height = shapes[id].Height;
                vcaHuman.Speed = shapes[id].Speed;
                vcaHuman.Origin = shapes[id].Origin;
                vcaHuman.Peak = shapes[id].Peak;
                vcaHuman.Loitering = (shapes[id].Loitering) ? 1 : 0;
                vcaHuman.Is2DBlockStyle = (shapes[id].Is2DBlockStyle) ? 1 : 0;
                // With 4 points, only slots 0 to 3 are copied, and slots 4 to 7 stay at PointF's
                // default of (0,0). With 8 points, all slots are filled. Any other count leaves
                // Points at its default.
                if (shapes[id].Points.Count == 8 || shapes[id].Points.Count == 4)
                {
                    vcaHuman.Points = new PointF[8];
                    for (int i = 0; i < shapes[id].Points.Count; i++)
                        vcaHuman.Points[i] = shapes[id].Points[i];
                }

                rendererVCAHumans.Add(vcaHuman);
            }
            return rendererVCAHumans;
        }

        /// <summary>
        /// Sends all humans first, then one attribute per human. The uint index is the human's
        /// position in shapes, which matches its position in the list passed to SetVCAHuman.
        /// </summary>
        public static void ConvertHuman(List<Human> shapes, ref Renderer renderer)
        {
            List<RendererVCAHuman> humans = ConvertHuman(shapes);
            renderer.SetVCAHuman(humans);

            for(int id = 0; id < shapes.Count; id++)
            {
                // Durations is copied to a fresh int array so that fixed can pin it.
                int[] durations = shapes[id].Durations.ToArray();
                RendererVCAObjectAttribute humanAttribute = new RendererVCAObjectAttribute();

                unsafe
                {
                    // SetVCAHumanAttribute is called inside the fixed block, so the array stays
                    // pinned for the whole call. An empty Durations gives a null pointer, because
                    // fixed yields null for a zero-length array, and a DurationCount of 0.
                    fixed (int* durationsPtr = durations)
                    {
                        humanAttribute.Durations = (IntPtr)durationsPtr;
                        humanAttribute.DurationCount = durations.Length;
                        renderer.SetVCAHumanAttribute((uint)id, humanAttribute);
                    }
                }
            }
        }

        /// <summary>
        /// Copies each face's position and size. Faces carry no points, names or flags.
        /// </summary>
        public static List<RendererVCAFace> ConvertFace(List<Face> shapes)
        {
            List<RendererVCAFace> rendererVCAFaces = new List<RendererVCAFace>();
            foreach(var shape in shapes)
            {
                RendererVCAFace vcaFace = new RendererVCAFace();
                vcaFace.X = shape.X;
                vcaFace.Y = shape.Y;
                vcaFace.Width = shape.Width;
                vcaFace.Height = shape.Height;
                rendererVCAFaces.Add(vcaFace);
            }
            return rendererVCAFaces;
        }

        /// <summary>
        /// Fills a four-point outline only when the vehicle has exactly 4 points; any other count
        /// leaves Points at its default.
        /// </summary>
        public static List<RendererVCAVehicle> ConvertVehicle(List<Vehicle> shapes)
        {
            List<RendererVCAVehicle> rendererVCAVehicles = new List<RendererVCAVehicle>();
            for (int id = 0; id < shapes.Count(); id++)
            {
                RendererVCAVehicle vcaVehicle = new RendererVCAVehicle();
                if (shapes[id].Points.Count == 4)
                {
                    vcaVehicle.Points = new PointF[4];
                    for (int i = 0; i < shapes[id].Points.Count; i++)
                        vcaVehicle.Points[i] = shapes[id].Points[i];
                }

                rendererVCAVehicles.Add(vcaVehicle);
            }
            return rendererVCAVehicles;
        }

        /// <summary>
        /// Follows the same two-stage flow as humans: all vehicles first, then each vehicle's
        /// durations. Each call is keyed by the vehicle's index in shapes and made while its array
        /// is pinned.
        /// </summary>
        public static void ConvertVehicle(List<Vehicle> shapes, ref Renderer renderer)
        {
            List<RendererVCAVehicle> vehicles = ConvertVehicle(shapes);
            renderer.SetVCAVehicle(vehicles);

            for (int id = 0; id < shapes.Count; id++)
            {
                int[] durations = shapes[id].Durations.ToArray();
                RendererVCAObjectAttribute objectAttribute = new RendererVCAObjectAttribute();

                unsafe
                {
                    fixed (int* durationsPtr = durations)
                    {
                        objectAttribute.Durations = (IntPtr)durationsPtr;
                        objectAttribute.DurationCount = durations.Length;
                        renderer.SetVCAVehicleAttribute((uint)id, objectAttribute);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the motion alert and exclusive area converters: the copied point array's address
        /// plus its length, per polygon.
        /// </summary>
        public static List<RendererVCAMissingObject> ConvertMissingObject(List<Polygon> shapes)
        {
            List<RendererVCAMissingObject> rendererVCAMissingObjects = new List<RendererVCAMissingObject>();
            for (int id = 0; id < shapes.Count(); id++)
            {
                RendererVCAMissingObject vcaMissingObject = new RendererVCAMissingObject();
                PointF[] pts = shapes[id].Points.ToArray();

                unsafe
                {
                    fixed (PointF* ptsPtr = pts)
                    {
                        vcaMissingObject.Points = (IntPtr)ptsPtr;
                    }
                }

                vcaMissingObject.Count = pts.Length;
                rendererVCAMissingObjects.Add(vcaMissingObject);
            }
            return rendererVCAMissingObjects;
        }

        /// <summary>
        /// Assigns ActiveCells directly and splits the Layout size into separate width and height
        /// fields. shapes must not be null.
        /// </summary>
        public static RendererVCACellMotion ConvertCellMotion(CellMotion shapes)
        {
            RendererVCACellMotion rendererVCACellMotion = new RendererVCACellMotion();

            rendererVCACellMotion.ActiveCells = shapes.ActiveCells;
            rendererVCACellMotion.LayoutWidth = shapes.Layout.Width;
            rendererVCACellMotion.LayoutHeight = shapes.Layout.Height;
            return rendererVCACellMotion;
        }
    }
}
