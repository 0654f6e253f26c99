using PlaceBlockGroup;
using PlaceBlockGroup.AECObjects;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace PlaceBlockGroupC3D.Tests
{
    public class PayItemDatabaseTests
    {
        [Fact]
        public void ThePayItemDatabaseReadsItsNestedCategoriesPayItemsAndAttributes()
        {
            PayitemDatabase pid;
            // The relative path is resolved against the working directory, so payitemdb.xml must
            // sit beside the test output.
            using (TextReader reader = new StreamReader("payitemdb.xml"))
            {
                pid = (PayitemDatabase)new XmlSerializer(typeof(PayitemDatabase)).Deserialize(reader);
            }

            Assert.Equal(new[] { "Signs", "Drainage" }, pid.Categories.ConvertAll(c => c.Name));
            Category signs = pid.Categories[0];
            Assert.Empty(signs.PayItems);
            // Signs holds no pay items of its own, only the Posts subcategory, which nests no
            // further.
            Assert.Empty(signs.Categories[0].Categories);
            Assert.Equal("Posts", signs.Categories[0].Name);
            PayItem post = signs.Categories[0].PayItems[1];
            Assert.Equal("700-1-12", post.attributes.Id);
            Assert.Equal("POST-2", post.attributes.Block);
            Assert.Equal("Signs.dwg", post.attributes.BlockLibrary);
            Assert.Equal("Double post", post.attributes.Description);
            Assert.Equal("SIGN-POSTS", post.attributes.Layer);
            Assert.Equal("INLET", pid.Categories[1].PayItems[0].attributes.Block);
        }

        [Fact]
        public void APatternIsReadBackWithItsBlocksAndSettings()
        {
            string path = Path.GetTempFileName();
            Block inlet = new Block { Name = "INLET", Description = "Inlet (curb)", Id = "425-1-521", Level = "DRAINAGE", LibraryFilePath = "Drainage.dwg", payitem = new PayItem() };
            inlet.payitem.attributes.Block = "INLET";
            new Pattern
            {
                UpstreamChecked = true,
                UpstreamBlock = inlet,
                UpstreamOffset = -2.5,
                UpstreamSpacing = 10,
                UpstreamPlacement = "Centered",
                CenterBlock = new Block { Name = "POST-1", Description = "Single post", Id = "700-1-11" },
                CenterOffset = 3,
                DownstreamChecked = false,
            }.Save(path);

            Pattern pattern = Pattern.Open(path);

            Assert.True(pattern.UpstreamChecked);
            Assert.Equal("INLET", pattern.UpstreamBlock.Name);
            // The display text is the Description followed by the Id in brackets, although neither
            // was set as display text.
            Assert.Equal("Inlet (curb) (425-1-521)", pattern.UpstreamBlock.BlockDisplayMember);
            Assert.Equal("DRAINAGE", pattern.UpstreamBlock.Level);
            Assert.Equal("Drainage.dwg", pattern.UpstreamBlock.LibraryFilePath);
            Assert.Equal("INLET", pattern.UpstreamBlock.payitem.attributes.Block);
            Assert.Equal(-2.5, pattern.UpstreamOffset);
            Assert.Equal(10, pattern.UpstreamSpacing);
            Assert.Equal("Centered", pattern.UpstreamPlacement);
            Assert.Equal("Single post (700-1-11)", pattern.CenterBlock.BlockDisplayMember);
            Assert.Equal(3, pattern.CenterOffset);
            Assert.False(pattern.DownstreamChecked);
            // A side left unset is written without a block element and must read back as null, not
            // as an empty block.
            Assert.Null(pattern.DownstreamBlock);
        }
    }
}
