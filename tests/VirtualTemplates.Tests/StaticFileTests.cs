/*
 * Checks, through requests to the shared example site, how template files with handled extensions
 * are served: status, body, cache headers, conditional requests, a file held open elsewhere,
 * leaked file watchers, and files the modules leave to the site. One test changes the static
 * Cache.MaxAge inside the site's domain and restores one day afterwards, because the other tests
 * expect max-age=86400.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VirtualTemplates.Tests
{
    [Collection("Example site")]
    public class StaticFileTests
    {
        private readonly ExampleSite exampleSite;
        private readonly SiteHost site;

        public StaticFileTests(ExampleSite exampleSite)
        {
            this.exampleSite = exampleSite;
            site = exampleSite.Host;
        }

        [Theory]
        [InlineData("/mapped.css", "/* mapped.css */")]
        [InlineData("/content/mapped-content.css", "/* content/mapped-content.css */")]
        [InlineData("/assembly.js", "// assembly.js")]
        public void TemplateOnlyFileIsServedWithCacheHeaders(string path, string text)
        {
            Answer answer = site.Get(path);

            Assert.Equal(200, answer.Status);
            // Template files end with a newline, so the expected body is the text plus "\n".
            Assert.Equal(text + "\n", answer.Body);
            Assert.Contains("max-age=86400", answer.Headers["Cache-Control"]);
            Assert.True(answer.Headers.ContainsKey("Last-Modified"));
        }

        [Fact]
        public void MappedFileOpenForReadingElsewhereIsServed()
        {
            // Keeps a read handle on the mapped file open while the same file is requested.
            using (File.OpenRead(Path.Combine(exampleSite.MappedTemplate, "mapped.css")))
            {
                Answer answer = site.Get("/mapped.css");

                Assert.Equal(200, answer.Status);
                Assert.Equal("/* mapped.css */\n", answer.Body);
            }
        }

        [Fact]
        public void ServedFilesLeaveNoFileWatchersBehind()
        {
            site.Get("/mapped.css");
            // Counted after a first request so one-time watchers are left out; twenty more
            // requests must add fewer than ten, so one watcher per request would fail.
            int before = FileWatchers();
            for (int i = 0; i < 20; i++)
                site.Get("/mapped.css");

            Assert.True(FileWatchers() < before + 10);
        }

        [Fact]
        public void IfModifiedSinceNotEarlierThanLastModifiedAnswersNotModified()
        {
            // A date one day ahead must give 304 with an empty body, while a date in 2000 and an
            // unparsable value must both give the full file.
            Answer later = site.Get("/mapped.css", DateTime.UtcNow.AddDays(1).ToString("R"));
            Answer earlier = site.Get("/mapped.css", "Sat, 01 Jan 2000 00:00:00 GMT");
            Answer notADate = site.Get("/mapped.css", "not a date");

            Assert.Equal(304, later.Status);
            Assert.Equal("", later.Body);
            Assert.Equal(200, earlier.Status);
            Assert.Equal("/* mapped.css */\n", earlier.Body);
            Assert.Equal(200, notADate.Status);
            Assert.Equal("/* mapped.css */\n", notADate.Body);
        }

        [Fact]
        public void FilesTheModulesDoNotTakeAreLeftAlone()
        {
            // shared.css comes from the site itself with no max-age, .txt is not a handled
            // extension, and a path found nowhere gets 404.
            Answer ownFile = site.Get("/content/shared.css");
            Answer otherExtension = site.Get("/mapped.txt");
            Answer missing = site.Get("/nowhere.css");

            Assert.Equal("/* site's own shared.css */\n", ownFile.Body);
            Assert.DoesNotContain("max-age", ownFile.Headers["Cache-Control"]);
            Assert.DoesNotContain("max-age", otherExtension.Headers["Cache-Control"]);
            Assert.Equal(404, missing.Status);
        }

        [Fact]
        public void MaxAgeSetThroughCacheShowsInCacheControl()
        {
            // MaxAge lives in the site's domain, so it is set there through Run; one hour shows as
            // max-age=3600.
            site.Run(maxAge => HandleVirtualFileModule.Cache.MaxAge = maxAge, TimeSpan.FromHours(1));
            try
            {
                Assert.Contains("max-age=3600", site.Get("/mapped.css").Headers["Cache-Control"]);
            }
            finally
            {
                // Restores one day, the 86400 seconds the other tests in the collection expect.
                site.Run(maxAge => HandleVirtualFileModule.Cache.MaxAge = maxAge, TimeSpan.FromDays(1));
            }
        }

        private static int FileWatchers()
        {
            // Counts this process's descriptors whose fdinfo mentions inotify, which works only on
            // Linux; File.Exists skips descriptors closed after the listing.
            return Directory.GetFiles("/proc/self/fdinfo").Count(f => File.Exists(f) && File.ReadAllText(f).Contains("inotify"));
        }
    }
}
