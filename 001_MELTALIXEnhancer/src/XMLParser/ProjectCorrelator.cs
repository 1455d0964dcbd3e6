/*
 * Turns the parsed root-node dictionary of a project document into a Project object. Correlate
 * passes the Tag and UtcTime entries to the constructor. It then copies each optional scalar,
 * vector and matrix entry only when its key is present, so the Project keeps its own value for any
 * missing key. Every value is read through ToString and parsed again, so entries may arrive as
 * numbers or as text. Nested lists become fixed-size arrays, the CylindStitch sub-dictionary fills
 * result.CylindStitch, and the whole input dictionary is then serialized to JSON and stored on the
 * result.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace MELTALIX.Enhancer.XMLParser
{
    class ProjectCorrelator
    {
        #region Public Methods
        #region --- 開始處理節點資料 ---

        /// <summary>
        /// [xml]根節點對應資料
        /// </summary>
        static public Project Correlate(Dictionary<string, dynamic> contentDict)
        {
            // Tag and UtcTime are required: the indexer throws KeyNotFoundException when either
            // key is missing, and the cast fails if the value is not a string.
            var result = new Project((string)contentDict["Tag"], (string)contentDict["UtcTime"]);

            dynamic camHeight;
            if (contentDict.TryGetValue("CamHeight", out camHeight))
            {
                // Parsing the ToString text accepts both a numeric value and its text form, but a
                // fractional value such as 480.5 makes int.Parse throw FormatException.
                result.CamHeight = int.Parse(camHeight.ToString());
            }

            dynamic isFishEye;
            if (contentDict.TryGetValue("IsFishEye", out isFishEye))
            {
                // The flag is stored as an integer: "0" gives false and any other integer, such as
                // "1" or "2", gives true, while text like "true" throws FormatException.
                result.IsFishEye = Convert.ToBoolean((int)int.Parse(isFishEye.ToString()));
            }

            dynamic moduleName;
            if (contentDict.TryGetValue("ModuleName", out moduleName))
            {
                result.ModuleName = moduleName.ToString();
            }

            dynamic orgHeight;
            if (contentDict.TryGetValue("ORGHeight", out orgHeight))
            {
                result.ORGHeight = int.Parse(orgHeight.ToString());
            }

            dynamic orgWidth;
            if (contentDict.TryGetValue("ORGWidth", out orgWidth))
            {
                result.ORGWidth = int.Parse(orgWidth.ToString());
            }

            dynamic rollAngle;
            if (contentDict.TryGetValue("RollAngle", out rollAngle))
            {
                // Roll, tilt and zoom are parsed as doubles, so fractional values are accepted
                // here, unlike the integer sizes above.
                result.RollAngle = double.Parse(rollAngle.ToString());
            }

            dynamic tiltAngle;
            if (contentDict.TryGetValue("TiltAngle", out tiltAngle))
            {
                result.TiltAngle = double.Parse(tiltAngle.ToString());
            }

            dynamic zoomPos;
            if (contentDict.TryGetValue("ZoomPos", out zoomPos))
            {
                result.ZoomPos = double.Parse(zoomPos.ToString());
            }

            {
                dynamic d1;
                if (contentDict.TryGetValue("D1", out d1))
                {
                    // D1 is expected to be a list of lists; a non-list or empty value leaves
                    // result.D1 as it was.
                    var tmpD1 = d1 as IList;
                    if (tmpD1 != null && tmpD1.Count != 0)
                    {
                        var d1Values = new double[tmpD1.Count];
                        int index1 = 0;
                        foreach (var dArray in tmpD1)
                        {
                            var tmp = dArray as IList;
                            if (tmp != null)
                            {
                                // Only the first value of each inner list is kept, so
                                // [[0.1],[0.2,9]] gives {0.1, 0.2}; an empty inner list throws.
                                d1Values[index1] = double.Parse(tmp[0].ToString());
                            }
                            // The index advances even for a non-list element, so that slot stays 0
                            // and later values keep their positions.
                            index1++;
                        }
                        result.D1 = d1Values;
                    }
                }
            }

            {
                dynamic m1;
                if (contentDict.TryGetValue("M1", out m1))
                {
                    var tmpM1 = m1 as IList;
                    if (tmpM1 != null && tmpM1.Count != 0)
                    {
                        // M1 is a fixed 3x3 matrix filled row by row; a fourth row or a fourth
                        // value in a row throws IndexOutOfRangeException, while short rows leave
                        // zeros.
                        var m1Matrix = new double[3, 3];
                        int index1 = 0;
                        foreach (var m1s in tmpM1)
                        {
                            var tmp1 = m1s as IList;
                            if (tmp1 != null)
                            {
                                for (int index2 = 0; index2 < tmp1.Count; index2++)
                                {
                                    m1Matrix[index1, index2] = double.Parse(tmp1[index2].ToString());
                                }
                            }
                            // A row that is not a list is left as zeros but still uses up one of
                            // the three rows.
                            index1++;
                        }
                        result.M1 = m1Matrix;
                    }
                }
            }

            dynamic isCylindStitch;
            if (contentDict.TryGetValue("IsCylindStitch", out isCylindStitch))
            {
                // Same integer-to-flag rule as IsFishEye: zero is false and any other integer is
                // true.
                result.IsCylindStitch = Convert.ToBoolean((int)int.Parse(isCylindStitch.ToString()));
            }

            dynamic cylindStitch;
            if (contentDict.TryGetValue("CylindStitch", out cylindStitch))
            {
                // CylindStitch must be a nested dictionary; any other shape skips this whole block
                // and leaves result.CylindStitch untouched.
                var cyst = cylindStitch as Dictionary<string, dynamic>;
                if (cyst != null)
                {
                    dynamic cam3DToLens3D;
                    if (cyst.TryGetValue("Cam3DToLens3D", out cam3DToLens3D))
                    {
                        // Cam3DToLens3D is a list of 3x4 matrices, each given as up to three rows
                        // of up to four values.
                        var c3Ds = cam3DToLens3D as IList;
                        if (c3Ds != null)
                        {
                            var c3DList = new List<double[,]>();
                            foreach (var c3Ds2 in c3Ds)
                            {
                                var tmpCams = c3Ds2 as IList;
                                // Unlike rows inside a matrix, an entry that is not a list is
                                // dropped, so the result can hold fewer matrices than the input
                                // has entries.
                                if (tmpCams != null)
                                {
                                    var c3DMatrix = new double[3, 4];
                                    int index1 = 0;
                                    foreach (var cam in tmpCams)
                                    {
                                        var tmpc = cam as IList;
                                        if (tmpc != null)
                                        {
                                            for (int index2 = 0; index2 < tmpc.Count; index2++)
                                            {
                                                c3DMatrix[index1, index2] = double.Parse(tmpc[index2].ToString());
                                            }
                                        }
                                        index1++;
                                    }
                                    c3DList.Add(c3DMatrix);
                                }
                            }
                            // A present list, even an empty one, replaces the existing value with
                            // a new list holding the parsed matrices.
                            result.CylindStitch.Cam3DToLens3D = new List<double[,]>(c3DList);
                        }
                    }

                    dynamic cx;
                    if (cyst.TryGetValue("Cx", out cx))
                    {
                        // Cx, Cy and F are parsed as integers, so a fractional value throws
                        // FormatException here.
                        result.CylindStitch.Cx = int.Parse(cx.ToString());
                    }

                    dynamic cy;
                    if (cyst.TryGetValue("Cy", out cy))
                    {
                        result.CylindStitch.Cy = int.Parse(cy.ToString());
                    }

                    dynamic f;
                    if (cyst.TryGetValue("F", out f))
                    {
                        result.CylindStitch.F = int.Parse(f.ToString());
                    }

                    {
                        dynamic k;
                        if (cyst.TryGetValue("K", out k))
                        {
                            var tmpK = k as IList;
                            if (tmpK != null && tmpK.Count != 0)
                            {
                                // K always has 12 slots: [[a],[b]] becomes {a, b} followed by ten
                                // zeros, a 13th entry throws IndexOutOfRangeException, and as with
                                // D1 only the first value of each entry is used.
                                var kValues = new double[12];
                                int index1 = 0;
                                foreach (var ks in tmpK)
                                {
                                    var tmp = ks as IList;
                                    if (tmp != null)
                                    {
                                        kValues[index1] = double.Parse(tmp[0].ToString());
                                    }
                                    index1++;
                                }
                                result.CylindStitch.K = kValues;
                            }
                        }
                    }

                    {
                        dynamic lens2DToStream;
                        if (cyst.TryGetValue("Lens2DToStream", out lens2DToStream))
                        {
                            // Lens2DToStream has the same shape as Cam3DToLens3D but holds 3x3
                            // matrices; entries that are not lists are dropped, and extra rows or
                            // columns throw.
                            var l2D = lens2DToStream as IList;
                            if (l2D != null)
                            {
                                var l2DList = new List<double[,]>();
                                foreach (var l2d in l2D)
                                {
                                    var tmpLens = l2d as IList;
                                    if (tmpLens != null)
                                    {
                                        var l2DMatrix = new double[3, 3];
                                        int index1 = 0;
                                        foreach (var lens in tmpLens)
                                        {
                                            var tmpl = lens as IList;
                                            if (tmpl != null)
                                            {
                                                for (int index2 = 0; index2 < tmpl.Count; index2++)
                                                {
                                                    l2DMatrix[index1, index2] = double.Parse(tmpl[index2].ToString());
                                                }
                                            }
                                            index1++;
                                        }
                                        l2DList.Add(l2DMatrix);
                                    }
                                }
                                result.CylindStitch.Lens2DToStream = new List<double[,]>(l2DList);
                            }
                        }
                    }

                    dynamic r;
                    if (cyst.TryGetValue("R", out r))
                    {
                        // R and Scale are doubles, unlike the integer Cx, Cy and F.
                        result.CylindStitch.R = double.Parse(r.ToString());
                    }

                    dynamic scale;
                    if (cyst.TryGetValue("Scale", out scale))
                    {
                        result.CylindStitch.Scale = double.Parse(scale.ToString());
                    }
                }
            }

            // The whole input dictionary is serialized, including keys not mapped above. This runs
            // only after every parse above has succeeded.
            var serializer = new JavaScriptSerializer();
            result.JSON = serializer.Serialize(contentDict);

            return result;
        }
        #endregion
        #endregion
    }
}
