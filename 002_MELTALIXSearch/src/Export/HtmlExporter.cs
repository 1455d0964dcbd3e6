/*
 * Builds an HTML report from search results and writes it to a file. ExportHtml flattens each
 * result into a DataTable row of already encoded text, and ConvertDataTableToHtml renders that
 * table, turning the Thumbnail column into inline base64 images. The markup is saved under a
 * timestamped name in an existing output directory. The written path is returned, or an empty
 * string when there is no input or the write fails. TryCreateDirectory is a separate helper that
 * combines path parts and creates the folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MELTALIX.Search.WPF.Models;
using Newtonsoft.Json.Linq;

namespace MELTALIX.Search.Export
{
    public static class HtmlExporter
    {
        /// <summary>
        /// Returns the combined path once the folder exists (CreateDirectory also succeeds when it
        /// already does), or null on any exception such as invalid characters or denied access.
        /// </summary>
        public static string TryCreateDirectory(params string[] paths)
        {
            try
            {
                var path = Path.Combine(paths);
                Directory.CreateDirectory(path);
                return path;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static string ExportHtml(List<SearchResultModel> lantedorSearchResultDatas, string outputDir)
        {
            // An empty input gives the same empty string as a failed write, and no file is
            // created.
            if (lantedorSearchResultDatas == null || lantedorSearchResultDatas.Count == 0)
            {
                return string.Empty;
            }

            // 創建 DataTable
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Camera", typeof(string));
            dataTable.Columns.Add("Start time", typeof(string));
            dataTable.Columns.Add("End time", typeof(string));
            dataTable.Columns.Add("Attribute", typeof(string));
            dataTable.Columns.Add("Thumbnail", typeof(string));

            for (int i = 0; i < lantedorSearchResultDatas.Count; i++)
            {
                // Text is HTML-encoded here because ConvertDataTableToHtml puts cell text into the
                // markup unchanged.
                string cameraName = WebUtility.HtmlEncode(lantedorSearchResultDatas[i]?.CameraName);
                string startTime = lantedorSearchResultDatas[i]?.BeginTime.ToString("yyyy-MM-dd HH:mm:ss");
                string endTime = lantedorSearchResultDatas[i]?.EndTime.ToString("yyyy-MM-dd HH:mm:ss");

                string fullContentThumbnail = lantedorSearchResultDatas[i]?.FullContentThumbnail?.ToString();
                string keyDetailThumbnail = lantedorSearchResultDatas[i]?.KeyDetailThumbnail?.ToString();
                // Both thumbnails share one cell as "key||full"; string.Join treats a null as
                // empty, so a missing image gives e.g. "abc||", and the renderer drops that empty
                // part.
                string thumbnailInfo = string.Join("||", keyDetailThumbnail, fullContentThumbnail);

                string attributeInfo = "";

                // ObjectAttribute must parse as a JSON object, and "Height" is left out of the
                // report; for example {"Color":"red","Height":170} becomes "Color": red<br>,
                // because JValue.ToString gives the raw value without quotes.
                JObject attributeObj = JObject.Parse(lantedorSearchResultDatas[i].ObjectAttribute);
                attributeObj.Remove("Height");
                foreach (var property in attributeObj.Properties())
                {
                    attributeInfo += $"\"{WebUtility.HtmlEncode(property.Name)}\": {WebUtility.HtmlEncode(property.Value?.ToString())}<br>";
                }

                // 增加行到 DataTable
                dataTable.Rows.Add(cameraName, startTime, endTime, attributeInfo, thumbnailInfo);
            }
            // 輸出 HTML 表格
            string htmlTable = ConvertDataTableToHtml(dataTable);

            // The directory is not created here; a caller must create it first (for example with
            // TryCreateDirectory), or an empty string comes back.
            if (Directory.Exists(outputDir))
            {
                // "tt" inserts the current culture's AM/PM designator next to the 24-hour HH, so
                // file names vary by culture.
                string dateTime = DateTime.Now.ToString("yyyy_MM_dd tt HH_mm_ss");
                string fileName = Path.Combine(outputDir, $"DeepSearchResult_{dateTime}.html");
                try
                {
                    File.WriteAllText(fileName, htmlTable);
                    return fileName;
                }
                catch
                { }
            }
            return string.Empty;
        }
        /// <summary>
        /// Emits a bordered table with one header cell per column name, then one row per DataRow in
        /// column order.
        /// </summary>
        private static string ConvertDataTableToHtml(DataTable dt)
        {
            StringBuilder html = new StringBuilder();
            html.AppendLine("<table border='1'>");

            // 添加標題行
            html.AppendLine("<tr>");
            foreach (DataColumn column in dt.Columns)
            {
                html.AppendLine("<th>" + column.ColumnName + "</th>");
            }
            html.AppendLine("</tr>");

            // 添加數據行
            foreach (DataRow row in dt.Rows)
            {
                html.AppendLine("<tr>");
                foreach (DataColumn column in dt.Columns)
                {
                    // Each non-empty part of the split Thumbnail text becomes a PNG data URI
                    // image, stacked vertically at 100px height inside a left-aligned flex div.
                    if (column.ColumnName == "Thumbnail" && row[column] != DBNull.Value)
                    {
                        // 分割縮圖資料
                        string[] imageDataArray = row[column].ToString().Split(new[] { "||" }, StringSplitOptions.None);
                        string imagesHtml = string.Join("", imageDataArray.Where(img => !string.IsNullOrEmpty(img))
                                                .Select(img => $"<img src='data:image/png;base64,{WebUtility.HtmlEncode(img)}' alt='Image' style='height:100px;display:block;margin:5px 0'/>"));

                        html.AppendLine($"<td style='text-align:left; padding-left:10px; padding-right:10px;'><div style='display:flex; justify-content:flex-start; gap:10px;'>{imagesHtml}</div></td>");
                    }
                    else
                    {
                        // Cells are inserted as-is; this keeps the <br> separators in the
                        // Attribute column working, because ExportHtml has already encoded their
                        // content.
                        html.AppendLine($"<td style='padding-left:10px; padding-right:10px;'>{row[column]}</td>");
                    }
                }
                html.AppendLine("</tr>");
            }

            html.AppendLine("</table>");
            return html.ToString();
        }
    }
}
