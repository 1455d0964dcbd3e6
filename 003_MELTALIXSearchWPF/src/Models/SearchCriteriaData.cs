using System.Collections.Generic;

namespace MELTALIX.Search.WPF.Models
{
    /// <summary>
    /// Enumerates all available attributes in search criteria
    /// </summary>
    public class SearchCriteriaData
    {
        public static IList<string> Objects = new List<string>
        {
           ObjectType.PeopleWithAttribute,
           ObjectType.People,
           ObjectType.VehicleWithAttribute,
           ObjectType.Vehicle
        };

        //camera capability for each object
        public enum VCACapability
        {
            None,
            Essential,
            Premium
        }
        public static IList<VCACapability> Capabilities = new List<VCACapability>
        {
            VCACapability.Premium,
            VCACapability.Essential,
            VCACapability.Premium,
            VCACapability.Essential
        };


        /// <summary>
        /// Enumerates people/vehicle with attribute types list in search tool.
        /// </summary>
        public static class ObjectType
        {
            public const string PeopleWithAttribute = "People with attribute";
            public const string People = "People";
            public const string VehicleWithAttribute = "Vehicle with attribute";
            public const string Vehicle = "Vehicle";
        }

        /// <summary>
        /// Enumerates rule folder types under each people tree in search tool.
        /// </summary>
        public static class RuleType
        {
            public const string Intrusion = "Intrusion";
            public const string LineCrossing = "Line crossing";
            public const string Loitering = "Loitering";
        }
        
        /// <summary>
        /// Enumerates direction types list in search tool.
        /// </summary>
        public static class Direction
        {
            public const string Any = "Any";
            public const string OutIn = "Out → In";
            public const string InOut = "In → Out";
        }

        //stay time is 5 seconds for loitering by default
        public static uint LoiteringStayTime = 5;

        /// <summary>
        /// Enumerates gender types list in search tool.
        /// </summary>
        public static class Gender
        {
            public const string Any = "Any";
            public const string Male = "Male";
            public const string Female = "Female";
        }

        /// <summary>
        /// Enumerates age types list in search tool.
        /// </summary>
        public static class Age
        {
            public const string Any = "Any";
            public const string Adult = "Adult";
            public const string Child = "Child";
        }

        /// <summary>
        /// Enumerates accessories list in search tool.
        /// </summary>
        public static IList<string> Accessories = new List<string>
        {
            "Bag",
            "Hat"
        };

        /// <summary>
        /// Enumerates colors list in search tool.
        /// </summary>
        public static List<ColorModel> Colors = new List<ColorModel>()
        {
            new ColorModel { Name="Red",ColorCode="#FF0000"},
            new ColorModel { Name="Orange",ColorCode="#FF6A00"},
            new ColorModel { Name="Yellow",ColorCode="#FFFF00"},
            new ColorModel { Name="Green",ColorCode="#29CC5F"},
            new ColorModel { Name="Blue",ColorCode="#0055FF"},
            new ColorModel { Name="Purple",ColorCode="#8000FF"},
            new ColorModel { Name="Pink",ColorCode="#FF3399"},
            new ColorModel { Name="Gray",ColorCode="#B3B3B3"},
            new ColorModel { Name="Brown",ColorCode="#804419"},
            new ColorModel { Name="White",ColorCode="#FFFFFF"},
            new ColorModel { Name="Black",ColorCode="#000000"},
        };

        /// <summary>
        /// Enumerates values for vehicle combination.
        /// </summary>
        public static class Combination
        {
            //combination of all selected colors are needed to be a match, it is the logical AND
            public const string All = "all";

            //any of all selected colors is acceptable to get a match, it is the logical OR
            public const string Any = "any";

            //default combination string in ui
            public const string Default = All;

            //convert combination ui string to logical string
            //all -> AND, any -> OR
            public static string ToLogicalString(string uiString)
            {
                return uiString == Models.SearchCriteriaData.Combination.Any ? ValueGroupModel.OR : ValueGroupModel.AND;
            }

            //convert logical combination string to ui string
            //AND -> all, OR -> any
            public static string ToUIString(string logicalString)
            {
                return (logicalString == ValueGroupModel.OR) ? SearchCriteriaData.Combination.Any : SearchCriteriaData.Combination.All;
            }
        }

        /// <summary>
        /// Enumerates values for vehicle types.
        /// </summary>
        public static class Vehicle
        {
            public const string Any = "Any";
            public const string Car = "Car";
            public const string Truck = "Truck";
            public const string Bus = "Bus";
            public const string Motorcycle = "Motorcycle";
            public const string Bike = "Bike";
        }

        /// <summary>
        /// Enumerates colors list (a subset of the Colors above) in search tool (for vehicle color attribute searchings)
        /// </summary>
        public static List<ColorModel> VehicleColors = new List<ColorModel>()
        {
            new ColorModel { Name="Red",ColorCode="#FF0000"},
            new ColorModel { Name="Orange",ColorCode="#FF6A00"},
            new ColorModel { Name="Yellow",ColorCode="#FFFF00"},
            new ColorModel { Name="Green",ColorCode="#29CC5F"},
            new ColorModel { Name="Blue",ColorCode="#0055FF"},
            new ColorModel { Name="Gray",ColorCode="#B3B3B3"},
            new ColorModel { Name="Brown",ColorCode="#804419"},
            new ColorModel { Name="White",ColorCode="#FFFFFF"},
            new ColorModel { Name="Black",ColorCode="#000000"},
        };

        /// <summary>
        /// Enumerates mode list in search tool.
        /// </summary>
        public static class ReSearchModeOption
        {
            public const string All = "All";
            public const string Face = "Face";
            public const string Body = "Body";
        }
    }
}
