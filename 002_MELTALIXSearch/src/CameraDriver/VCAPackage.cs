/*
 * Turns raw VCA responses into flag values and maps those flags to display strings and back.
 * Capability and Functions come from plain substring checks on response text, and ChannelType
 * comes from a JSON field. CheckFeatures combines Capability and Functions into a Features value.
 * FeaturesToString and StringToFeatures convert Features through the display strings in Constants
 * with a ", " separator, and the Is...Supported helpers test parsed strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELTALIX.Search.CameraDriver
{
    public class VCAPackage
    {
        /// <summary>
        /// Values are single bits combined with | and &amp;. Invalid (0) and NotSupport (1) carry
        /// no search feature, so any value above 1 holds at least one real feature bit.
        /// </summary>
        public enum Features
        {
            Invalid = 0x0,
            NotSupport = 0x1,
            SceneSearch = 0x2,
            AttributeSearch = 0x4,
            ReSearch = 0x8,
            ReSearchByFace = 0x10,
        }
        /// <summary>
        /// Basic (1) is set for every non-empty capability response; the other bits come from
        /// keywords found in it.
        /// </summary>
        public enum Capability
        {
            Invalid = 0x0,
            Basic = 0x1,
            ObjectMetaRecord = 0x2,
            EnableAttribute = 0x4,
            Reid = 0x8,
            ObjectMetaProtect = 0x10,
        }

        /// <summary>
        /// Unlike the other enums, these are compared with ==: a device is either Single or Multi.
        /// </summary>
        public enum ChannelType
        {
            Single = 0x1,
            Multi = 0x2,
        }

        public enum Functions
        {
            None = 0x0,
            SceneSearchObjMetadata = 0x1,
            ReSearchObjMetadata = 0x2,
            FaceInfoObjMetadata = 0x4,
        }

        /// <summary>
        /// The first group is matched inside capability responses and the second inside function
        /// responses. The third is both displayed and parsed back by StringToFeatures, so editing a
        /// feature string changes which previously produced strings are recognised.
        /// </summary>
        public class Constants
        {
            // LicenseOrientedFeatureCap
            public const string ObjectMetaRecord = "ObjectMetaRecord";
            public const string EnableAttribute = "EnableAttribute";
            public const string Reid = "Reid";
            public const string ObjectMetaProtect = "ObjectMetaProtect";
            // VCA/Functions
            public const string SceneSearchObjMetadata = "SceneSearch-ObjMetadata";
            public const string ReSearchObjMetadata = "Re-Search-ObjMetadata";
            public const string FaceInfoObjMetadata = "FaceInfo-ObjMetadata";
            // Features
            public const string Invalid = "Invalid";
            public const string NotSupport = "Not Support";
            public const string SceneSearch = "Scene Search";
            public const string AttributeSearch = "Attribute Search";
            public const string ReSearch = "Re-Search";
            public const string ReSearchByFace = "Re-Search by Face";
        }

        /// <summary>
        /// Matching is a case-sensitive substring search, so a keyword anywhere in the text counts.
        /// A response naming ObjectMetaRecord and Reid yields Basic|ObjectMetaRecord|Reid, which is
        /// 0x1|0x2|0x8 = 0xB.
        /// </summary>
        public static Capability ParseVCACapabilityResponse(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                return Capability.Invalid;
            }

            Capability capability = Capability.Basic;
            if (response.Contains(Constants.ObjectMetaRecord))
            {
                capability |= Capability.ObjectMetaRecord;
            }
            if (response.Contains(Constants.EnableAttribute))
            {
                capability |= Capability.EnableAttribute;
            }
            if (response.Contains(Constants.Reid))
            {
                capability |= Capability.Reid;
            }
            if (response.Contains(Constants.ObjectMetaProtect))
            {
                capability |= Capability.ObjectMetaProtect;
            }
            return capability;
        }

        /// <summary>
        /// Uses the same substring matching; an empty response, or one with none of the three
        /// keywords, returns None.
        /// </summary>
        public static Functions ParseVCAFunctionsResponse(string response)
        {
            Functions function = Functions.None;
            if (string.IsNullOrEmpty(response))
            {
                return function;
            }

            if (response.Contains(Constants.SceneSearchObjMetadata))
            {
                function |= Functions.SceneSearchObjMetadata;
            }
            if (response.Contains(Constants.ReSearchObjMetadata))
            {
                function |= Functions.ReSearchObjMetadata;
            }
            if (response.Contains(Constants.FaceInfoObjMetadata))
            {
                function |= Functions.FaceInfoObjMetadata;
            }
            return function;
        }
        /// <summary>
        /// Reads Data.ChannelNumber from the JSON: 2 or more gives Multi, and 1 or less gives
        /// Single. Malformed JSON, a missing field or a value that cannot convert to int is caught
        /// and leaves the Single default.
        /// </summary>
        public static VCAPackage.ChannelType ParseVCACameraProfileResponse(string response)
        {
            var channelType = VCAPackage.ChannelType.Single; // default value
            try
            {
                JObject jObject = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(response);
                if (jObject != null)
                {
                    if (jObject["Data"]?["ChannelNumber"] != null)
                    {
                        channelType = jObject["Data"]["ChannelNumber"].Value<int>() > 1 ? VCAPackage.ChannelType.Multi : VCAPackage.ChannelType.Single;
                    }
                }
            }
            catch (Exception)
            {
            }
            return channelType;
        }

        /// <summary>
        /// Worked case: Basic|ObjectMetaRecord|EnableAttribute (0x7) gives
        /// NotSupport|AttributeSearch|SceneSearch (0x7), and clearing NotSupport leaves 0x6. Each
        /// re-search feature also needs ObjectMetaProtect, ObjectMetaRecord and Reid, plus its
        /// matching function bit.
        /// </summary>
        public static Features CheckFeatures(Capability capability, Functions functions)
        {
            if (capability == VCAPackage.Capability.Invalid)
            {
                return Features.Invalid;
            }
            // This is exact equality, so Basic combined with any other bit moves on to the flag
            // checks.
            if (capability == VCAPackage.Capability.Basic)
            {
                return Features.NotSupport;
            }

            Features features = Features.NotSupport;
            if (capability.HasFlag(VCAPackage.Capability.ObjectMetaRecord) && capability.HasFlag(VCAPackage.Capability.EnableAttribute))
            {
                features |= Features.AttributeSearch;
            }
            if (capability.HasFlag(VCAPackage.Capability.ObjectMetaRecord))
            {
                features |= Features.SceneSearch;
            }
            // Without ObjectMetaProtect, neither re-search feature is added, whatever the
            // functions report.
            if (capability.HasFlag(VCAPackage.Capability.ObjectMetaProtect))
            {
                if (capability.HasFlag(VCAPackage.Capability.ObjectMetaRecord) &&
                    capability.HasFlag(VCAPackage.Capability.Reid) &&
                    functions.HasFlag(VCAPackage.Functions.ReSearchObjMetadata))
                {
                    features |= Features.ReSearch;
                }
                if (capability.HasFlag(VCAPackage.Capability.ObjectMetaRecord) &&
                    capability.HasFlag(VCAPackage.Capability.Reid) &&
                    functions.HasFlag(VCAPackage.Functions.FaceInfoObjMetadata))
                {
                    features |= Features.ReSearchByFace;
                }
            }

            // Drop the "not supported" flag once any feature is present.
            if (features > Features.NotSupport)
            {
                features &= ~Features.NotSupport;
            }
            return features;
        }

        /// <summary>
        /// True for any value holding a feature bit; NotSupport alone and Invalid give false.
        /// </summary>
        public static bool IsDeepSearchFeatureSupported(Features features)
        {
            return features > Features.NotSupport;
        }

        /// <summary>
        /// Lists features in a fixed order joined by ", ", so 0x6 becomes "Scene Search, Attribute
        /// Search". The exact Invalid and NotSupport values map to their own words.
        /// </summary>
        public static string FeaturesToString(Features features)
        {
            if (features == Features.Invalid)
            {
                return Constants.Invalid;
            }
            if (features == Features.NotSupport)
            {
                return Constants.NotSupport;
            }

            List<string> activeFeatures = new List<string>();
            if (features.HasFlag(Features.SceneSearch))
            {
                activeFeatures.Add(Constants.SceneSearch);
            }
            if (features.HasFlag(Features.AttributeSearch))
            {
                activeFeatures.Add(Constants.AttributeSearch);
            }
            if (features.HasFlag(Features.ReSearch))
            {
                activeFeatures.Add(Constants.ReSearch);
            }
            if (features.HasFlag(Features.ReSearchByFace))
            {
                activeFeatures.Add(Constants.ReSearchByFace);
            }
            return string.Join(", ", activeFeatures);
        }

        /// <summary>
        /// Splits on ", " and matches whole names exactly, so "Re-Search by Face" does not also set
        /// ReSearch. "Scene Search, Re-Search" gives 0x2|0x8 = 0xA. Unknown names are ignored, a
        /// string with no recognised name returns NotSupport, and null or empty returns Invalid.
        /// </summary>
        public static Features StringToFeatures(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return Features.Invalid;
            }
            if (str == Constants.Invalid)
            {
                return Features.Invalid;
            }
            if (str == Constants.NotSupport)
            {
                return Features.NotSupport;
            }

            Features features = Features.NotSupport;
            // Split the input string into individual feature names
            var featureNames = str.Split(new[] { ", " }, StringSplitOptions.None);
            // Check for each feature name and OR the corresponding feature
            if (Array.Exists(featureNames, name => name == Constants.SceneSearch))
            {
                features |= Features.SceneSearch;
            }
            if (Array.Exists(featureNames, name => name == Constants.AttributeSearch))
            {
                features |= Features.AttributeSearch;
            }
            if (Array.Exists(featureNames, name => name == Constants.ReSearch))
            {
                features |= Features.ReSearch;
            }
            if (Array.Exists(featureNames, name => name == Constants.ReSearchByFace))
            {
                features |= Features.ReSearchByFace;
            }

            // Drop the "not supported" flag once any feature is present.
            if (features > Features.NotSupport)
            {
                features &= ~Features.NotSupport;
            }
            return features;
        }

        /// <summary>
        /// Each of the three string helpers parses through StringToFeatures before testing bits.
        /// </summary>
        public static bool IsDeepSearchFeatureSupported(string features)
        {
            return StringToFeatures(features) > Features.NotSupport;
        }

        public static bool IsSceneSearchFeatureSupported(string featureString)
        {
            var features = StringToFeatures(featureString);
            return features.HasFlag(Features.SceneSearch);
        }

        /// <summary>
        /// True when either re-search feature is present.
        /// </summary>
        public static bool IsReidFeatureSupported(string featuresString)
        {
            var features = StringToFeatures(featuresString);
            return features.HasFlag(Features.ReSearch) || features.HasFlag(Features.ReSearchByFace);
        }
    }
}
