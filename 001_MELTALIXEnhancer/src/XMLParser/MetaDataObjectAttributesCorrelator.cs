/*
 * Reads the nested Attributes dictionary of a detected object and builds human or vehicle
 * attribute records. The caller picks the public method that fits the object's kind. Each method
 * returns null unless Attributes is present and is a Dictionary<string, object>. Inside, private
 * helpers map each string to an enum through an exact, case-sensitive switch. Unmatched text
 * becomes Unknown, or Other for vehicle type. List-valued attributes come back as an empty list,
 * never null, when their key is missing or is not a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace MELTALIX.Enhancer.XMLParser
{
    internal class MetaDataObjectAttributesCorrelator
    {
        /// <summary>
        /// Eleven colour names are recognised. Any other text, including a different case such as
        /// "red", maps to Unknown.
        /// </summary>
        private static MetaDataObjectAttributeColor GetColor(string color)
        {
            switch (color)
            {
                case "Red":
                    return MetaDataObjectAttributeColor.Red;
                case "Brown":
                    return MetaDataObjectAttributeColor.Brown;
                case "Orange":
                    return MetaDataObjectAttributeColor.Orange;
                case "Yellow":
                    return MetaDataObjectAttributeColor.Yellow;
                case "Green":
                    return MetaDataObjectAttributeColor.Green;
                case "Blue":
                    return MetaDataObjectAttributeColor.Blue;
                case "Purple":
                    return MetaDataObjectAttributeColor.Purple;
                case "Pink":
                    return MetaDataObjectAttributeColor.Pink;
                case "Gray":
                    return MetaDataObjectAttributeColor.Gray;
                case "White":
                    return MetaDataObjectAttributeColor.White;
                case "Black":
                    return MetaDataObjectAttributeColor.Black;
                default:
                    return MetaDataObjectAttributeColor.Unknown;
            }
        }

        /// <summary>
        /// The key is passed in so that one helper can read UpperColor, LowerColor and Color. Each
        /// element is converted with ToString, and every element yields one entry, so ["Red",
        /// "Teal"] gives [Red, Unknown] and the list length is kept.
        /// </summary>
        private static List<MetaDataObjectAttributeColor> GetColors(string key, Dictionary<string, object> objectDict)
        {
            List<MetaDataObjectAttributeColor> colors = new List<MetaDataObjectAttributeColor>(); 

            if (objectDict.TryGetValue(key, out object colorValues))
            {
                if (colorValues is IList colorList)
                {
                    colors = new List<MetaDataObjectAttributeColor>();
                    foreach (object c in colorList)
                    {
                        colors.Add(GetColor(c.ToString()));
                    }
                }
            }

            return colors;
        }

        /// <summary>
        /// Only "Adult" and "Child" are recognised, and anything else, including a missing value,
        /// is treated as Unknown.
        /// </summary>
        private static MetaDataObjectAttributeAge GetAge(string age)
        {
            switch(age)
            {
                case "Adult":
                    return MetaDataObjectAttributeAge.Adult;
                case "Child":
                    return MetaDataObjectAttributeAge.Child;
                default:
                    return MetaDataObjectAttributeAge.Unknown;
            }
        }

        private static MetaDataObjectAttributeGender GetGender(string gender)
        {
            switch(gender)
            {
                case "Male":
                    return MetaDataObjectAttributeGender.Male;
                case "Female":
                    return MetaDataObjectAttributeGender.Female;
                default:
                    return MetaDataObjectAttributeGender.Unknown;
            }
        }

        /// <summary>
        /// Only "Bag" and "Hat" are recognised, and other text maps to Unknown.
        /// </summary>
        private static MetaDataObjectAttributeAccessory GetAccessory(string accessory)
        {
            switch(accessory)
            {
                case "Bag":
                    return MetaDataObjectAttributeAccessory.Bag;
                case "Hat":
                    return MetaDataObjectAttributeAccessory.Hat;
                default:
                    return MetaDataObjectAttributeAccessory.Unknown;
            }
        }

        /// <summary>
        /// Reads the fixed key "Accessories" and maps every element through GetAccessory, so the
        /// output has one entry per input element. The list stays empty when the key is absent or
        /// its value is not a list.
        /// </summary>
        private static List<MetaDataObjectAttributeAccessory> GetAccessories(Dictionary<string, object> objectDict)
        {
            List<MetaDataObjectAttributeAccessory> accessories = new List<MetaDataObjectAttributeAccessory>();

            if (objectDict.TryGetValue("Accessories", out object accessoryValues))
            {
                if (accessoryValues is IList accessoryList)
                {
                    accessories = new List<MetaDataObjectAttributeAccessory>();
                    foreach (object a in accessoryList)
                    {
                        accessories.Add(GetAccessory(a.ToString()));
                    }
                }
            }

            return accessories;
        }

        /// <summary>
        /// An unmatched type falls back to Other rather than Unknown, so a vehicle always gets a
        /// category. Example: "Van" becomes Other.
        /// </summary>
        private static MetaDataObjectAttributeVehicleType GetVehicleType(string type)
        {
            switch(type)
            {
                case "Car":
                    return MetaDataObjectAttributeVehicleType.Car;
                case "Truck":
                    return MetaDataObjectAttributeVehicleType.Truck;
                case "Bus":
                    return MetaDataObjectAttributeVehicleType.Bus;
                case "Motorcycle":
                    return MetaDataObjectAttributeVehicleType.Motorcycle;
                case "Bike":
                    return MetaDataObjectAttributeVehicleType.Bike;
                default:
                    return MetaDataObjectAttributeVehicleType.Other;
            }
        }

        /// <summary>
        /// Takes the whole object dictionary, not the attribute dictionary, and looks one level
        /// down under Attributes. Age and Gender are read as strings, while the colour and
        /// accessory fields are read as lists.
        /// </summary>
        public static MetaDataObjectHumanAttributes CorrelateObjectHumanAttributes(Dictionary<string, object> objectDict)
        {
            MetaDataObjectHumanAttributes attributes = null;

            if (objectDict.TryGetValue("Attributes", out object attributeValues))
            {
                if (attributeValues is Dictionary<string, object> attributeDict)
                {
                    attributes = new MetaDataObjectHumanAttributes()
                    {
                        Age = GetAge(Utility.GetString("Age", attributeDict)),
                        Gender = GetGender(Utility.GetString("Gender", attributeDict)),
                        UpperColors = GetColors("UpperColor", attributeDict),
                        LowerColors = GetColors("LowerColor", attributeDict),
                        Accessories = GetAccessories(attributeDict)
                    };
                }
            }

                return attributes;
        }

        /// <summary>
        /// Reads "Type" and the singular "Color" key from the nested Attributes dictionary. It
        /// returns null when that dictionary is missing or has the wrong type.
        /// </summary>
        public static MetaDataObjectVehicleAttributes CorrelateObjectVehicleAttributes(Dictionary<string, object> objectDict)
        {
            MetaDataObjectVehicleAttributes attributes = null;

            if (objectDict.TryGetValue("Attributes", out object attributeValues))
            {
                if (attributeValues is Dictionary<string, object> attributeDict)
                {
                    attributes = new MetaDataObjectVehicleAttributes()
                    {
                        Type = GetVehicleType(Utility.GetString("Type", attributeDict)),
                        Colors = GetColors("Color", attributeDict)
                    };
                }
            }

            return attributes;
        }
    }
}
