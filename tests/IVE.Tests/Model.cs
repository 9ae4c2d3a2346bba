/*
 * Checks the project model in two ways. A project XML is loaded into a Manager, summarised by
 * Describe, saved to a new file and read back, and must give the same summary. A CSV file is read
 * by CSVReader through a file URL, and its columns are checked for type, null cells and filtering.
 */
using System.IO;
using System.Linq;
using IVE_Settings;
using UnityEngine;
using Xunit;

namespace IVE.Tests
{
    /// <summary>The project model: the project XML read into scenes, views, items and carousels, and written back.</summary>
    public class Model : StageTest
    {
        /// <summary>
        /// Flattens every scene, with its views, camera positions, carousels, items and carousel
        /// items, into one string, so two models compare with a single equality; positions print
        /// with two decimals, as in (0.00, 1.00, -10.00).
        /// </summary>
        static string Describe(ManagerBase m) => string.Join(" | ", m.GetScenes().Select(s =>
            s.id + ": views " + string.Join(",", s.viewList.Select(v => v.id + "@" + v.camera.pos + "/" + string.Join("+", v.carousels))) +
            "; items " + string.Join(",", s.object3dList.Select(i => i.id + ":" + i.type + ":" + i.path + "@" + i.place.pos)) +
            "; carousels " + string.Join(",", s.carouselList.Select(c => c.id + "[" + string.Join(",", c.itemList.Select(i => i.id)) + "]"))));

        const string Project = @"<Scenes>
  <scene id='Showroom'>
    <environment /><object3d><item id='Poster' type='IMAGE' path='poster.png'><position>(0, 1, 5)</position></item></object3d>
    <Carousels><carousel id='Wheel'><config index='0' startingItem='0' steptime='0.5'><amplitud>(1, 1, 1)</amplitud></config>
      <item id='Left' type='IMAGE' path='poster.png' /><item id='Right' type='IMAGE' path='poster.png' /></carousel></Carousels>
    <Views><view id='Front'><camera><position>(0, 1, -10)</position><rotation>(0, 0, 0)</rotation><fov>60</fov></camera>
      <carousel id='Wheel' /></view><view id='Side'><camera><position>(10, 1, 0)</position></camera></view></Views>
  </scene>
  <scene id='Gallery'><environment /><object3d /><Views><view id='Hall'><camera /></view></Views></scene>
</Scenes>";

        [Fact]
        public void ProjectSavedAndReadBackGivesTheSameModel()
        {
            Start("ive");
            File.WriteAllText("model.xml", Project);
            var manager = new Manager();
            manager.Load("model.xml");
            // The scene is renamed before saving, so the round trip also covers a changed scene
            // name.
            manager.SetSceneName("Gallery", "Hall of fame");
            string before = Describe(manager);
            Assert.Contains("Showroom: views Front@(0.00, 1.00, -10.00)/Wheel,Side", before);
            Assert.Contains("items Poster:IMAGE:poster.png@(0.00, 1.00, 5.00)", before);
            Assert.Contains("carousels Wheel[Left,Right]", before);

            manager.SaveAs("copy.xml");
            var reread = new Manager();
            reread.Load("copy.xml");
            Assert.Equal(before, Describe(reread));
        }

        [Fact]
        public void CsvColumnsAreTypedByTheirFirstCellAndFiltered()
        {
            Start("ive", 1);
            // The second data row has "x" in place of a number.
            File.WriteAllText("data.csv", "Date;Visitors;Room\n01/02/2024;10;North\n02/02/2024;x;South\n03/02/2024;30;North\n");
            var reader = new GameObject("csv").AddComponent<CSVReader>();
            reader.StartCoroutine(reader.DataFromUrl("file://" + Path.GetFullPath("data.csv")));
            // Five frames let the reader's coroutine read the file.
            UnityStandIn.Runtime.Frames(5);

            var columns = reader.Current.Columns;
            Assert.Equal(new[] { "Date", "Visitors", "Room" }, columns.Select(c => c.Header));
            Assert.Equal(new[] { BelneTec.CsvColumnType.TIME, BelneTec.CsvColumnType.FLOAT, BelneTec.CsvColumnType.STRING }, columns.Select(c => c.Type));
            // Visitors stays FLOAT because its first cell, 10, is a number. Row 1's "x" is listed
            // in nullValues and reads as 0 among the numbers.
            Assert.Equal(new[] { 1 }, columns[1].nullValues);
            Assert.Equal(new[] { 10f, 0f, 30f }, columns[1].numeric);

            var room = columns[2];
            room.Category.filterOperator = BelneTec.FilterOperator.EQUAL;
            room.Category.filterValue = "North";
            // With EQUAL and North, FilterBy selects rows 0 and 2, counted from zero after the
            // header row.
            room.FilterBy();
            Assert.Equal(new[] { 0, 2 }, room.selected);
        }
    }
}
