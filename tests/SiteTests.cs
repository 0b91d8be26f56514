/*
 * Runs xUnit tests against the example site through Site. ExampleSiteTests shares one Site per
 * class through IClassFixture, so its tests use the same server, session cookies and folder. Each
 * MappingTests case starts its own Site on an edited copy and disposes it. Both classes are in the
 * "site" collection, so xUnit does not run them in parallel, which matters because every Site uses
 * port 8080.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Tests
{
    [Collection("site")]
    public class ExampleSiteTests : IClassFixture<Site>
    {
        private Site site;

        public ExampleSiteTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// By the assertions below, item 0 is a time, item 1 the session user text, items 2 to 4
        /// the client address, host and funcId, and item 5 the static file text.
        /// </summary>
        private static string[] Entry(HttpResponseMessage response)
        {
            return Site.Body(response).Split(new string[] { "<br/>" }, StringSplitOptions.None);
        }

        [Fact]
        public void PageGetsEntryAndAuthorHeader()
        {
            // The query value decodes to x>"y"&z, and the expected item 4 is that value
            // HTML-encoded.
            HttpResponseMessage response = site.Get("/Default.aspx?funcId=x%3E%22y%22%26z");
            string[] entry = Entry(response);
            Assert.Equal("Jordan Blake", string.Join(",", response.Headers.GetValues("Author")));
            Assert.True(DateTime.Now - DateTime.Parse(entry[0]) < TimeSpan.FromMinutes(1));
            Assert.Equal(new string[] { "session[userid] is null", "127.0.0.1", "localhost", "x&gt;&quot;y&quot;&amp;z" }, entry[1..5]);
        }

        [Fact]
        public void SessionUserIdShowsOnNextRequest()
        {
            // The second request has no userId, so alice can only come from the session, which
            // relies on the default HttpClient handler keeping cookies; funcId then falls back to
            // Init funcId.
            site.Get("/Default.aspx?userId=alice");
            string[] entry = Entry(site.Get("/Default.aspx"));
            Assert.Equal("alice", entry[1]);
            Assert.Equal("Init funcId", entry[4]);
        }

        [Fact]
        public void StaticFileHasNoSession()
        {
            // The file is written into the served copy while the server is running.
            File.WriteAllText(Path.Combine(site.Folder, "hello.txt"), "hello");
            string[] entry = Entry(site.Get("/hello.txt"));
            Assert.Equal("SESSION Is NULL Object", entry[1]);
            Assert.Equal("hello", entry[5]);
        }

        [Fact]
        public void PageShowsKeyTypeReadFromSchema()
        {
            Assert.Contains("Customer key: customerid of type System.Int32;", Site.Body(site.Get("/Default.aspx")));
        }
    }

    [Collection("site")]
    public class MappingTests
    {
        [Theory]
        [InlineData("keyFieldName=\"OrderID\"", "keyFieldName=\"Missing\"", "keyFieldName")]
        [InlineData("databaseType=\"SQL\" keyFieldName=\"OrderID\"", "databaseType=\"ACCESS\" keyFieldName=\"OrderID\"", "Not supported database type : ACCESS")]
        public void BadMappingFailsTheBuild(string oldText, string newText, string message)
        {
            // The edit to App_Code/Shop.orm happens before ./start runs; the site still starts,
            // but the page answers 500 with the exception and message.
            using (Site site = new Site(delegate(string folder) { Replace(folder, oldText, newText); }))
            {
                HttpResponseMessage response = site.Get("/Default.aspx");
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Contains("System.ApplicationException", Site.Body(response));
                Assert.Contains(message, Site.Body(response));
            }
        }

        [Fact]
        public void PartialClassIsExtendedInAppCode()
        {
            using (Site site = new Site(delegate(string folder) { File.WriteAllText(Path.Combine(folder, "App_Code", "CustomerPart.cs"), "namespace Shop { public partial class Customer { } }"); }))
            {
                Assert.Equal(HttpStatusCode.OK, site.Get("/Default.aspx").StatusCode);
            }
        }

        private static void Replace(string folder, string oldText, string newText)
        {
            string path = Path.Combine(folder, "App_Code", "Shop.orm");
            string text = File.ReadAllText(path);
            // Checking for the old text first makes the case fail if Shop.orm no longer contains
            // it, instead of passing on an unchanged mapping.
            Assert.Contains(oldText, text);
            File.WriteAllText(path, text.Replace(oldText, newText));
        }
    }
}
