using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TellsheetWin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TellsheetWin.Tests
{
    public class RibbonTests
    {
        private static XDocument Markup(TellsheetRibbon ribbon) => XDocument.Parse(ribbon.GetCustomUI("Microsoft.Excel.Workbook")!);

        [Fact]
        public void EveryCallbackInTheMarkupIsAPublicMethod()
        {
            var callbacks = Markup(new TellsheetRibbon()).Descendants().SelectMany(e => e.Attributes())
                .Where(a => a.Name.LocalName is "onLoad" or "loadImage" or "onAction" or "getVisible")
                .Select(a => a.Value).Distinct().ToList();

            Assert.Equal(new[] { "LoadImage", "OnRibbonLoad", "OnOpen", "OnGetUpdateVisible", "OnUpdate", "OnTool" }, callbacks);
            Assert.All(callbacks, name => Assert.NotNull(typeof(TellsheetRibbon).GetMethod(name, BindingFlags.Public | BindingFlags.Instance)));
        }

        [Fact]
        public void LoadImageServesEveryImageOfTheMarkupAndNothingElse()
        {
            var ribbon = new TellsheetRibbon();
            var images = Markup(ribbon).Descendants().Select(e => (string?)e.Attribute("image")).OfType<string>().Distinct().ToList();

            Assert.Equal(54, images.Count);
            Assert.All(images, id => Assert.IsType<Bitmap>(ribbon.LoadImage(id)));
            Assert.Null(ribbon.LoadImage("no-such-icon"));
        }

        [Theory]
        [InlineData("2.0.0", true)]
        [InlineData("0.9.9", false)]
        [InlineData("1.3.0", true)]
        [InlineData("1.1.9", false)]
        [InlineData("1.2.4", true)]
        [InlineData("1.2.2", false)]
        [InlineData("1.2.3", false)]
        [InlineData("2", false)]
        public void IsRemoteNewerComparesMajorMinorBuildAndRejectsWhatDoesNotParse(string remote, bool newer)
        {
            Assert.Equal(newer, TellsheetRibbon.IsRemoteNewer(remote, new Version(1, 2, 3)));
        }
    }
}
