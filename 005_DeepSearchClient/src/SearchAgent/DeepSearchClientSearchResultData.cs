/*
 * Represents one deep search hit, shown by the result user control registered under ResultType.
 * Its detail properties come from ObjectType plus a JSON attribute dictionary. The outline drawn
 * on the video is built from the WKT geometry in ObjectTrace. CameraThumbnail may be filled in
 * beforehand; when it is null, the result control looks up the snapshot itself.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.Results;
using NetTopologySuite.IO;
using System.Windows.Media;

namespace DeepSearchClient.SearchAgent
{
    public class DeepSearchClientSearchResultData : SearchResultData
    {
        /// <summary>
        /// DeepSearchClientSearchUserControlsPlugin uses this id to create a
        /// DeepSearchClientResultUserControl when the platform asks for this type.
        /// </summary>
        public static Guid ResultType = new Guid("EB79C29E-EC7E-4A7D-A2B1-866B50F526B7");
        public ImageSource CameraThumbnail { get; set; }
        public string ObjectThumbnail { get; set; }
        public string ObjectTrace { get; set; }
        public string ObjectType { get; set; }
        public string ObjectAttribute { get; set; }

        public DeepSearchClientSearchResultData(Guid id) : base(id)
        {
            SearchResultUserControlType = ResultType;
        }

        protected override Task<ICollection<ResultProperty>> GetPropertiesAsync(CancellationToken token)
        {
            Collection<ResultProperty> properties = new Collection<ResultProperty>
            {
                new ResultProperty("Object type", ObjectType)
            };

            // Attributes follow the object type in dictionary order. For example,
            // {"Color":["Red","Blue"],"Gender":"Male","Height":"tall"} yields Object type, Color =
            // "Red, Blue" and Gender = "Male", while Height is always dropped.
            if (!string.IsNullOrEmpty(ObjectAttribute))
            {
                var attributes = JsonConvert.DeserializeObject<Dictionary<string, object>>(ObjectAttribute);
                foreach (var attribute in attributes)
                {
                    if (attribute.Key.Equals("Height"))
                    {
                        continue;
                    }

                    // Strings are tested before IEnumerable because a string is itself enumerable
                    // and would otherwise be split into characters. Values of other kinds, such as
                    // numbers, booleans or null, add no property.
                    if (attribute.Value is string value)
                    {
                        properties.Add(new ResultProperty(attribute.Key, value));
                    }
                    else if (attribute.Value is System.Collections.IEnumerable list)
                    {
                        var valueList = new List<string>();
                        foreach (var item in list)
                        {
                            valueList.Add(item.ToString());
                        }
                        properties.Add(new ResultProperty(attribute.Key, string.Join(", ", valueList.ToArray())));
                    }
                }
            }

            return Task.FromResult<ICollection<ResultProperty>>(properties);
        }

        protected override Task<ICollection<BoundingShape>> GetBoundingShapesAsync(DateTime time, CancellationToken cancellationToken)
        {
            // The time argument is not used, so the same outline is returned for every frame of
            // the result.
            var points = new Collection<Point>();
            try
            {
                var wktReader = new WKTReader();
                // Every coordinate is divided by 10000, so a point at (5000, 2500) becomes (0.5,
                // 0.25).
                var coordinates = wktReader.Read(ObjectTrace).Coordinates;
                foreach (var coordinate in coordinates)
                {
                    points.Add(new Point(coordinate.X / 10000, coordinate.Y / 10000));
                }
                // Adding the points again in reverse makes the polygon run out along the trace and
                // back again. A path A, B, C becomes A, B, C, C, B, A, which encloses no area.
                for (int i = coordinates.Length - 1; i >= 0; i--)
                {
                    points.Add(new Point(coordinates[i].X / 10000, coordinates[i].Y / 10000));
                }
            }
            catch (Exception)
            {
                // do nothing
            }

            // If ObjectTrace is null or not valid WKT, the exception is swallowed and the shape is
            // built from whatever points were added, possibly none.
            var shape = new PolygonBoundingShape(points)
            {
                LineColor = Color.FromRgb(102, 255, 255)
            };

            return Task.FromResult<ICollection<BoundingShape>>(new Collection<BoundingShape>() { shape });
        }
    }
}
