/*
 * A command-line tool that parses one metadata XML file with XMLParser.Parse and prints its type,
 * tag and UTC time. It then builds a Hagrid from the content and prints each of its Events as a
 * type name followed by a recursive dump. The exit code is 2 for bad usage and 1 for an unparsed
 * frame or a Hagrid that is not valid; otherwise it is 0.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using MELTALIX.Enhancer.XMLParser;

namespace ParseMetadata
{
    // Reads one VCA metadata XML frame and prints the typed content the library makes of it.
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ParseMetadata <metadata.xml>");
                return 2;
            }

            var content = XMLParser.Parse(File.ReadAllText(args[0]));
            if (content == null)
            {
                Console.Error.WriteLine("not a metadata frame (no XML or no tt:Frame UtcTime)");
                return 1;
            }
            Console.WriteLine($"{content.XMLType} {content.JsonRawDataTag} frame at {content.XmlUTCTime}");

            var hagrid = new Hagrid(content);
            foreach (var item in hagrid.Events)
            {
                Console.WriteLine(item.GetType().Name + " " + Show(item));
            }
            return hagrid.IsValid() ? 0 : 1;
        }

        static string Show(object value)
        {
            // Strings are caught here before the IEnumerable check, so they are not split into
            // characters. Null prints as an empty string.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || value is DateTime)
                return $"{value}";
            if (value is System.Windows.Point point)
                return $"({point.X} {point.Y})";
            if (value is IEnumerable items)
                return "[" + string.Join(", ", items.Cast<object>().Select(Show)) + "]";
            // Objects outside the content type's namespace print with ToString. Objects inside it
            // are expanded field by field, skipping JSON, each value passing through Show again.
            if (value.GetType().Namespace != typeof(VCAContent).Namespace)
                return $"{value}";
            return "{ " + string.Join("; ", value.GetType().GetFields().Where(f => f.Name != "JSON")
                .Select(f => f.Name + " = " + Show(f.GetValue(value)))) + " }";
        }
    }
}
