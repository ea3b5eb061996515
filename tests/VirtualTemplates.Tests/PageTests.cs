using Xunit;

namespace VirtualTemplates.Tests
{
    [Collection("Example site")]
    public class PageTests
    {
        private readonly SiteHost site;

        public PageTests(ExampleSite exampleSite)
        {
            site = exampleSite.Host;
        }

        [Theory]
        [InlineData("/Mapped.aspx", "<p>Page of the mapped template at /Mapped.aspx</p>")]
        [InlineData("/Assembly.aspx", "<p>Page of the assembly template at /Assembly.aspx</p>")]
        public void PageOfEachTemplateIsRendered(string path, string text)
        {
            Answer answer = site.Get(path);

            Assert.Equal(200, answer.Status);
            Assert.Equal(text, answer.Body.Trim());
        }
    }
}
