/*
 * Checks the JSON media-type formatter and the transports it carries. The first test writes a
 * storage document through an ObjectContent with the document converter registered, then reads it
 * back at the interface type, so the concrete document and metadata classes have to come back. The
 * second test covers how a serializable class and a required member are written and read. The
 * third checks how transports take typed values out of their string dictionary by key.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telerik.TestStudio.Interfaces.Storage;
using Telerik.TestStudio.Shared.Communication.Transports;
using Telerik.TestStudio.Shared.Serialization;
using Telerik.TestStudio.Shared.Storage;
using Telerik.TestStudio.Shared.Storage.Converters;
using Tests.Storage;
using Xunit;

namespace Tests.Serialization
{
    public class JsonTests
    {
        [Fact]
        public async Task DocumentGoesThroughTheFormatterAndBackAsTheInterface()
        {
            var document = Documents.New("login");
            var formatter = new TelerikJsonMediaTypeFormatter();
            // The converter is added before the content is built, so it takes part both when the
            // document is written and when it is read back.
            formatter.SerializerSettings.Converters.Add(new StorageDocumentConverter<StorageDocument<LightTestTransport>, LightTestTransport>());
            var content = new ObjectContent<StorageDocument<LightTestTransport>>(document, formatter);

            // Only the interface is asked for here, yet the assertions below expect a
            // StorageDocument with StorageMetadata, the same ids, and the schema still "1".
            var read = await content.ReadAsAsync<IStorageDocument<LightTestTransport>>(new[] { formatter });

            Assert.IsType<StorageDocument<LightTestTransport>>(read);
            Assert.Equal(document.Id, read.Id);
            Assert.Equal(document.Data.Id, read.Data.Id);
            Assert.Equal("login", read.Data.Property("Name"));
            var metadata = Assert.IsType<StorageMetadata>(read.Metadata);
            Assert.Equal(document.Metadata.LastUpdate, metadata.LastUpdate);
            Assert.Equal("1", metadata.Schema);
        }

        /// <summary>
        /// Because of this attribute the formatter writes the private field, so the expected JSON
        /// holds _count and not the computed Doubled.
        /// </summary>
        [Serializable]
        private class Counter
        {
            private int _count = 3;
            public int Doubled => _count * 2;
        }

        private class Named
        {
            public string Name { get; set; }
            public string Note { get; set; }
        }

        /// <summary>
        /// Only members named Name are required, whatever type declares them.
        /// </summary>
        private class NameIsRequired : IRequiredMemberSelector
        {
            public bool IsRequiredMember(MemberInfo member) => member.Name == "Name";
        }

        [Fact]
        public async Task FormatterWritesSerializableTypesByFieldsAndKeepsRequiredMembers()
        {
            var formatter = new TelerikJsonMediaTypeFormatter { RequiredMemberSelector = new NameIsRequired() };
            // With nulls ignored, the required Name is still written as null while the null Note
            // is left out.
            formatter.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;

            Assert.Equal("{\"_count\":3}", await new ObjectContent<Counter>(new Counter(), formatter).ReadAsStringAsync());
            Assert.Equal("{\"Name\":null}", await new ObjectContent<Named>(new Named(), formatter).ReadAsStringAsync());

            // This body has no Name, so reading it is expected to throw rather than give back an
            // object with a null name.
            var missingName = new StringContent("{\"Note\":\"n\"}", System.Text.Encoding.UTF8, "application/json");
            await Assert.ThrowsAsync<JsonSerializationException>(() => missingName.ReadAsAsync<Named>(new[] { formatter }));
        }

        [Fact]
        public void TransportsReadTheirValuesByName()
        {
            var id = Guid.NewGuid();
            // Values live as strings in __value: Id is parsed from the "Id" entry, and a missing
            // key such as Name reads as an empty string.
            var test = new LightTestTransport { __value = new Dictionary<string, string> { ["Id"] = id.ToString() } };
            Assert.Equal(id, test.Id);
            Assert.Equal(string.Empty, test.Property("Name"));
            // A transport with nothing set throws FormatException when Id is parsed.
            Assert.Throws<FormatException>(() => new LightTestTransport().Id);

            // ProjectNameTransport reads Name the same way and gives an empty string when nothing
            // is set.
            Assert.Equal("Shop", new ProjectNameTransport { __value = new Dictionary<string, string> { ["Name"] = "Shop" } }.Name);
            Assert.Equal("", new ProjectNameTransport().Name);
        }
    }
}
