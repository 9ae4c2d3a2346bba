/*
 * Reads and writes the spreadsheet workbooks, through EPPlus, that describe data groups. A DataSet
 * sheet holds one row per group from row 4 down. Each group has its own sheet of info-stand rows
 * or chart settings, and chart groups add a "<name> CT" category sheet. The file-level entry
 * points reopen the file through IsValid, then either parse it with the Read and Cell helpers or
 * write it with the Write helpers and save it. Each reader walks columns in the same order as its
 * writer, so the two must change together, and failures the code detects are reported through the
 * shared static Error string. The rest styles TextMeshPro text, rounds and compares vectors,
 * cycles a colour palette and instantiates label and legend prefabs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ChartAndGraph;
using OfficeOpenXml;
using OfficeOpenXml.ConditionalFormatting;
using OfficeOpenXml.Style;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelneTec
{
    /// <summary>
    /// Holds only static members, so Error, the palette index and the FIRSTROW layout rule are
    /// shared by every caller in the process.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Message from the last detected failure, or empty. Most public file methods set it to ""
        /// on entry, so a caller reads it right after the call it cares about. GetExcelPackage,
        /// IsValid, TrySave, ChangeSheetName, SaveCluster and ReadCategory write it, and a later
        /// failure overwrites an earlier one.
        /// </summary>
        public static string Error { get; protected set; }
        /// <summary>
        /// First data row (1-based) on every sheet; rows 1 to 3 are header rows. IsValid only
        /// demands that a sheet reach row FIRSTROW - 1, so a file with headers and no data passes,
        /// and data index 0 always maps to row 4.
        /// </summary>
        private static readonly int FIRSTROW = 4;

        /// <summary>
        /// Returns an empty list, with Error set, when IsValid rejects the file. Otherwise
        /// ReadDataSet yields one Cluster per DataSet row and each one is filled from its own
        /// sheet. A group whose sheet cannot be found is reported through Engine.Message but stays
        /// in the returned list without points or settings.
        /// </summary>
        public static List<Cluster> Load(string inputFile)
        {
            Error = "";
            List<Cluster> clusters = new List<Cluster>();
            ExcelPackage inputPackage;
            ExcelWorksheet DataSet;
            if (!IsValid(inputFile, out inputPackage, out DataSet)) return clusters;

            // ottiene la lista dei riferimenti ai dataset
            clusters = ReadDataSet(DataSet, inputPackage.File.FullName);

            for (int i = 0; i < clusters.Count; i++)
            {
                // The sheet is looked up by group name first. If that fails, the part of the link
                // before '!' is used, so a link cell holding Sales!A1 gives the sheet name Sales;
                // a link with no '!' is used whole.
                ExcelWorksheet ws = inputPackage.Workbook.Worksheets[clusters[i].Name];
                if (ws == null)
                {
                    string[] src = clusters[i].HyperLink.Split('!');
                    ws = inputPackage.Workbook.Worksheets[src[0]];
                }

                if (ws == null)
                {
                    Engine.Message("Non trovo il foglio " + clusters[i].Name + " nel file" +
                                   Environment.NewLine + inputFile);
                    continue;
                }

                // InfoStand groups take their points from the sheet found above. Every other type
                // goes to ReadCategory, which looks its sheets up by group name on its own, so the
                // link fallback does not reach it.
                if (clusters[i].Type == DataSetType.InfoStand)
                {
                    clusters[i].Point = ReadInfoStand(ws, inputPackage.File);
                    continue;
                }

                ReadCategory(inputPackage, clusters[i]);
            }

            return clusters;
        }

        /// <summary>
        /// Opens inputFile and checks, in order, that: the file opens as a package, a DataSet sheet
        /// exists, DataSet reaches row FIRSTROW - 1, the workbook has more than one sheet, and the
        /// sheet at index 2 also reaches that row. The first failing check sets Error and returns
        /// false. On true, both out values are ready and the caller works on the opened package and
        /// saves it itself.
        /// </summary>
        private static bool IsValid(string inputFile, out ExcelPackage inputPackage, out ExcelWorksheet DataSet)
        {
            // Assigned first so the out parameter has a value on every early return.
            DataSet = null;

            inputPackage = GetExcelPackage(inputFile);
            if (inputPackage == null)
            {
                // Replaces any more specific message GetExcelPackage may have stored, such as a
                // missing file or a file in use.
                Error = "Il file " + Environment.NewLine +
                        inputFile + Environment.NewLine +
                        "non e' un file valido";
                return false;
            }

            try
            {
                // Any exception while looking up the sheet is turned into a message with advice
                // about repeated links in the link columns, instead of leaving the method.
                DataSet = inputPackage.Workbook.Worksheets["DataSet"];
            }
            catch (Exception e)
            {
                Error = "Error reading " + inputPackage.File.FullName + Environment.NewLine +
                        e.Message +
                        Environment.NewLine + "Probabilmente vi e' un foglio di lavoro con link ripetuti nelle colonne Collegamento." +
                        Environment.NewLine + "Rimuovere eventuali HyperLink mantenendo l'indirizzo come semplice stringa.";
                return false;
            }

            if (DataSet == null)
            {
                Error = inputPackage.File.FullName + " non e' un valido BelneTec file";
                return false;
            }

            if (DataSet.Dimension.End.Row < FIRSTROW - 1)
            {
                Error = inputPackage.File.FullName + " non e' un valido BelneTec file";
                return false;
            }

            // A workbook holding DataSet alone counts as empty: at least one group sheet must
            // follow it.
            if (inputPackage.Workbook.Worksheets.Count < 2)
            {
                Error = inputPackage.File.FullName + " e' un BelneTec file vuoto";
                return false;
            }

            // The sheet at index 2 is the one SaveCluster renames for the first group, so it must
            // exist with its header rows.
            if (inputPackage.Workbook.Worksheets[2].Dimension.End.Row < FIRSTROW - 1)
            {
                Error = inputPackage.File.FullName + " non e' un valido BelneTec file";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves without letting an exception escape. On failure, Error gets the exception message,
        /// the inner message when there is one, and a closing hint that another application
        /// probably has the file open. Callers learn of the failure only through Error.
        /// </summary>
        private static void TrySave(ExcelPackage package)
        {
            try
            {
                package.Save();
            }
            catch (Exception e)
            {
                Error = e.Message;
                if (e.InnerException != null)
                {
                    Error += Environment.NewLine + e.InnerException.Message;
                }

                Error += Environment.NewLine + "Probabilmente il file e' aperto da un'altra applicazione";
            }
        }

        /// <summary>
        /// Builds a new workbook in the folder of the scene manager file, named after the current
        /// scene id with an .xlsx extension. It holds a DataSet sheet and one group sheet, both
        /// copied from Template.xlsx under StreamingAssets/DataTable, and the group's points are
        /// written in first. The file is then saved and reopened by SaveCluster to add the DataSet
        /// row and the category sheet. Finally the current scene's XML gets an Option element
        /// pointing at the table, and the scene is saved.
        /// </summary>
        public static void CreateDataTable(Cluster cluster)
        {
            Error = "";
            IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();
            string table = Path.Combine(Path.GetDirectoryName(IVE_Main.IveSceneManager), scene.id + ".xlsx");
            ExcelPackage template = GetExcelPackage(Path.Combine(Application.dataPath, "StreamingAssets",
                "DataTable", "Template.xlsx"));

            using (ExcelPackage document = new ExcelPackage())
            {
                // costruisce il riferimento al dataset
                document.Workbook.Worksheets.Add("DataSet",
                    template.Workbook.Worksheets["DataSet"]);

                // scrive le info stand su un foglio di lavoro
                ExcelWorksheet worksheet = document.Workbook.Worksheets.Add(cluster.Name,
                    template.Workbook.Worksheets[cluster.Type.ToString()]);

                int index = 0;
                foreach (StandPoint s in cluster.Point)
                {
                    WriteInfoStand(worksheet, index, s);
                    index++;
                }

                // The file must exist on disk before SaveCluster runs, because SaveCluster reopens
                // it by path through IsValid rather than using this in-memory package.
                FileInfo file = new FileInfo(table);
                document.SaveAs(file);
            }

            // Index 0 with the group sheet already present skips the append branch. SaveCluster
            // therefore writes DataSet row 4, adds the CT sheet because addCategory is true, and
            // writes chart settings for chart types; for an InfoStand group it writes the points a
            // second time.
            SaveCluster(table, 0, cluster, true);

            Option opt = new Option();
            opt.DataTable = table;
            opt.Light.active = true;
            opt.Light.intensity = 0.2f;
            // The light's yaw follows the camera. eulerAngles.y lies in [0, 360), so adding 20 and
            // taking % 360 wraps it: a yaw of 350 gives 370 % 360 = 10. Pitch is fixed at -3.
            opt.Light.rotation =
                new Vector3(-3, (Camera.main.transform.rotation.eulerAngles.y + 20) % 360, 0);

            // Only one chart element is kept: an existing one is removed before the new option
            // element is added.
            var doc = IVE_Main.manager.GetCurrentSceneElement();
            if (doc.Element("chart") != null)
            {
                doc.Element("chart").Remove();
            }

            // The new element goes right after environment when that element exists; otherwise it
            // becomes the first child of the scene element.
            var el = doc.Element("environment");
            if (el != null)
            {
                el.AddAfterSelf(opt.GetElement());
            }
            else
            {
                doc.AddFirst(opt.GetElement());
            }

            IVE_Main.manager.Save();
        }

        /// <summary>
        /// Renames the sheet called source to destination, and renames its " CT" and " GR"
        /// companions the same way when they exist, then saves at once. Nothing happens when the
        /// file is invalid (Error set) or the source sheet is absent (Error left empty).
        /// </summary>
        public static void ChangeSheetName(string inputFile, string source, string destination)
        {
            Error = "";
            ExcelPackage inputPackage;
            ExcelWorksheet DataSet;
            if (!IsValid(inputFile, out inputPackage, out DataSet)) return;

            // ottiene il worksheet da cambiare
            ExcelWorksheet sourceWs = inputPackage.Workbook.Worksheets[source];
            if (sourceWs == null) return;

            try
            {
                // cambia il nome al worksheet sorgente
                sourceWs.Name = destination;

                ExcelWorksheet sourceCT = inputPackage.Workbook.Worksheets[source + " CT"];
                if (sourceCT != null)
                {
                    sourceCT.Name = destination + " CT";
                }

                ExcelWorksheet sourceGR = inputPackage.Workbook.Worksheets[source + " GR"];
                if (sourceGR != null)
                {
                    sourceGR.Name = destination + " GR";
                }

                // Saved directly rather than through TrySave, so a failure here fills Error from
                // the catch below, without the hint about the file being open elsewhere.
                inputPackage.Save();
            }
            catch (Exception e)
            {
                Error = e.Message;
                if (e.InnerException != null)
                {
                    Error += Environment.NewLine + e.InnerException.Message;
                }
            }
        }

        /// <summary>
        /// Adds a "&lt;name&gt; CT" sheet copied from the template's Category sheet for Graph, Pie
        /// and Bar groups; InfoStand and any other type add nothing. The template is reopened from
        /// StreamingAssets on each call, and the caller must save excel for the sheet to reach
        /// disk.
        /// </summary>
        public static void AddCategorySheet(ExcelPackage excel, Cluster cluster)
        {
            ExcelPackage template = GetExcelPackage(Path.Combine(Application.dataPath, "StreamingAssets",
                "DataTable", "Template.xlsx"));
            switch (cluster.Type)
            {
                case DataSetType.Graph:
                    excel.Workbook.Worksheets.Add(cluster.Name + " CT", template.Workbook.Worksheets["Category"]);
                    break;
                case DataSetType.Pie:
                    excel.Workbook.Worksheets.Add(cluster.Name + " CT", template.Workbook.Worksheets["Category"]);
                    break;
                case DataSetType.Bar:
                    excel.Workbook.Worksheets.Add(cluster.Name + " CT", template.Workbook.Worksheets["Category"]);
                    break;
            }
        }

        /// <summary>
        /// Rimuove un DataSet del cluster
        /// </summary>
        public static void RemoveCluster(string inputFile, Cluster cluster)
        {
            Error = "";
            ExcelPackage inputPackage;
            ExcelWorksheet DataSet;
            if (!IsValid(inputFile, out inputPackage, out DataSet)) return;

            // ottiene l'indice della riga da rimuovere
            int rowToDelete = -1;
            // The row removed is the first one from FIRSTROW whose first cell equals the group
            // name, compared in upper case. With no match the method returns without saving, and
            // Error stays empty.
            int rows = DataSet.Dimension.End.Row;
            for (int i = FIRSTROW; i <= rows; i++)
            {
                object o = DataSet.Cells[i, 1].Value;
                if (o == null) continue;
                if (o.ToString().ToUpper() != cluster.Name.ToUpper()) continue;
                rowToDelete = i;
                break;
            }

            // rimuove il cluster dal DataSet
            if (rowToDelete < 0) return;
            // The last argument shifts later rows up, so every group below moves up one row and
            // its DataSet index drops by one, keeping the list free of gaps.
            DataSet.DeleteRow(rowToDelete, 1, true);

            // rimuove il foglio di lavoro del cluster, while another group's sheet stays beside
            // DataSet; the group's own " CT" and " GR" sheets don't count
            if (DataSet.Workbook.Worksheets.Count - (DataSet.Workbook.Worksheets[cluster.Name + " CT"] != null ? 1 : 0)
                - (DataSet.Workbook.Worksheets[cluster.Name + " GR"] != null ? 1 : 0) > 2)
            {
                // è elimato il foglio
                DataSet.Workbook.Worksheets.Delete(cluster.Name);
                // Worked case for the count test above: sheets DataSet, A, A CT and B give 4 - 1 -
                // 0 = 3 > 2, so A and its companions are deleted. With only DataSet, A and A CT
                // the result is 2, so A is kept but emptied.
                if (DataSet.Workbook.Worksheets[cluster.Name + " CT"] != null)
                {
                    DataSet.Workbook.Worksheets.Delete(cluster.Name + " CT");
                }

                if (DataSet.Workbook.Worksheets[cluster.Name + " GR"] != null)
                {
                    DataSet.Workbook.Worksheets.Delete(cluster.Name + " GR");
                }
            }
            else
            {
                // viene cancellato il suo contenuto il foglio
                ExcelWorksheet worksheet = DataSet.Workbook.Worksheets[cluster.Name];
                // The last group sheet is kept because IsValid needs a sheet after DataSet with
                // its header rows. Its rows from FIRSTROW down are removed, and it is renamed
                // Cluster, ready for SaveCluster to rename it when a new group takes index 0. Its
                // CT and GR sheets stay in this branch.
                rows = worksheet.Dimension.End.Row;
                worksheet.DeleteRow(FIRSTROW, rows, true);
                worksheet.Name = "Cluster";
            }

            TrySave(inputPackage);
        }

        /// <summary>
        /// Writes one group into the workbook, its DataSet row at index + FIRSTROW and its sheet
        /// content, then saves once. A non-negative index overwrites that row and the existing
        /// sheet named after the group. A negative index appends a new group and fails with Error
        /// if a sheet of that name already exists.
        /// </summary>
        public static void SaveCluster(string inputFile, int index, Cluster cluster, bool addCategory = false)
        {
            Error = "";
            ExcelPackage inputPackage;
            ExcelWorksheet DataSet;
            if (!IsValid(inputFile, out inputPackage, out DataSet)) return;

            // ottiene il foglio di lavoro
            ExcelWorksheet worksheet = inputPackage.Workbook.Worksheets[cluster.Name];

            //se va aggiunto un nuovo dataset
            if (index < 0)
            {
                // Append case: the new index is the first row whose name cell is empty. Names in
                // rows 4 and 5 with row 6 empty give index 2. When every row from 4 to End.Row is
                // filled, index is End.Row + 1 - FIRSTROW, the row just below.
                int rows = DataSet.Dimension.End.Row;
                for (int i = FIRSTROW; i <= rows; i++)
                {
                    object o = DataSet.Cells[i, 1].Value;
                    if (o == null || o.ToString().Length == 0)
                    {
                        index = i - FIRSTROW;
                        break;
                    }
                }

                if (index < 0)
                {
                    index = rows + 1 - FIRSTROW;
                }

                if (worksheet != null)
                {
                    Error = "Il file " + Environment.NewLine +
                            inputPackage.File.FullName + Environment.NewLine +
                            "contiene gia' un foglio di nome " + cluster.Name;
                    return;
                }

                // Index 0 means the first DataSet row is empty. The sheet at index 2, such as the
                // placeholder RemoveCluster leaves as Cluster, is then renamed for the group
                // instead of adding a new sheet.
                if (index == 0)
                {
                    worksheet = DataSet.Workbook.Worksheets[2];
                    worksheet.Name = cluster.Name;
                }
                else
                {
                    ExcelPackage template = GetExcelPackage(Path.Combine(Application.dataPath, "StreamingAssets",
                        "DataTable", "Template.xlsx"));
                    // Other indexes get a fresh sheet copied from the template sheet named after
                    // the type, such as Bar. Its rows from FIRSTROW down are removed so only the
                    // header rows remain.
                    worksheet =
                        DataSet.Workbook.Worksheets.Add(cluster.Name, template.Workbook.Worksheets[cluster.Type.ToString()]);
                    rows = worksheet.Dimension.End.Row;
                    worksheet.DeleteRow(FIRSTROW, rows);
                }
            }

            // Must run before the switch, so that the CT lookup below finds the new sheet and
            // fills it.
            if (addCategory)
            {
                AddCategorySheet(inputPackage, cluster);
            }

            // scrive i parametri nel foglio di lavoro
            switch (cluster.Type)
            {
                // Points are written by list position: point i goes to row i + FIRSTROW.
                case DataSetType.InfoStand:
                    for (int i = 0; i < cluster.Point.Count; i++)
                    {
                        WriteInfoStand(worksheet, i, cluster.Point[i]);
                    }

                    break;

                case DataSetType.Graph:
                case DataSetType.Bar:
                case DataSetType.Pie:
                    // Settings are written only when the group sheet exists; with index >= 0 and
                    // no sheet of that name, worksheet is null.
                    if (worksheet != null)
                        WriteChart(worksheet, cluster);
                    // The CT sheet is emptied from FIRSTROW to its last row (End.Row 10 deletes 10
                    // - 4 + 1 = 7 rows) and then refilled. LegendCategories and IveLabelCategories
                    // are paired by position, as ReadCategory builds them, so IveLabelCategories
                    // needs at least as many entries.
                    ExcelWorksheet worksheetCT = DataSet.Workbook.Worksheets[cluster.Name + " CT"];
                    if (worksheetCT != null)
                    {
                        int rows = worksheetCT.Dimension.End.Row;
                        worksheetCT.DeleteRow(FIRSTROW, rows - FIRSTROW + 1, true);
                        for (int i = 0; i < cluster.LegendCategories.Count; i++)
                        {
                            WriteCategory(worksheetCT, i, cluster.LegendCategories[i], cluster.IveLabelCategories[i]);
                        }
                    }

                    // The GR sheet, when present, is only emptied from FIRSTROW down; nothing is
                    // written back to it here.
                    ExcelWorksheet worksheetGR = DataSet.Workbook.Worksheets[cluster.Name + " GR"];
                    if (worksheetGR != null)
                    {
                        int rows = worksheetGR.Dimension.End.Row;
                        worksheetGR.DeleteRow(FIRSTROW, rows - FIRSTROW + 1, true);
                    }

                    break;
            }

            // The DataSet row is written last, and a single TrySave stores every change made by
            // this call together.
            WriteDataset(DataSet, index, cluster);
            TrySave(inputPackage);
        }

        /// <summary>
        /// Overwrites the point row at index + FIRSTROW in the named sheet and saves. An absent
        /// sheet returns silently with Error empty.
        /// </summary>
        public static void SaveInfoStand(string inputFile, string sheetName, int index, StandPoint point)
        {
            Error = "";
            ExcelPackage inputPackage;
            ExcelWorksheet DataSet;
            if (!IsValid(inputFile, out inputPackage, out DataSet)) return;

            ExcelWorksheet worksheet = inputPackage.Workbook.Worksheets[sheetName];
            if (worksheet == null) return;

            WriteInfoStand(worksheet, index, point);

            TrySave(inputPackage);
        }

        /// <summary>
        /// Writes the points to successive rows from FIRSTROW in list order, then saves once.
        /// </summary>
        public static void SaveAllInfoStand(string inputFile, string sheetName, List<StandPoint> points)
        {
            Error = "";
            ExcelPackage inputPackage;
            ExcelWorksheet DataSet;
            if (!IsValid(inputFile, out inputPackage, out DataSet)) return;

            ExcelWorksheet worksheet = inputPackage.Workbook.Worksheets[sheetName];
            if (worksheet == null) return;
            int index = 0;
            foreach (StandPoint point in points)
            {
                WriteInfoStand(worksheet, index, point);
                index++;
            }

            TrySave(inputPackage);
        }

        /// <summary>
        /// Deletes the point row at index + FIRSTROW (index 2 is row 6) and shifts later rows up,
        /// so each later point's index drops by one after the save.
        /// </summary>
        public static void RemoveInfoStand(string inputFile, string sheetName, int index)
        {
            Error = "";
            ExcelPackage inputPackage;
            ExcelWorksheet DataSet;
            if (!IsValid(inputFile, out inputPackage, out DataSet)) return;

            ExcelWorksheet worksheet = inputPackage.Workbook.Worksheets[sheetName];
            if (worksheet == null) return;

            int wsIndex = index + FIRSTROW;

            // rimuove la riga dal foglio di lavoro
            worksheet.DeleteRow(wsIndex, 1, true);

            TrySave(inputPackage);
        }

        /// <summary>
        /// Column layout of a DataSet row, which ReadDataSet reads back in the same order: 1 name,
        /// 2 title, 3 type, 4 max, 5 min, 6 accuracy, 7 percentage, 8 relative, 9 to 27 font, 28 to
        /// 30 position, 31 to 33 rotation, 34 scale, 35 step, 36 eccentricity, 37 link, 38 row
        /// step. Inserting a field means shifting both methods.
        /// </summary>
        public static void WriteDataset(ExcelWorksheet DataSet, int index, Cluster cluster)
        {
            int row = index + FIRSTROW;
            int col = 1;
            DataSet.Cells[row, col].Value = cluster.Name;
            col++;
            DataSet.Cells[row, col].Value = cluster.Title;
            col++;
            DataSet.Cells[row, col].Value = cluster.Type.ToString();
            col++;
            DataSet.Cells[row, col].Value = cluster.StandFormat.MaxValue;
            col++;
            DataSet.Cells[row, col].Value = cluster.StandFormat.MinValue;
            col++;
            DataSet.Cells[row, col].Value = cluster.StandFormat.Accuracy;
            col++;
            // Booleans are stored as the text True or False, which CellBool parses back with
            // bool.TryParse.
            DataSet.Cells[row, col].Value = cluster.StandFormat.Percentage.ToString();
            col++;
            DataSet.Cells[row, col].Value = cluster.StandFormat.Relative.ToString();
            col++;
            // WriteFont returns the last column it used, so the increment after it moves on to the
            // next free column.
            col = WriteFont(DataSet, cluster.Font, row, col);
            col++;
            DataSet.Cells[row, col].Value = cluster.Position.x;
            col++;
            DataSet.Cells[row, col].Value = cluster.Position.y;
            col++;
            DataSet.Cells[row, col].Value = cluster.Position.z;
            col++;
            DataSet.Cells[row, col].Value = cluster.Rotation.x;
            col++;
            DataSet.Cells[row, col].Value = cluster.Rotation.y;
            col++;
            DataSet.Cells[row, col].Value = cluster.Rotation.z;
            col++;
            DataSet.Cells[row, col].Value = cluster.Scale;
            col++;
            DataSet.Cells[row, col].Value = cluster.StandFormat.Step;
            col++;
            DataSet.Cells[row, col].Value = cluster.StandFormat.Eccentricity;
            col++;
            DataSet.Cells[row, col].Value = cluster.FromLink();

            col++;
            DataSet.Cells[row, col].Value = cluster.RowStep;
        }

        /// <summary>
        /// Point row layout, mirrored by ReadInfoStand: 1 title, 2 sub-type pair, 3 score, 4 to 6
        /// colour as cell fill, 7 to 25 font, 26 to 28 offset, 29 link.
        /// </summary>
        private static void WriteInfoStand(ExcelWorksheet worksheet, int index, StandPoint point)
        {
            int row = index + FIRSTROW;
            int col = 1;

            worksheet.Cells[row, col].Value = point.Title;
            col++;

            // A set sub-type is stored as its two indexes formatted with F0, so cluster 2 and
            // point 5 give (2, 5). An unset one clears the cell, which CellSubType reads back as
            // -1, -1.
            if (point.SubType.Is())
            {
                worksheet.Cells[row, col].Value = new Vector2(
                    point.SubType.clusterIndex,
                    point.SubType.pointIndex).ToString("F0");
            }
            else
            {
                worksheet.Cells[row, col].Value = null;
            }

            col++;

            worksheet.Cells[row, col].Value = point.Score;
            col++;

            // The colour is kept as the solid fill of three cells with full alpha, and no values
            // are written here. Unless those cells already hold numbers, CellColor takes the
            // colour from the fill. A channel of 0.5 gives RoundToInt(127.5) = 128.
            var cellColor = worksheet.Cells[row, col, row, col + 2];
            cellColor.Style.Fill.PatternType = ExcelFillStyle.Solid;
            cellColor.Style.Fill.BackgroundColor
                .SetColor(255, Mathf.RoundToInt(point.Color.r * 255)
                    , Mathf.RoundToInt(point.Color.g * 255)
                    , Mathf.RoundToInt(point.Color.b * 255));
            col += 3;
            col = WriteFont(worksheet, point.Font, row, col);
            col++;
            worksheet.Cells[row, col].Value = point.Offset.x;
            col++;
            worksheet.Cells[row, col].Value = point.Offset.y;
            col++;
            worksheet.Cells[row, col].Value = point.Offset.z;
            col++;
            worksheet.Cells[row, col].Value = point.FromLink();
        }

        /// <summary>
        /// Writes all chart settings on row FIRSTROW of the group sheet in fixed blocks. Legend is
        /// columns 1 to 19, IveLabel 20 to 56, ItemLabel 57 to 84, axis colours and mark thickness
        /// 85 to 95, vertical axis 96 to 106, horizontal axis 107 to 117, and the type block starts
        /// at 118. Every field is written whatever the mode. ReadCategory jumps to the anchors S,
        /// BD, CF, DB and DM (19, 56, 84, 106, 117), so a block can change width only if those
        /// anchors move with it.
        /// </summary>
        private static void WriteChart(ExcelWorksheet worksheet, Cluster cluster)
        {
            int row = FIRSTROW;
            int col = 1;

            worksheet.Cells[row, col].Value = cluster.Legend.Show;
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.Mode;
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.Title;
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.DateFormat;
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.ShowValue;
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.ShowPercentage;
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.WorldPos;
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.LookAtCamera;
            col++;

            // Floats are stored as text with at most three decimals, so 18.12345 gives 18.123 and
            // 5.0 gives 5; CellFloat parses them back.
            worksheet.Cells[row, col].Value = cluster.Legend.MainHorizontalSpacing.ToString("0.###");
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.LegendHorizontalSpacing.ToString("0.###");
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.LegendVerticalSpacing.ToString("0.###");
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.Scale;
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.ScreenPosition.x.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.ScreenPosition.y.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.ScreenPosition.z.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.OffsetPosition.x.ToString("0.###");
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.OffsetPosition.y.ToString("0.###");
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.OffsetPosition.z.ToString("0.###");
            col++;

            worksheet.Cells[row, col].Value = cluster.Legend.FontDecrease;
            col++;

            // LABEL
            worksheet.Cells[row, col].Value = cluster.IveLabel.Show;
            col++;

            worksheet.Cells[row, col].Value = cluster.IveLabel.Mode;
            col++;

            worksheet.Cells[row, col].Value = cluster.IveLabel.LineThickness.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = cluster.IveLabel.PointSize.ToString("0.###"); ;
            col++;

            // The five ShowElement flags fill five consecutive columns, 24 to 28.
            for (int i = 0; i < 5; i++)
            {
                worksheet.Cells[row, col + i].Value = cluster.IveLabel.ShowElement[i];
            }

            col += 5;

            worksheet.Cells[row, col].Value = cluster.IveLabel.WrapLabel;
            col++;

            worksheet.Cells[row, col].Value = cluster.IveLabel.Prefix;
            col++;

            worksheet.Cells[row, col].Value = cluster.IveLabel.Interfix;
            col++;

            worksheet.Cells[row, col].Value = cluster.IveLabel.Suffix;
            col++;

            worksheet.Cells[row, col].Value = cluster.IveLabel.ValueFormat;
            col++;

            worksheet.Cells[row, col].Value = cluster.IveLabel.DateFormat;
            col++;

            worksheet.Cells[row, col].Value = cluster.IveLabel.AddValue;
            col++;

            worksheet.Cells[row, col].Value = cluster.IveLabel.AddPercentage;
            col++;

            worksheet.Cells[row, col].Value = cluster.IveLabel.AddDate;
            col++;

            col = WriteFont(worksheet, cluster.IveLabel.Font, row, col);
            col++;

            worksheet.Cells[row, col].Value = cluster.ItemLabel.Show;
            col++;

            worksheet.Cells[row, col].Value = cluster.ItemLabel.Mode;
            col++;

            worksheet.Cells[row, col].Value = cluster.ItemLabel.Alignment;
            col++;

            worksheet.Cells[row, col].Value = cluster.ItemLabel.Seperation.ToString("0.###");
            col++;

            worksheet.Cells[row, col].Value = cluster.ItemLabel.Breadth.ToString("0.###");
            col++;
            worksheet.Cells[row, col].Value = cluster.ItemLabel.Depth.ToString("0.###");
            col++;
            worksheet.Cells[row, col].Value = cluster.ItemLabel.Prefix;
            col++;
            worksheet.Cells[row, col].Value = cluster.ItemLabel.Suffix;
            col++;
            worksheet.Cells[row, col].Value = cluster.ItemLabel.Format;
            col++;

            col = WriteFont(worksheet, cluster.ItemLabel.Font, row, col);
            col++;

            // Axis text colour is a three-cell fill with full alpha in columns 85 to 87.
            var cellColor = worksheet.Cells[row, col, row, col + 2];
            cellColor.Style.Fill.PatternType = ExcelFillStyle.Solid;
            cellColor.Style.Fill.BackgroundColor
                .SetColor(255, Mathf.RoundToInt(cluster.CommonAxis.TextColor.r * 255)
                    , Mathf.RoundToInt(cluster.CommonAxis.TextColor.g * 255)
                    , Mathf.RoundToInt(cluster.CommonAxis.TextColor.b * 255));
            col += 3;
            // The shadow spans four cells, and its alpha goes into the fill's alpha byte because
            // no alpha value is written; an alpha of 0.5 stores 128. CellFullColor recovers it
            // from there.
            var cellLColor = worksheet.Cells[row, col, row, col + 3];
            cellLColor.Style.Fill.PatternType = ExcelFillStyle.Solid;
            cellLColor.Style.Fill.BackgroundColor
                .SetColor(Mathf.RoundToInt(cluster.CommonAxis.ShadowColor.a * 255),
                    Mathf.RoundToInt(cluster.CommonAxis.ShadowColor.r * 255)
                    , Mathf.RoundToInt(cluster.CommonAxis.ShadowColor.g * 255)
                    , Mathf.RoundToInt(cluster.CommonAxis.ShadowColor.b * 255));
            col += 4;
            // Line colour is a three-cell fill in columns 92 to 94, followed by mark thickness in
            // 95.
            var cellLintColor = worksheet.Cells[row, col, row, col + 2];
            cellLintColor.Style.Fill.PatternType = ExcelFillStyle.Solid;
            cellLintColor.Style.Fill.BackgroundColor
                .SetColor(255, Mathf.RoundToInt(cluster.CommonAxis.LineColor.r * 255)
                    , Mathf.RoundToInt(cluster.CommonAxis.LineColor.g * 255)
                    , Mathf.RoundToInt(cluster.CommonAxis.LineColor.b * 255));
            col += 3;
            worksheet.Cells[row, col].Value = cluster.CommonAxis.MarkThickness.ToString("0.###");
            col++;

            worksheet.Cells[row, col].Value = cluster.Vertical.Show;
            col++;
            worksheet.Cells[row, col].Value = cluster.Vertical.Mode;
            col++;
            worksheet.Cells[row, col].Value = cluster.Vertical.WithEdges;
            col++;

            worksheet.Cells[row, col].Value = cluster.Vertical.MarkLength.ToString("0.###"); ;
            col++;
            worksheet.Cells[row, col].Value = cluster.Vertical.TextPrefix;
            col++;
            worksheet.Cells[row, col].Value = cluster.Vertical.TextSuffix;
            col++;

            worksheet.Cells[row, col].Value = cluster.Vertical.TextDepth.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = cluster.Vertical.TextSeperation;
            col++;

            worksheet.Cells[row, col].Value = cluster.Vertical.FractionDigits;
            col++;

            worksheet.Cells[row, col].Value = cluster.Vertical.FontSize;
            col++;

            worksheet.Cells[row, col].Value = cluster.Vertical.Alignment;
            col++;

            worksheet.Cells[row, col].Value = cluster.Horizontal.Show;
            col++;

            worksheet.Cells[row, col].Value = cluster.Horizontal.Mode;
            col++;

            worksheet.Cells[row, col].Value = cluster.Horizontal.WithEdges;
            col++;

            worksheet.Cells[row, col].Value = cluster.Horizontal.MarkLength.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = cluster.Horizontal.TextPrefix;
            col++;

            worksheet.Cells[row, col].Value = cluster.Horizontal.TextSuffix;
            col++;

            worksheet.Cells[row, col].Value = cluster.Horizontal.TextDepth.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = cluster.Horizontal.TextSeperation;
            col++;

            worksheet.Cells[row, col].Value = cluster.Horizontal.FractionDigits;
            col++;

            worksheet.Cells[row, col].Value = cluster.Horizontal.FontSize;
            col++;

            // The horizontal block ends here without an increment, so each type case increments
            // first and its first field lands in column 118.
            worksheet.Cells[row, col].Value = cluster.Horizontal.Alignment;

            switch (cluster.Type)
            {
                case DataSetType.Graph:
                    col++;
                    worksheet.Cells[row, col].Value = cluster.GraphSetting.Mode;
                    col++;
                    worksheet.Cells[row, col].Value = cluster.GraphSetting.Type;
                    col++;
                    worksheet.Cells[row, col].Value = cluster.GraphSetting.IsCurve;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.GraphSetting.LineThickness.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.GraphSetting.PointSize.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.GraphSetting.Depth.ToString("0.###"); ;
                    break;

                case DataSetType.Bar:
                    col++;
                    worksheet.Cells[row, col].Value = cluster.BarSetting.Mode;
                    col++;
                    worksheet.Cells[row, col].Value = cluster.BarSetting.Type;
                    col++;
                    worksheet.Cells[row, col].Value = cluster.BarSetting.ShowGroupLabels;
                    col++;
                    worksheet.Cells[row, col].Value = cluster.BarSetting.ShowCategoryLabels;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.BarSetting.Height.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.BarSetting.AxisSeperation.Breadth.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.BarSetting.AxisSeperation.Depth.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.BarSetting.BarSeperation.Breadth.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.BarSetting.BarSeperation.Depth.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.BarSetting.GroupSeperation.Breadth.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.BarSetting.GroupSeperation.Depth.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.BarSetting.BarSize.Breadth.ToString("0.###");
                    col++;

                    worksheet.Cells[row, col].Value = cluster.BarSetting.BarSize.Depth.ToString("0.###");
                    break;

                case DataSetType.Pie:
                    col++;
                    worksheet.Cells[row, col].Value = cluster.PieSetting.Mode;
                    col++;
                    worksheet.Cells[row, col].Value = cluster.PieSetting.Type;
                    col++;
                    worksheet.Cells[row, col].Value = cluster.PieSetting.StartAngle.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.PieSetting.Radius.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.PieSetting.TorusRadius.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.PieSetting.Extrusion.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.PieSetting.OuterDepth.ToString("0.###"); ;
                    col++;

                    worksheet.Cells[row, col].Value = cluster.PieSetting.InnerDepth.ToString("0.###");
                    break;
            }
        }

        /// <summary>
        /// Category row layout on the CT sheet: 1 header, 2 abscissa, 3 show, 4 overall, 5 filter
        /// operator, 6 filter value, 7 label, 8 to 10 colour fill, 11 to 19 the three point
        /// offsets, 20 and 21 the two line lengths, 22 to 24 text offset. ReadCategory steps over
        /// columns 20 and 21.
        /// </summary>
        private static void WriteCategory(ExcelWorksheet worksheet, int index, Category category, IveLabelCategory label)
        {
            int row = index + FIRSTROW;
            int col = 1;
            worksheet.Cells[row, col].Value = category.Header;
            col++;
            worksheet.Cells[row, col].Value = category.abscissa;
            col++;
            worksheet.Cells[row, col].Value = category.show;
            col++;
            worksheet.Cells[row, col].Value = category.overall;
            col++;
            worksheet.Cells[row, col].Value = category.filterOperator;
            col++;
            worksheet.Cells[row, col].Value = category.filterValue;
            col++;
            worksheet.Cells[row, col].Value = category.Label;
            col++;
            var cellColor = worksheet.Cells[row, col, row, col + 2];
            cellColor.Style.Fill.PatternType = ExcelFillStyle.Solid;
            cellColor.Style.Fill.BackgroundColor
                .SetColor(255, Mathf.RoundToInt(category.color.r * 255)
                    , Mathf.RoundToInt(category.color.g * 255)
                    , Mathf.RoundToInt(category.color.b * 255));
            col += 3;

            worksheet.Cells[row, col].Value = label.Point1Offset.x.ToString("0.###"); ;
            col++;
            worksheet.Cells[row, col].Value = label.Point1Offset.y.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.Point1Offset.z.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.Point2Offset.x.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.Point2Offset.y.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.Point2Offset.z.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.Point3Offset.x.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.Point3Offset.y.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.Point3Offset.z.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.LineLenght2.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.LineLenght3.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.TextOffset.x.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.TextOffset.y.ToString("0.###"); ;
            col++;

            worksheet.Cells[row, col].Value = label.TextOffset.z.ToString("0.###");
        }

        /// <summary>
        /// Writes one font as 19 cells starting at col and returns col + 18, the last column used.
        /// The cells hold size, style codes, spacing, four gradient-or-colour cells, outline on,
        /// outline colour (three cells), outline alpha, thickness, underlay on, underlay colour
        /// (three cells), underlay alpha and softness. ReadFont consumes the same 19 cells.
        /// </summary>
        private static int WriteFont(ExcelWorksheet worksheet, Font font,
            int row, int col)
        {
            // Size
            worksheet.Cells[row, col].Value = font.Size;
            col++;
            // Style
            worksheet.Cells[row, col].Value = FromFontStyle(font.Styles);
            // Style goes in as comma-joined codes from FromFontStyle. Spacing follows as two
            // rounded whole numbers, so character 3.6 and word -1.2 give (4, -1) and fractions do
            // not survive a round trip.
            col++;
            // Spacing
            worksheet.Cells[row, col].Value = new Vector2(
                Mathf.RoundToInt(font.CharacterSpacing),
                Mathf.RoundToInt(font.WordSpacing)).ToString("F0");
            col++;
            // Gradient
            if (font.GradientEnabled)
            {
                // With a gradient, the four corner colours are stored as #RRGGBB text without
                // alpha; CellGradient recognises this block by the leading #.
                worksheet.Cells[row, col].Value = "#" + ColorUtility.ToHtmlStringRGB(font.VertexGradient.topLeft);
                col++;
                worksheet.Cells[row, col].Value = "#" + ColorUtility.ToHtmlStringRGB(font.VertexGradient.topRight);
                col++;
                worksheet.Cells[row, col].Value = "#" + ColorUtility.ToHtmlStringRGB(font.VertexGradient.bottomLeft);
                col++;
                worksheet.Cells[row, col].Value = "#" + ColorUtility.ToHtmlStringRGB(font.VertexGradient.bottomRight);
            }
            else
            {
                // Without a gradient, the colour is clamped to 0..1 first, so r = 1.2 writes 255
                // rather than 306.
                NormalizeColor(ref font.Color);
                var cellColor = worksheet.Cells[row, col, row, col + 2];
                // Clearing the three cells removes any #RRGGBB text left by an earlier gradient,
                // which would otherwise make CellGradient read a gradient. It also leaves them
                // without values, so the colour is read from the fill.
                cellColor.Clear();
                cellColor.Style.Fill.PatternType = ExcelFillStyle.Solid;
                cellColor.Style.Fill.BackgroundColor
                    .SetColor(255, Mathf.RoundToInt(font.Color.r * 255)
                        , Mathf.RoundToInt(font.Color.g * 255)
                        , Mathf.RoundToInt(font.Color.b * 255));
                col += 3;
                // The fourth cell holds alpha as 0..255 (a = 0.5 gives 128), which CellFullColor
                // uses in place of the fill's alpha byte.
                worksheet.Cells[row, col].Value = Mathf.RoundToInt(font.Color.a * 255);
            }

            col++;
            //Ouyline
            worksheet.Cells[row, col].Value = font.OutlineOn;
            col++;
            NormalizeColor(ref font.OutlineColor);
            var cellOutlineColor = worksheet.Cells[row, col, row, col + 2];
            cellOutlineColor.Style.Fill.PatternType = ExcelFillStyle.Solid;
            cellOutlineColor.Style.Fill.BackgroundColor
                .SetColor(255, Mathf.RoundToInt(font.OutlineColor.r * 255)
                    , Mathf.RoundToInt(font.OutlineColor.g * 255)
                    , Mathf.RoundToInt(font.OutlineColor.b * 255));
            col += 3;
            worksheet.Cells[row, col].Value = Mathf.RoundToInt(font.OutlineColor.a * 255);

            col++;
            // Thickness and softness are written with the n2 format, two decimals, so 0.3333 gives
            // 0.33.
            worksheet.Cells[row, col].Value = font.OutlineThickness.ToString("n2");
            col++;
            //Underlay
            worksheet.Cells[row, col].Value = font.UnderlayOn;
            col++;
            NormalizeColor(ref font.UnderlayColor);
            var cellUnderlayColor = worksheet.Cells[row, col, row, col + 2];
            cellUnderlayColor.Style.Fill.PatternType = ExcelFillStyle.Solid;
            cellUnderlayColor.Style.Fill.BackgroundColor
                .SetColor(255, Mathf.RoundToInt(font.UnderlayColor.r * 255)
                    , Mathf.RoundToInt(font.UnderlayColor.g * 255)
                    , Mathf.RoundToInt(font.UnderlayColor.b * 255));
            col += 3;
            worksheet.Cells[row, col].Value = Mathf.RoundToInt(font.UnderlayColor.a * 255);

            col++;
            worksheet.Cells[row, col].Value = font.UnderlaySoftness.ToString("n2");

            return col;
        }

        /// <summary>
        /// Clamps each channel to 0..1 in place, so the byte conversions in WriteFont stay within 0
        /// to 255.
        /// </summary>
        private static void NormalizeColor (ref Color c)
        {
            c.a = Mathf.Clamp01(c.a);
            c.r = Mathf.Clamp01(c.r);
            c.g = Mathf.Clamp01(c.g);
            c.b = Mathf.Clamp01(c.b);
        }

        /// <summary>
        /// Builds one Cluster per DataSet row from FIRSTROW, skipping rows whose first cell is
        /// empty. Names are trimmed and upper-cased, so "sales " and "Sales" clash; the later row
        /// is reported through Engine.Message and skipped. Columns follow the WriteDataset layout.
        /// Empty cells fall back to defaults: type InfoStand, the maximum the new Cluster already
        /// holds, and scale and step 1.
        /// </summary>
        private static List<Cluster> ReadDataSet(ExcelWorksheet worksheet, string inputFile)
        {
            List<Cluster> clusters = new List<Cluster>();
            int rows = worksheet.Dimension.End.Row;
            for (int i = FIRSTROW; i <= rows; i++)
            {
                int col = 1;
                if (worksheet.Cells[i, col].Value == null)
                {
                    continue;
                }

                Cluster cluster = new Cluster(worksheet.Cells[i, col].Value.ToString().Trim().ToUpper());
                Cluster check = clusters.Find(x => x.Name == cluster.Name);
                if (check != null)
                {
                    Engine.Message("La riga " + i + " del foglio " + worksheet.Name + " del file" +
                                   Environment.NewLine + inputFile +
                                   Environment.NewLine + "risulta un duplicato del Gruppo " + cluster.Name +
                                   Environment.NewLine + "gia' indicato in righe precedenti.");
                    continue;
                }

                col++;
                cluster.Title = CellString(worksheet.Cells[i, col], "", true);
                col++;
                cluster.Type = CellType(worksheet.Cells[i, col], DataSetType.InfoStand);
                col++;
                cluster.StandFormat.MaxValue = CellFloat(worksheet.Cells[i, col],
                    cluster.StandFormat.MaxValue);
                col++;
                cluster.StandFormat.MinValue = CellFloat(worksheet.Cells[i, col], 0);
                col++;
                cluster.StandFormat.Accuracy = CellInt(worksheet.Cells[i, col], 0);
                col++;
                cluster.StandFormat.Percentage = CellBool(worksheet.Cells[i, col], false);
                col++;
                cluster.StandFormat.Relative = CellBool(worksheet.Cells[i, col], false);
                col++;
                col = ReadFont(worksheet, cluster.Font, i, col);
                col++;
                cluster.Position.x = CellFloat(worksheet.Cells[i, col], 0);
                col++;
                cluster.Position.y = CellFloat(worksheet.Cells[i, col], 0);
                col++;
                cluster.Position.z = CellFloat(worksheet.Cells[i, col], 0);
                col++;
                cluster.Rotation.x = CellFloat(worksheet.Cells[i, col], 0);
                col++;
                cluster.Rotation.y = CellFloat(worksheet.Cells[i, col], 0);
                col++;
                cluster.Rotation.z = CellFloat(worksheet.Cells[i, col], 0);
                col++;
                cluster.Scale = CellFloat(worksheet.Cells[i, col], 1);
                col++;
                cluster.StandFormat.Step = CellFloat(worksheet.Cells[i, col], 1);
                col++;
                cluster.StandFormat.Eccentricity = CellFloat(worksheet.Cells[i, col], 0);
                col++;

                // The link cell fills DataLink and HyperLink. A DataLink that is still relative is
                // made absolute against the folder of the workbook.
                CellLink(inputFile, worksheet.Cells[i, col], out cluster.DataLink, out cluster.HyperLink);
                if (cluster.DataLink != null)
                {
                    if (!cluster.DataLink.IsAbsoluteUri)
                    {
                        cluster.DataLink = new Uri(Path.Combine(Path.GetDirectoryName(inputFile), cluster.DataLink.ToString()));
                    }
                }
                col++;
                // Row step must be positive: an empty, zero, negative or unparsable cell becomes
                // 1.
                cluster.RowStep = CellInt(worksheet.Cells[i, col], 0);
                if (cluster.RowStep <= 0)
                    cluster.RowStep = 1;
                clusters.Add(cluster);
            }

            return clusters;
        }

        /// <summary>
        /// Reads point rows from FIRSTROW in the WriteInfoStand layout. It skips rows with an empty
        /// title and, without any message, any later row whose trimmed title repeats an earlier
        /// one. Score and offset keep their StandPoint values when the cell is empty, and a
        /// relative image link is resolved against the workbook's folder.
        /// </summary>
        private static List<StandPoint> ReadInfoStand(ExcelWorksheet worksheet, FileInfo file)
        {
            List<StandPoint> points = new List<StandPoint>();
            int rows = worksheet.Dimension.End.Row;
            for (int i = FIRSTROW; i <= rows; i++)
            {
                int col = 1;
                if (worksheet.Cells[i, col].Value == null)
                {
                    continue;
                }

                StandPoint point = new StandPoint {Title = worksheet.Cells[i, col].Value.ToString().Trim()};

                StandPoint check = points.Find(x => x.Title == point.Title);
                if (check != null)
                {
                    continue;
                }

                col++;
                CellSubType(worksheet.Cells[i, col], out point.SubType.clusterIndex,
                    out point.SubType.pointIndex);
                col++;
                if (worksheet.Cells[i, col].Value != null)
                {
                    // float.TryParse writes its out field even when it fails, so text that is not
                    // a number sets Score to 0 rather than leaving it unchanged. The offsets below
                    // behave the same way.
                    float.TryParse(worksheet.Cells[i, col].Value.ToString().Trim(), out point.Score);
                }

                col++;
                // CellColor reads columns 4 to 6, hence the step of three to reach the font at
                // column 7.
                point.Color = CellColor(worksheet.Cells[i, col]);
                col += 3;
                col = ReadFont(worksheet, point.Font, i, col);
                col++;
                if (worksheet.Cells[i, col].Value != null)
                {
                    float.TryParse(worksheet.Cells[i, col].Value.ToString().Trim(), out point.Offset.x);
                }

                col++;
                if (worksheet.Cells[i, col].Value != null)
                {
                    float.TryParse(worksheet.Cells[i, col].Value.ToString().Trim(), out point.Offset.y);
                }

                col++;
                if (worksheet.Cells[i, col].Value != null)
                {
                    float.TryParse(worksheet.Cells[i, col].Value.ToString().Trim(), out point.Offset.z);
                }

                col++;
                CellLink(file.FullName, worksheet.Cells[i, col], out point.ImageLink, out var hyperLink);
                if (point.ImageLink != null)
                {
                    if (!point.ImageLink.IsAbsoluteUri)
                    {
                        point.ImageLink = new Uri(Path.Combine(file.Directory.FullName, point.ImageLink.ToString()));
                    }
                }

                points.Add(point);
            }

            return points;
        }

        /// <summary>
        /// Fills a chart group from two sheets: settings from row FIRSTROW of the sheet named after
        /// the group, and categories from its " CT" sheet. If either is missing, it sets Error and
        /// returns with the cluster unchanged; Error is not reset on entry. The legend, label and
        /// axis blocks read their remaining fields only when their Mode is CUSTOM, otherwise
        /// keeping the values of the newly created objects.
        /// </summary>
        public static void ReadCategory(ExcelPackage package, Cluster cluster)
        {
            string sheetName = cluster.Name + " CT";
            var worksheetCT = package.Workbook.Worksheets[sheetName];
            if (worksheetCT == null)
            {
                Error = "Non trovo il foglio " + sheetName + " nel file " + package.File.FullName;
                return;
            }

            string sheetGrName = cluster.Name;
            var worksheetGR = package.Workbook.Worksheets[sheetGrName];
            if (worksheetGR == null)
            {
                Error = "Non trovo il foglio " + sheetGrName + " nel file " + package.File.FullName;
                return;
            }

            int row = FIRSTROW;
            // col starts at 0 because each field increments before reading, so Show comes from
            // column 1.
            int col = 0;
            cluster.Legend = new Legend();
            col++;
            cluster.Legend.Show = CellBool(worksheetGR.Cells[row, col], true);
            col++;
            cluster.Legend.Mode = CellMode(worksheetGR.Cells[row, col], SettingsMode.STANDARD);
            col++;
            cluster.Legend.Title = CellString(worksheetGR.Cells[row, col], "", true);
            if (cluster.Legend.Mode == SettingsMode.CUSTOM)
            {
                col++;
                cluster.Legend.DateFormat = CellString(worksheetGR.Cells[row, col],
                    "dd/MM/yyyy", true);
                col++;
                cluster.Legend.ShowValue = CellBool(worksheetGR.Cells[row, col], true);
                col++;

                cluster.Legend.ShowPercentage = CellBool(worksheetGR.Cells[row, col],
                    true);
                col++;

                cluster.Legend.WorldPos = CellBool(worksheetGR.Cells[row, col], true);
                col++;

                cluster.Legend.LookAtCamera = CellBool(worksheetGR.Cells[row, col], false);
                col++;

                cluster.Legend.MainHorizontalSpacing = CellFloat(worksheetGR.Cells[row, col],
                    18);
                col++;

                cluster.Legend.LegendHorizontalSpacing =
                    CellFloat(worksheetGR.Cells[row, col], 5);
                col++;
                cluster.Legend.LegendVerticalSpacing = CellFloat(worksheetGR.Cells[row, col],
                    5);
                col++;
                cluster.Legend.Scale = CellFloat(worksheetGR.Cells[row, col], 1);
                col++;

                // Screen position spans columns 13 to 15, hence the step of three; the default is
                // (960, 1000, 0).
                cluster.Legend.ScreenPosition =
                    CellVector3(worksheetGR.Cells[row, col], new Vector3(960, 1000, 0));
                col += 3;

                cluster.Legend.OffsetPosition =
                    CellVector3(worksheetGR.Cells[row, col], Vector3.zero);
                col += 3;

                cluster.Legend.FontDecrease =
                    CellFloat(worksheetGR.Cells[row, col], 1.2f);
            }

            // Jumps to column S (19) whatever legend mode was read, so the IveLabel block always
            // starts at column 20, where WriteChart puts it.
            col = ColumnNameToIndex("S");
            cluster.IveLabel = new IveLabel();
            // Size 10 is set before reading, so a STANDARD-mode label, which skips ReadFont, still
            // gets that size.
            cluster.IveLabel.Font.Size = 10;
            col++;
            cluster.IveLabel.Show = CellBool(worksheetGR.Cells[row, col], false);
            col++;
            cluster.IveLabel.Mode = CellMode(worksheetGR.Cells[row, col], SettingsMode.STANDARD);
            if (cluster.IveLabel.Mode == SettingsMode.CUSTOM)
            {
                col++;
                cluster.IveLabel.LineThickness = CellFloat(worksheetGR.Cells[row, col],
                    0.025f);
                col++;
                cluster.IveLabel.PointSize = CellFloat(worksheetGR.Cells[row, col],
                    0.1f);
                col++;
                for (int i = 0; i < 5; i++)
                {
                    cluster.IveLabel.ShowElement[i] = CellBool(worksheetGR.Cells[row, col + i],
                        true);
                }

                col += 5;
                cluster.IveLabel.WrapLabel = CellBool(worksheetGR.Cells[row, col], false);
                col++;
                cluster.IveLabel.Prefix = CellString(worksheetGR.Cells[row, col],
                    "<?category>", false);
                col++;
                cluster.IveLabel.Interfix = CellString(worksheetGR.Cells[row, col],
                    " ", false);
                col++;
                cluster.IveLabel.Suffix = CellString(worksheetGR.Cells[row, col],
                    "", false);
                col++;
                cluster.IveLabel.ValueFormat = CellString(worksheetGR.Cells[row, col],
                    "", false);
                col++;
                cluster.IveLabel.DateFormat = CellString(worksheetGR.Cells[row, col],
                    "dd/MM/yyyy", false);
                col++;
                cluster.IveLabel.AddValue = CellBool(worksheetGR.Cells[row, col],
                    false);
                col++;
                cluster.IveLabel.AddPercentage = CellBool(worksheetGR.Cells[row, col],
                    false);
                col++;
                cluster.IveLabel.AddDate = CellBool(worksheetGR.Cells[row, col],
                    false);
                col++;
                col = ReadFont(worksheetGR, cluster.IveLabel.Font, row, col);
            }

            // Column BD is 56, so item-label settings begin at 57.
            col = ColumnNameToIndex("BD");
            cluster.ItemLabel = new ItemLabel(cluster.Type);
            col++;
            cluster.ItemLabel.Show = CellBool(worksheetGR.Cells[row, col], false);
            col++;
            cluster.ItemLabel.Mode = CellMode(worksheetGR.Cells[row, col], SettingsMode.STANDARD);
            if (cluster.ItemLabel.Mode == SettingsMode.CUSTOM)
            {
                col++;

                cluster.ItemLabel.Alignment = CellType(worksheetGR.Cells[row, col], ChartLabelAlignment.Base);
                col++;

                cluster.ItemLabel.Seperation = CellFloat(worksheetGR.Cells[row, col], 1);
                col++;

                cluster.ItemLabel.Breadth = CellFloat(worksheetGR.Cells[row, col],
                    0);
                col++;
                cluster.ItemLabel.Depth = CellFloat(worksheetGR.Cells[row, col],
                    0);
                col++;
                cluster.ItemLabel.Prefix = CellString(worksheetGR.Cells[row, col],
                    "<?category>\n", true);
                col++;
                cluster.ItemLabel.Suffix = CellString(worksheetGR.Cells[row, col],
                    "", true);
                col++;
                cluster.ItemLabel.Format = CellString(worksheetGR.Cells[row, col],
                    "", true);
                col++;
                col = ReadFont(worksheetGR, cluster.ItemLabel.Font, row, col);
            }

            // Column CF is 84. Axis colours begin at 85 and, unlike the blocks above, are read
            // regardless of any mode.
            col = ColumnNameToIndex("CF");
            col++;
            cluster.CommonAxis.TextColor = CellColor(worksheetGR.Cells[row, col],
                Color.white);
            col += 3;
            // The shadow uses CellFullColor over four cells, with half-transparent black as the
            // default.
            cluster.CommonAxis.ShadowColor = CellFullColor(worksheetGR.Cells[row, col],
                new Color(0, 0, 0, 0.5f));
            col += 4;
            // Written as a 3-cell fill (alpha 255), so it is read as one; the next cell is the mark
            // thickness, not an alpha.
            cluster.CommonAxis.LineColor = CellColor(worksheetGR.Cells[row, col],
                new Color(0.5f, 0.5f, 0.5f, 0.5f));
            col += 3;
            cluster.CommonAxis.MarkThickness = CellFloat(worksheetGR.Cells[row, col],
                0.1f);

            cluster.Vertical = new Axis();
            col++;
            cluster.Vertical.Show = CellBool(worksheetGR.Cells[row, col],
                true);
            col++;
            cluster.Vertical.Mode = CellMode(worksheetGR.Cells[row, col], SettingsMode.STANDARD);
            if (cluster.Vertical.Mode == SettingsMode.CUSTOM)
            {
                col++;
                cluster.Vertical.WithEdges = CellBool(worksheetGR.Cells[row, col],
                    true);
                col++;
                cluster.Vertical.MarkLength = CellFloat(worksheetGR.Cells[row, col],
                    -0.2f);
                col++;
                cluster.Vertical.TextPrefix = CellString(worksheetGR.Cells[row, col],
                    "", true);
                col++;
                cluster.Vertical.TextSuffix = CellString(worksheetGR.Cells[row, col],
                    "", true);
                col++;
                cluster.Vertical.TextDepth = CellFloat(worksheetGR.Cells[row, col],
                    0);
                col++;
                cluster.Vertical.TextSeperation = CellFloat(worksheetGR.Cells[row, col],
                    -0.7f);
                col++;
                cluster.Vertical.FractionDigits = CellInt(worksheetGR.Cells[row, col],
                    0);
                col++;
                cluster.Vertical.FontSize = CellInt(worksheetGR.Cells[row, col],
                    22);
                col++;
                cluster.Vertical.Alignment = CellType(worksheetGR.Cells[row, col], ChartDivisionAligment.Standard);
            }

            // Column DB is 106, so horizontal-axis settings begin at 107.
            col = ColumnNameToIndex("DB");
            cluster.Horizontal = new Axis();
            col++;
            cluster.Horizontal.Show = CellBool(worksheetGR.Cells[row, col],
                true);
            col++;
            cluster.Horizontal.Mode = CellMode(worksheetGR.Cells[row, col], SettingsMode.STANDARD);
            if (cluster.Horizontal.Mode == SettingsMode.CUSTOM)
            {
                col++;
                cluster.Horizontal.WithEdges = CellBool(worksheetGR.Cells[row, col],
                    true);
                col++;
                cluster.Horizontal.MarkLength = CellFloat(worksheetGR.Cells[row, col],
                    -0.2f);
                col++;
                cluster.Horizontal.TextPrefix = CellString(worksheetGR.Cells[row, col],
                    "", true);
                col++;
                cluster.Horizontal.TextSuffix = CellString(worksheetGR.Cells[row, col],
                    "", true);
                col++;
                cluster.Horizontal.TextDepth = CellFloat(worksheetGR.Cells[row, col],
                    0);
                col++;
                cluster.Horizontal.TextSeperation = CellFloat(worksheetGR.Cells[row, col],
                    -0.7f);
                col++;
                cluster.Horizontal.FractionDigits = CellInt(worksheetGR.Cells[row, col],
                    0);
                col++;
                cluster.Horizontal.FontSize = CellInt(worksheetGR.Cells[row, col],
                    22);
                col++;
                cluster.Horizontal.Alignment = CellType(worksheetGR.Cells[row, col], ChartDivisionAligment.Standard);
            }

            // Column DM is 117, so the type block begins at 118. Graph, bar and pie settings are
            // read in full without a mode check, and InfoStand reads none.
            col = ColumnNameToIndex("DM");
            switch (cluster.Type)
            {
                case DataSetType.Graph:
                    col++;
                    cluster.GraphSetting.Mode = CellMode(worksheetGR.Cells[row, col], SettingsMode.STANDARD);
                    col++;
                    cluster.GraphSetting.Type = CellType(worksheetGR.Cells[row, col], GraphCategoryType.BOX_LINE);
                    col++;
                    cluster.GraphSetting.IsCurve = CellBool(worksheetGR.Cells[row, col],
                        false);
                    col++;
                    cluster.GraphSetting.LineThickness = CellFloat(worksheetGR.Cells[row, col],
                        0.2f);
                    col++;
                    cluster.GraphSetting.PointSize = CellFloat(worksheetGR.Cells[row, col],
                        0.3f);
                    col++;
                    cluster.GraphSetting.Depth = CellFloat(worksheetGR.Cells[row, col],
                        1);
                    break;

                case DataSetType.Bar:
                    col++;
                    cluster.BarSetting.Mode = CellMode(worksheetGR.Cells[row, col], SettingsMode.STANDARD);
                    col++;
                    cluster.BarSetting.Type = CellType(worksheetGR.Cells[row, col], BarCategoryType.SMOOTH);
                    col++;
                    cluster.BarSetting.ShowGroupLabels = CellBool(worksheetGR.Cells[row, col],
                        false);
                    col++;
                    cluster.BarSetting.ShowCategoryLabels = CellBool(worksheetGR.Cells[row, col],
                        false);
                    col++;
                    cluster.BarSetting.Height = CellFloat(worksheetGR.Cells[row, col],
                        5);
                    col++;
                    cluster.BarSetting.AxisSeperation.Breadth = CellFloat(worksheetGR.Cells[row, col],
                        1);
                    col++;
                    cluster.BarSetting.AxisSeperation.Depth = CellFloat(worksheetGR.Cells[row, col],
                        0.6f);
                    col++;
                    cluster.BarSetting.BarSeperation.Breadth = CellFloat(worksheetGR.Cells[row, col],
                        1.6f);
                    col++;
                    cluster.BarSetting.BarSeperation.Depth = CellFloat(worksheetGR.Cells[row, col],
                        0);
                    col++;
                    cluster.BarSetting.GroupSeperation.Breadth = CellFloat(worksheetGR.Cells[row, col],
                        0);
                    col++;
                    cluster.BarSetting.GroupSeperation.Depth = CellFloat(worksheetGR.Cells[row, col],
                        2);
                    col++;
                    cluster.BarSetting.BarSize.Breadth = CellFloat(worksheetGR.Cells[row, col],
                        0.8f);
                    col++;
                    cluster.BarSetting.BarSize.Depth = CellFloat(worksheetGR.Cells[row, col],
                        0.8f);
                    break;

                case DataSetType.Pie:
                    col++;
                    cluster.PieSetting.Mode = CellMode(worksheetGR.Cells[row, col], SettingsMode.STANDARD);
                    col++;
                    cluster.PieSetting.Type = CellType(worksheetGR.Cells[row, col], PieCategoryType.SMOOTH_EDGE);
                    col++;
                    cluster.PieSetting.StartAngle = CellFloat(worksheetGR.Cells[row, col],
                        0);
                    col++;
                    cluster.PieSetting.Radius = CellFloat(worksheetGR.Cells[row, col],
                        1);
                    col++;
                    cluster.PieSetting.TorusRadius = CellFloat(worksheetGR.Cells[row, col],
                        0);
                    col++;
                    cluster.PieSetting.Extrusion = CellFloat(worksheetGR.Cells[row, col],
                        0);
                    col++;
                    cluster.PieSetting.OuterDepth = CellFloat(worksheetGR.Cells[row, col],
                        0.25f);
                    col++;
                    cluster.PieSetting.InnerDepth = CellFloat(worksheetGR.Cells[row, col],
                        0);
                    break;
            }

            // Every CT row with a header adds one Category and one IveLabelCategory, so the two
            // lists grow together and stay index-aligned for SaveCluster's WriteCategory loop. The
            // lists are appended to, not cleared, here.
            int rows = worksheetCT.Dimension.End.Row;
            for (int i = FIRSTROW; i <= rows; i++)
            {
                int c = 1;
                if (worksheetCT.Cells[i, c].Value == null) continue;
                Category category = new Category();
                category.Header = CellString(worksheetCT.Cells[i, c], "", true);
                IveLabelCategory iveCategory = new IveLabelCategory();
                iveCategory.Header = category.Header;

                c++;
                category.abscissa = CellBool(worksheetCT.Cells[i, c], false);
                c++;
                category.show = CellBool(worksheetCT.Cells[i, c], false);
                c++;
                category.overall = CellBool(worksheetCT.Cells[i, c], false);
                c++;
                category.filterOperator = CellType(worksheetCT.Cells[i, c], FilterOperator.NONE);
                c++;
                category.filterValue = CellString(worksheetCT.Cells[i, c], "", true);
                c++;

                category.Label = CellString(worksheetCT.Cells[i, c], "", true);
                c++;
                // Colour comes from columns 8 to 10. When the IveLabel mode is CUSTOM, the offsets
                // follow at 11, 14 and 17, the line-length columns 20 and 21 are stepped over, and
                // the text offset is read from 22.
                category.SetColor(CellColor(worksheetCT.Cells[i, c]));

                if (cluster.IveLabel.Mode == SettingsMode.CUSTOM)
                {
                    c += 3;
                    iveCategory.Point1Offset = CellVector3(worksheetCT.Cells[i, c], Vector3.zero);
                    c += 3;
                    iveCategory.Point2Offset = CellVector3(worksheetCT.Cells[i, c], Vector3.zero);
                    c += 3;
                    iveCategory.Point3Offset = CellVector3(worksheetCT.Cells[i, c], Vector3.zero);
                    c += 3;
                    c++;
                    c++;
                    iveCategory.TextOffset = CellVector3(worksheetCT.Cells[i, c], Vector3.zero);
                }

                cluster.LegendCategories.Add(category);
                cluster.IveLabelCategories.Add(iveCategory);
            }
        }

        /// <summary>
        /// Reads the 19 cells WriteFont writes, starting at col, and returns col + 18. A size that
        /// is empty, zero, negative or not a number becomes 10.
        /// </summary>
        private static int ReadFont(ExcelWorksheet worksheet, Font font,
            int row, int col)
        {
            // Size
            font.Size = CellInt(worksheet.Cells[row, col]);
            if (font.Size <= 0)
                font.Size = 10;
            col++;
            // Style
            font.Styles = CellFontStyles(worksheet.Cells[row, col]);
            col++;
            // Spacing
            CellSpacing(worksheet.Cells[row, col], out font.CharacterSpacing,
                out font.WordSpacing);
            col++;
            // Gradient
            var gradient = CellGradient(worksheet.Cells[row, col], out font.Color, out font.VertexGradient);
            font.lastColor = font.Color;
            font.EnableGradient(gradient);
            col += 4;
            //Ouyline
            font.OutlineOn = CellBool(worksheet.Cells[row, col], false);
            col++;
            // Outline and underlay colours use CellFullColor with no default, so empty cells with
            // no readable fill give opaque white.
            font.OutlineColor = CellFullColor(worksheet.Cells[row, col]);
            col += 4;

            font.OutlineThickness = CellFloat(worksheet.Cells[row, col], 0);
            col++;
            //Underlay
            font.UnderlayOn = CellBool(worksheet.Cells[row, col], false);
            col++;
            font.UnderlayColor = CellFullColor(worksheet.Cells[row, col]);
            col += 4;
            font.UnderlaySoftness = CellFloat(worksheet.Cells[row, col], 0);

            return col;
        }

        /// <summary>
        /// An empty cell gives no styles (0); otherwise ToFontStyles parses the text as
        /// comma-separated codes.
        /// </summary>
        private static FontStyles CellFontStyles(ExcelRangeBase cell)
        {
            if (cell.Value == null)
            {
                return 0;
            }

            return ToFontStyles(cell.Value.ToString());
        }

        /// <summary>
        /// Returns st only for an empty cell. Text that does not parse returns 0, because
        /// float.TryParse assigns its out argument on failure. CellInt behaves the same, and
        /// CellBool yields false in that case.
        /// </summary>
        private static float CellFloat(ExcelRangeBase cell, float st = 0)
        {
            if (cell.Value == null) return st;
            float.TryParse(cell.Value.ToString().Trim(), out st);
            return st;
        }

        private static int CellInt(ExcelRangeBase cell, int st = 0)
        {
            if (cell.Value == null) return st;
            int.TryParse(cell.Value.ToString().Trim(), out st);
            return st;
        }

        /// <summary>
        /// bool.TryParse accepts True or False in any letter case; anything else gives false.
        /// </summary>
        private static bool CellBool(ExcelRangeBase cell, bool st = false)
        {
            if (cell.Value == null) return st;
            bool.TryParse(cell.Value.ToString().Trim(), out st);
            return st;
        }

        /// <summary>
        /// Reads the pair WriteInfoStand stores, converted to a float array by
        /// Engine.setting.getValFromString. An empty cell, text shorter than three characters, or
        /// fewer than two numbers leaves both indexes at -1. The int casts truncate any fraction.
        /// </summary>
        private static void CellSubType(ExcelRangeBase cell, out int c, out int p)
        {
            c = p = -1;
            if (cell.Value == null || cell.Value.ToString().Length < 3) return;
            float[] a = (float[]) Engine.setting.getValFromString("Vector", cell.Value.ToString().Trim());
            if (a.Length < 2) return;
            c = (int) a[0];
            p = (int) a[1];
        }

        /// <summary>
        /// Parses font spacing the same way as CellSubType. The result is 0 and 0 when the cell is
        /// empty, too short, or yields fewer than two numbers.
        /// </summary>
        private static void CellSpacing(ExcelRangeBase cell, out float c, out float w)
        {
            c = w = 0;
            if (cell.Value == null || cell.Value.ToString().Length < 3) return;
            float[] a = (float[]) Engine.setting.getValFromString("Vector", cell.Value.ToString().Trim());
            if (a.Length < 2) return;
            c = a[0];
            w = a[1];
        }

        /// <summary>
        /// Enum readers parse case-insensitively, so custom and CUSTOM both select
        /// SettingsMode.CUSTOM. Text naming no member gives the enum's zero value, not st, because
        /// Enum.TryParse writes its out argument on failure.
        /// </summary>
        private static SettingsMode CellMode(ExcelRangeBase cell, SettingsMode st = SettingsMode.STANDARD)
        {
            if (cell.Value == null) return st;
            Enum.TryParse(cell.Value.ToString().Trim(), true, out st);
            return st;
        }

        /// <summary>
        /// The CellType overloads differ only in enum type and default, so the type of the default
        /// the caller passes selects the overload.
        /// </summary>
        private static DataSetType CellType(ExcelRangeBase cell, DataSetType st = DataSetType.InfoStand)
        {
            if (cell.Value == null) return st;
            Enum.TryParse(cell.Value.ToString().Trim(), true, out st);
            return st;
        }

        private static GraphCategoryType CellType(ExcelRangeBase cell, GraphCategoryType st = GraphCategoryType.BOX_LINE)
        {
            if (cell.Value == null) return st;
            Enum.TryParse(cell.Value.ToString().Trim(), true, out st);
            return st;
        }

        private static PieCategoryType CellType(ExcelRangeBase cell, PieCategoryType st = PieCategoryType.FLAT)
        {
            if (cell.Value == null) return st;
            Enum.TryParse(cell.Value.ToString().Trim(), true, out st);
            return st;
        }

        private static BarCategoryType CellType(ExcelRangeBase cell, BarCategoryType st = BarCategoryType.CIRCLE)
        {
            if (cell.Value == null) return st;
            Enum.TryParse(cell.Value.ToString().Trim(), true, out st);
            return st;
        }

        private static ChartLabelAlignment CellType(ExcelRangeBase cell, ChartLabelAlignment st = ChartLabelAlignment.Base)
        {
            if (cell.Value == null) return st;
            Enum.TryParse(cell.Value.ToString().Trim(), true, out st);
            return st;
        }

        private static ChartDivisionAligment CellType(ExcelRangeBase cell, ChartDivisionAligment st = ChartDivisionAligment.Standard)
        {
            if (cell.Value == null) return st;
            Enum.TryParse(cell.Value.ToString().Trim(), true, out st);
            return st;
        }

        private static FilterOperator CellType(ExcelRangeBase cell, FilterOperator st = FilterOperator.NONE)
        {
            if (cell.Value == null) return st;
            Enum.TryParse(cell.Value.ToString().Trim(), true, out st);
            return st;
        }

        /// <summary>
        /// An empty cell or empty text gives st. Trimming happens after that check, so
        /// whitespace-only text with trim on returns an empty string rather than st.
        /// </summary>
        private static string CellString(ExcelRangeBase cell, string st = "", bool trim = true)
        {
            if (cell.Value == null) return st;
            string s = cell.Value.ToString();
            if (s.Length == 0) return st;
            if (trim) s = s.Trim();
            return s;
        }

        /// <summary>
        /// Reads x, y and z from the cell and the two cells to its right, each falling back to its
        /// own component of st.
        /// </summary>
        private static Vector3 CellVector3(ExcelRangeBase cell, Vector3 st)
        {
            float x = CellFloat(cell, st.x);
            float y = CellFloat(cell.Offset(0, 1), st.y);
            float z = CellFloat(cell.Offset(0, 2), st.z);
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Reads a colour from three cells. Integers 0 to 255 in all three win, so 255, 128, 0
        /// gives (1, 0.502, 0). If any cell is empty, the fill's ARGB hex is used without its alpha
        /// byte; failing that, a non-default st is returned. Otherwise empty channels become 255,
        /// so cells with no fill and no default give white. An st equal to new Color() (transparent
        /// black) counts as no default.
        /// </summary>
        private static Color CellColor(ExcelRangeBase cell, Color st = new Color())
        {
            float cellr = CellInt(cell, -1);
            float cellg = CellInt(cell.Offset(0, 1), -1);
            float cellb = CellInt(cell.Offset(0, 2), -1);

            if (cellr < 0 || cellg < 0 || cellb < 0)
            {
                // Legge il colore direttamente dallo stile della cella
                ExcelColor excelColor = cell.Style.Fill.BackgroundColor;
                if (excelColor.Rgb != null && excelColor.Rgb.Length > 0)
                {
                    // Rgb is ARGB hex with alpha first, and Substring(2) keeps the colour digits,
                    // so FF00FF00 becomes #00FF00.
                    if (ColorUtility.TryParseHtmlString("#" + excelColor.Rgb.Substring(2,
                        excelColor.Rgb.Length - 2), out Color c))
                        return c;
                }

                if (!st.Equals(new Color())) return st;
            }

            cellr = cellr < 0 ? 255 : cellr;
            cellg = cellg < 0 ? 255 : cellg;
            cellb = cellb < 0 ? 255 : cellb;
            return new Color(cellr / 255, cellg / 255, cellb / 255);
        }

        /// <summary>
        /// Like CellColor but with a fourth cell for alpha. When the colour comes from the cell
        /// fill, alpha is still taken from the fourth cell's value; when that cell is empty, it is
        /// the fill's own alpha byte, where WriteChart keeps the axis shadow's alpha.
        /// </summary>
        private static Color CellFullColor(ExcelRangeBase cell, Color st = new Color())
        {
            float cellr = CellInt(cell, -1);
            float cellg = CellInt(cell.Offset(0, 1), -1);
            float cellb = CellInt(cell.Offset(0, 2), -1);
            float cella = CellInt(cell.Offset(0, 3), -1);

            if (cellr < 0 || cellg < 0 || cellb < 0 || cella < 0)
            {
                // Legge il colore direttamente dallo stile della cella
                ExcelColor excelColor = cell.Style.Fill.BackgroundColor;
                if (excelColor.Rgb != null && excelColor.Rgb.Length > 0)
                {
                    if (ColorUtility.TryParseHtmlString("#" + excelColor.Rgb.Substring(2,
                        excelColor.Rgb.Length - 2), out Color c))
                    {
                        // A fill of 80000000 with an empty fourth cell gives black with alpha 128
                        // / 255, about 0.502.
                        cella = CellInt(cell.Offset(0, 3), Convert.ToInt32(excelColor.Rgb.Substring(0, 2), 16));
                        c.a = cella / 255;
                        return c;
                    }
                }

                if (!st.Equals(new Color())) return st;
            }

            cellr = cellr < 0 ? 255 : cellr;
            cellg = cellg < 0 ? 255 : cellg;
            cellb = cellb < 0 ? 255 : cellb;
            // Reached when all four cells hold numbers, or when the fill is unreadable and no
            // default was given; empty channels then become 255, so an empty alpha means opaque.
            cella = cella < 0 ? 255 : cella;

            return new Color(cellr / 255, cellg / 255, cellb / 255, cella / 255);
        }

        /// <summary>
        /// Returns true when the first cell's text starts with #. The four cells are then the
        /// top-left, top-right, bottom-left and bottom-right colours, parsed as HTML colours, and
        /// color stays white. Otherwise the four cells are read as a colour with alpha, and VG
        /// stays a new VertexGradient.
        /// </summary>
        private static bool CellGradient(ExcelRangeBase cell, out Color color, out VertexGradient VG)
        {
            VG = new VertexGradient();
            color = Color.white;
            string val = CellString(cell, "");
            if (val.StartsWith("#"))
            {
                ColorUtility.TryParseHtmlString(val, out VG.topLeft);
                ColorUtility.TryParseHtmlString(CellString(cell.Offset(0, 1), ""),
                    out VG.topRight);
                ColorUtility.TryParseHtmlString(CellString(cell.Offset(0, 2), ""),
                    out VG.bottomLeft);
                ColorUtility.TryParseHtmlString(CellString(cell.Offset(0, 3), ""),
                    out VG.bottomRight);
                return true;
            }

            color = CellFullColor(cell);
            return false;
        }

        /// <summary>
        /// Splits a link cell into HyperLink, the cell text, and DataLink, a Uri. DataLink is the
        /// cell's own hyperlink when it has one, else the text when it is an absolute URI, else the
        /// text combined with the folder of file. An empty cell leaves null and an empty string.
        /// </summary>
        private static void CellLink(string file, ExcelRangeBase cell, out Uri DataLink, out string HyperLink)
        {
            DataLink = null;
            HyperLink = "";
            if (cell.Value == null || (string) cell.Value == "")
                return;
            HyperLink = cell.Value.ToString();

            if (cell.Hyperlink != null)
            {
                DataLink = cell.Hyperlink;
            }
            else if (!Uri.TryCreate(HyperLink, UriKind.Absolute, out DataLink))
            {
                var p = Path.Combine(Path.GetDirectoryName(file), HyperLink);

                DataLink = new Uri(p);
            }

            string formula = cell.Formula;
            // For a HYPERLINK formula, HyperLink becomes its first argument with quotes removed:
            // HYPERLINK("'Sheet 1'!A1","open") gives Sheet 1!A1, which Load splits at '!' to find
            // the sheet. Substring(10) drops the nine letters and the opening bracket. DataLink
            // keeps what was derived from the cell above.
            if (formula.ToUpper().StartsWith("HYPERLINK"))
            {
                int i = formula.IndexOf(",");
                if (i > 0)
                {
                    formula = formula.Substring(0, i);
                    HyperLink = formula.Substring(10).Replace("'", "").Replace("\"", "");
                }
            }
        }

        /// <summary>
        /// Converts a column letter name to its 1-based index in base 26 with A = 1, reading from
        /// the right after upper-casing: BD is 2 × 26 + 4 = 56 and DM is 4 × 26 + 13 = 117.
        /// </summary>
        private static int ColumnNameToIndex(string name)
        {
            string colName = name.ToUpper();
            int colIndex = 0, colFactor = 1;
            for (int pos = colName.Length - 1; pos >= 0; --pos)
            {
                colIndex += (colName[pos] - 'A' + 1) * colFactor;
                colFactor *= 26;
            }

            return colIndex;
        }

        /// <summary>
        /// Opens an existing file as a package or returns null. An empty path returns null without
        /// touching Error. A missing file, a file locked by another program (detected from the
        /// IOException message text), another IOException, or invalid data each store a message.
        /// Other exceptions return null and leave Error as it was.
        /// </summary>
        private static ExcelPackage GetExcelPackage(string FilePath)
        {
            ExcelPackage package = null;
            if (FilePath.Length == 0) return package;
            FileInfo FileInformation = new FileInfo(FilePath);
            if (!FileInformation.Exists)
            {
                Error = FileInformation.FullName + " non esiste";
                return package;
            }

            try
            {
                package = new ExcelPackage(FileInformation);
            }
            catch (Exception e)
            {
                if (e is IOException)
                {
                    if (e.Message.StartsWith("Sharing violation on path"))
                    {
                        Error = FileInformation.FullName + " in uso da altre applicazioni";
                    }
                    else
                    {
                        Error = e.Message;
                    }
                }
                else if (e is InvalidDataException)
                {
                    Error = FileInformation.FullName + " non valido";
                }
            }

            return package;
        }

        #region Math

        /// <summary>
        /// Tolerant comparison through Mathf.Approximately, which Vector3Equals applies after
        /// rounding.
        /// </summary>
        public static bool FloatEquals(float a, float b)
        {
            return Mathf.Approximately(a, b);
        }

        /// <summary>
        /// Rounds both vectors to three decimals before comparing. So 1.0004 and 1.0001 both become
        /// 1.000 and match, while 1.0004 and 1.0006 become 1.000 and 1.001 and do not.
        /// </summary>
        public static bool Vector3Equals(Vector3 a, Vector3 b)
        {
            a = Round(a, 3);
            b = Round(b, 3);
            return FloatEquals(a.x, b.x) && FloatEquals(a.y, b.y) && FloatEquals(a.z, b.z);
        }

        /// <summary>
        /// The multiplier is 10 to the power decimalPlaces, built by repeated multiplication; zero
        /// or negative places leave it at 1, which rounds to whole numbers. Mathf.Round sends exact
        /// halves to the even neighbour, so 0.125 at two places gives 12.5, then 12, then 0.12.
        /// </summary>
        public static Vector3 Round(Vector3 vector3, int decimalPlaces = 2)
        {
            float multiplier = 1;
            for (int i = 0; i < decimalPlaces; i++)
            {
                multiplier *= 10f;
            }

            return new Vector3(
                Mathf.Round(vector3.x * multiplier) / multiplier,
                Mathf.Round(vector3.y * multiplier) / multiplier,
                Mathf.Round(vector3.z * multiplier) / multiplier);
        }

        /// <summary>
        /// Same rounding as the vector overload, applied to a single float.
        /// </summary>
        public static float Round(float f, int decimalPlaces = 2)
        {
            float multiplier = 1;
            for (int i = 0; i < decimalPlaces; i++)
            {
                multiplier *= 10f;
            }

            return Mathf.Round(f * multiplier) / multiplier;
        }

        /// <summary>
        /// Walks up the stack from frame 2, the caller of the method that called this one, and
        /// returns the full name of the first type found outside mscorlib.dll. If a frame's method
        /// has no declaring type, that method's name is returned instead. With A.Run calling B.Log
        /// calling this, the result is A's full name.
        /// </summary>
        public static string NameOfCallingClass()
        {
            string fullName;
            Type declaringType;
            int skipFrames = 2;
            do
            {
                System.Reflection.MethodBase method =
                    new System.Diagnostics.StackFrame(skipFrames, false).GetMethod();
                declaringType = method.DeclaringType;
                if (declaringType == null)
                {
                    return method.Name;
                }

                skipFrames++;
                fullName = declaringType.FullName;
            } while (declaringType.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase));

            return fullName;
        }

        #endregion Math

        #region static

        /// <summary>
        /// Index of the palette entry GetColor returned last; it starts at -1 so the first call
        /// returns the first entry.
        /// </summary>
        private static int colorIndex = -1;

        /// <summary>
        /// Eight colours handed out by GetColor in this order, repeating from the start after the
        /// last one.
        /// </summary>
        private static readonly List<Color> colors = new List<Color>()
        {
            Color.yellow,
            Color.red,
            Color.blue,
            Color.green,
            Color.gray,
            Color.magenta,
            Color.white,
            Color.cyan
        };

        /// <summary>
        /// Copies a Font onto a TextMeshPro text: spacing, colour, outline and underlay through
        /// material keywords and properties, vertex gradient and styles. Auto-sizing is switched
        /// off so the given size is kept. A null text is ignored.
        /// </summary>
        public static void TMPstyle(TMP_Text tmp, Font font)
        {
            if (tmp == null) return;
            tmp.fontSize = font.Size;
            tmp.enableAutoSizing = false;
            tmp.characterSpacing = font.CharacterSpacing;
            tmp.wordSpacing = font.WordSpacing;
            tmp.color = font.Color;
            if (font.OutlineOn)
            {
                tmp.fontMaterial.EnableKeyword("OUTLINE_ON");
                tmp.fontMaterial.SetColor("_OutlineColor", font.OutlineColor);
                tmp.fontMaterial.SetFloat("_OutlineWidth", font.OutlineThickness);
            }
            else
                tmp.fontMaterial.DisableKeyword("OUTLINE_ON");

            if (font.UnderlayOn)
            {
                tmp.fontMaterial.EnableKeyword("UNDERLAY_ON");
                tmp.fontMaterial.SetColor("_UnderlayColor", font.UnderlayColor);
                tmp.fontMaterial.SetFloat("_UnderlaySoftness", font.UnderlaySoftness);
                // The underlay offset is fixed at 0.5 and -0.5; the Font carries no offset of its
                // own.
                tmp.fontMaterial.SetFloat("_UnderlayOffsetX", 0.5f);
                tmp.fontMaterial.SetFloat("_UnderlayOffsetY", -0.5f);
            }
            else
                tmp.fontMaterial.DisableKeyword("UNDERLAY_ON");

            // The gradient is always copied, but it shows only when GradientEnabled is set.
            tmp.colorGradient = font.VertexGradient;
            tmp.enableVertexGradient = font.GradientEnabled;
            tmp.fontStyle = font.Styles;
        }

        /// <summary>
        /// Parses comma-separated codes, each trimmed, and ORs their flags. The codes B, I, U, SC,
        /// AB and ab are case-sensitive, so "B, I" gives Bold | Italic while ab and AB differ.
        /// Unknown codes add nothing, and empty text gives 0.
        /// </summary>
        public static FontStyles ToFontStyles(string value)
        {
            value = value.Trim();
            if (value.Length == 0) return 0;
            string[] fs = value.Split(',');
            FontStyles result = GetFontStyles(fs[0].Trim());
            for (int i = 1; i < fs.Length; i++)
            {
                result |= GetFontStyles(fs[i].Trim());
            }

            return result;
        }

        private static FontStyles GetFontStyles(string s)
        {
            switch (s)
            {
                case "B":
                    return FontStyles.Bold;
                case "I":
                    return FontStyles.Italic;
                case "U":
                    return FontStyles.Underline;
                case "SC":
                    return FontStyles.SmallCaps;
                case "AB":
                    return FontStyles.UpperCase;
                case "ab":
                    return FontStyles.LowerCase;
            }

            return 0;
        }

        /// <summary>
        /// Inverse of ToFontStyles: codes in the fixed order B, I, U, SC, AB, ab, joined by commas
        /// without spaces. Bold with Underline gives B,U, and no styles give an empty string.
        /// </summary>
        public static string FromFontStyle(FontStyles fs)
        {
            List<string> sFontStyle = new List<string>();
            if (fs.HasFlag(FontStyles.Bold)) sFontStyle.Add("B");
            if (fs.HasFlag(FontStyles.Italic)) sFontStyle.Add("I");
            if (fs.HasFlag(FontStyles.Underline)) sFontStyle.Add("U");
            if (fs.HasFlag(FontStyles.SmallCaps)) sFontStyle.Add("SC");
            if (fs.HasFlag(FontStyles.UpperCase)) sFontStyle.Add("AB");
            if (fs.HasFlag(FontStyles.LowerCase)) sFontStyle.Add("ab");
            return string.Join(",", sFontStyle);
        }

        /// <summary>
        /// Advances the shared index and wraps to 0 after the eighth entry, so the ninth call
        /// returns yellow again.
        /// </summary>
        public static Color GetColor()
        {
            colorIndex++;
            if (colorIndex >= colors.Count)
            {
                colorIndex = 0;
            }

            return colors[colorIndex];
        }

        public static ChartLabel AddLabel()
        {
            return AddLabel("");
        }

        /// <summary>
        /// Both AddLabel overloads end in AddIveLabel; empty text names the label New Category.
        /// </summary>
        public static ChartLabel AddLabel(string text)
        {
            return AddIveLabel(new ChartLabelParameter()
            {
                label = text
            });
        }

        /// <summary>
        /// Instantiates the Label prefab from Resources and puts the object and its direct children
        /// on the named layer; grandchildren keep theirs. It then copies header, text, date,
        /// origin, point offsets and colours from p and applies a default IveLabel. Empty label
        /// text gives both the object name and Category the text New Category.
        /// </summary>
        public static ChartLabel AddIveLabel(ChartLabelParameter p)
        {
            GameObject go = GameObject.Instantiate(Resources.Load("Label") as GameObject);
            go.layer = LayerMask.NameToLayer("BelneTec");
            foreach (Transform child in go.transform)
            {
                child.gameObject.layer = go.layer;
            }

            ChartLabel label = go.GetComponent<ChartLabel>();
            label.Header = p.header;
            label.name = label.Category = p.label.Length > 0 ? p.label : "New Category";
            label.Date = p.date;
            label.Origin = p.origin;
            label.SetPointOffset(p.p1pos, p.p2pos, p.p3pos);

            label.TextColor(p.textColor);
            label.PointColor(p.pointColor);
            label.LineColor(p.lineColor);
            label.SetFromIveLabel(new IveLabel());

            return label;
        }

        /// <summary>
        /// Instantiates the Legend prefab from Resources and returns its ChartLegend component.
        /// </summary>
        public static ChartLegend AddLegend()
        {
            GameObject go = GameObject.Instantiate(Resources.Load("Legend") as GameObject);
            return go.GetComponent<ChartLegend>();
        }

        #endregion
    }
}
