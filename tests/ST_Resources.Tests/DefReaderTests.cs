/*
 * Tests DefValueParser and DefValueArray look-ups on files written to a folder from TestFiles. The
 * cases cover values with spaces and commas, nested collections, the typed getters, look-up
 * through parents and FinishLoading arrays, and the line given in parse errors.
 */
using STVisual.DefReader;
using STVisual.Utility;

using System;
using System.IO;
using Xunit;

namespace ST_Resources.Tests
{
    public class DefReaderTests
    {
        private static DefValueArray Parse(string text)
        {
            string path = Path.Combine(TestFiles.NewFolder(), "file.define");
            File.WriteAllText(path, text);
            return DefValueParser.Get(path);
        }

        [Fact]
        public void ReadsValuesArraysAndCollections()
        {
            // title appears twice, so the later value wins. The backslashes are plain characters
            // to the parser, and the comment after the ; is skipped.
            DefValueArray root = Parse(
                "// comment\n" +
                "title = Sweet Transit, 1\\2;  // value with spaces\n" +
                "input = \\\\a.png, \\\\b.png;\n" +
                "title = later value;\n" +
                "Car\n{\n    day = Saturday; export_info = FALSE;\n    Wheel { size = 2; }\n}\n");

            Assert.Equal("later value", root.GetString("title", null));
            // The value is split on commas without trimming, so the second item keeps its leading
            // space.
            Assert.Equal(new[] { "\\\\a.png", " \\\\b.png" }, root.GetArray("input", null));

            DefValueArray car = root.Children[0];
            DefValueArray wheel = car.Children[0];
            Assert.Equal(1, root.Children.Count);
            Assert.Equal("Car", car.Name);
            Assert.Same(root, car.Parent);
            Assert.Equal("Wheel", wheel.Name);
            Assert.Same(car, wheel.Parent);
            Assert.Equal(2, wheel.GetInt("size", 0));
            Assert.False(car.GetBool("export_info", true));
            Assert.Equal(DayOfWeek.Saturday, car.GetEnum("day", DayOfWeek.Sunday, typeof(DayOfWeek)));
        }

        [Fact]
        public void LookUpGoesToParentsThenFinishLoadingArrays()
        {
            DefValueArray task = Parse("top = 1.5; Sprite { own = 1; }");
            DefValueArray settings = Parse("own = 9; setting = 3;");
            task.FinishLoading(new GrowArray<DefValueArray>(new DefValueArray[] { settings }));

            DefValueArray sprite = task.Children[0];
            // own is found in the child itself, before the 9 in settings is reached. top comes
            // from the parent, and setting comes from the FinishLoading array.
            Assert.Equal(1, sprite.GetInt("own", 0));
            Assert.Equal(1.5f, sprite.GetFloat("top", 0));
            Assert.Equal(3, sprite.GetInt("setting", 0));
            Assert.Equal(7, sprite.GetInt("missing", 7));
            Assert.Null(sprite.GetValue("missing").value);
        }

        [Theory]
        [InlineData("a = 1;\nCar\n{\n    b = 2;\n", "line 3")]
        [InlineData("a = 1;\n}\n", "line 2")]
        [InlineData("a = 1;\n\nb = 2\n", "line 3")]
        public void BrokenFileNamesItsLine(string text, string line)
        {
            Exception exception = Assert.ThrowsAny<Exception>(() => Parse(text));
            Assert.Contains(line, exception.Message);
        }
    }
}
