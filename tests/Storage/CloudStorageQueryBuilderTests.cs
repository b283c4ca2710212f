/*
 * Checks how CloudStorageQueryBuilder turns a predicate over a storage document into query text. A
 * member path such as d.Data.Id becomes a quoted dotted key. The == operator gives the plain
 * value, while the other comparisons give $ne, $lt, $lte, $gt or $gte objects. The && operator
 * nests as $and arrays with the left side first. Right-hand sides are evaluated to values before
 * they are formatted, whether they are captured, computed or converted.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Telerik.TestStudio.Shared.Communication.Transports;
using Telerik.TestStudio.Shared.Storage;
using Telerik.TestStudio.Shared.Storage.Cloud;
using Xunit;

namespace Tests.Storage
{
    public class CloudStorageQueryBuilderTests
    {
        /// <summary>
        /// The optional token map rewrites path segments; null leaves the paths as written.
        /// </summary>
        private static string Query<T>(Expression<Func<StorageDocument<T>, bool>> criteria, Dictionary<string, string> tokens = null)
        {
            return new CloudStorageQueryBuilder().BuildQueryFromExpression(criteria, tokens);
        }

        [Fact]
        public void ComparisonsBecomeQueryText()
        {
            var id = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
            var since = new DateTime(2026, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc);
            bool deleted = true;

            Assert.Equal("{ \"Data.Id\" : \"0f8fad5b-d9cb-469f-a165-70867728950e\" }", Query<LightTestTransport>(d => d.Data.Id == id));
            // DateTimes are written in UTC round-trip form with milliseconds and a trailing Z.
            Assert.Equal("{ \"Metadata.LastUpdate\" : { $gte : \"2026-01-02T03:04:05.678Z\" } }", Query<LightTestTransport>(d => d.Metadata.LastUpdate >= since));
            Assert.Equal("{ \"Metadata.Deleted\" : true }", Query<LightTestTransport>(d => d.Metadata.Deleted == deleted));
            Assert.Equal("{ \"Metadata.Deleted\" : { $ne : false } }", Query<LightTestTransport>(d => d.Metadata.Deleted != false));
            // Quotes and backslashes are escaped in the output, so the source text say "hi" a\b is
            // written as say \"hi\" a\\b.
            Assert.Equal("{ \"Data.Name\" : \"say \\\"hi\\\" a\\\\b\" }", Query<ProjectNameTransport>(d => d.Data.Name == "say \"hi\" a\\b"));
            // Three conditions joined by && give a left-nested tree: the first two form the inner
            // $and, and the third sits beside it in the outer one.
            Assert.Equal("{ $and : [ { $and : [ { \"Metadata.LastUpdate\" : { $lt : \"2026-01-02T03:04:05.678Z\" } }, " +
                         "{ \"Metadata.LastUpdate\" : { $lte : \"2026-01-02T03:04:05.678Z\" } } ] }, { \"Metadata.LastUpdate\" : { $gt : \"2026-01-02T03:04:05.678Z\" } } ] }",
                Query<LightTestTransport>(d => d.Metadata.LastUpdate < since && d.Metadata.LastUpdate <= since && d.Metadata.LastUpdate > since));
            // With Data mapped to __value, that segment is inserted after Data, giving
            // Data.__value.Name.
            Assert.Equal("{ \"Data.__value.Name\" : \"Shop\" }",
                Query<ProjectNameTransport>(d => d.Data.Name == "Shop", new Dictionary<string, string> { ["Data"] = "__value" }));
        }

        [Fact]
        public void RightSidesAreEvaluatedToTheirValues()
        {
            var since = new DateTime(2026, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc);
            var login = Documents.New("login");
            // A local time is converted back to UTC, so the query shows the same instant as since.
            DateTime local = since.ToLocalTime();

            // Member chains on a captured object, and method calls such as Guid.Parse, are reduced
            // to their value.
            Assert.Equal("{ \"Data.Id\" : \"" + login.Data.Id + "\" }", Query<LightTestTransport>(d => d.Data.Id == login.Data.Id));
            Assert.Equal("{ \"Data.Id\" : \"0f8fad5b-d9cb-469f-a165-70867728950e\" }",
                Query<LightTestTransport>(d => d.Data.Id == Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e")));
            Assert.Equal("{ \"Metadata.LastUpdate\" : { $gt : \"2026-01-02T03:04:05.678Z\" } }", Query<LightTestTransport>(d => d.Metadata.LastUpdate > local));
        }

        [Fact]
        public void CapturedTextIsLeftForTheBuilderToEscape()
        {
            // The value formatter hands text back unchanged, backslashes and quotes included, and
            // leaves numbers as they are. Escaping happens only when the builder writes the query.
            var formatter = new CloudStorageQueryValueFormatter();
            Assert.Equal(@"C:\Tests\a ""b""", formatter.FormatValueAsConstant(@"C:\Tests\a ""b""").Value);
            Assert.Equal(@"C:\\Tests", formatter.FormatValueAsConstant(@"C:\\Tests").Value);
            Assert.Equal(5, formatter.FormatValueAsConstant(5).Value);
        }
    }
}
