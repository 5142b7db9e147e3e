/*
 * Covers several small helpers: custom properties on dependency objects, JSON converters and a
 * contract resolver, an XML-stored list, byte-array model equality, the lorem ipsum generator, and
 * an observable collection whose events can be suppressed or detached. Each test builds its own
 * objects, so the tests share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Belmeto.Configuration;
using Belmeto.Data;
using Belmeto.Json;
using Belmeto.Sys.Collections;
using Newtonsoft.Json;
using Xunit;

namespace Belmeto.Tests
{
    public class DataHelpersTests
    {
        public class Node : INDependencyObject
        {
        }

        public class Item
        {
            public string Name { get; set; }
        }

        public class ItemList : XmlStoreList<Item>
        {
        }

        public class Host
        {
            public IPAddress Address { get; set; }
            public DirectoryInfo Folder { get; set; }
            public string Note { get; set; }
        }

        public class Blob : Model
        {
            [Model]
            public byte[] Data { get; set; }
        }

        public class Collection : ObservableCollectionEx<int>
        {
            /// <summary>
            /// Count of change events queued while notifications were suppressed.
            /// </summary>
            public int Missed => MissedCollectionChanged.Count;
        }

        [Fact]
        public void CustomPropertiesAndJsonConvertersWork()
        {
            var color = new NCustomProperty<string>("Color");
            Node a = new Node(), b = new Node();
            a.SetCustomProperty(color, "red");
            // A node never given the property reads back null.
            Assert.Equal(("red", null), (a.GetCustomProperty(color), b.GetCustomProperty(color)));
            a.SetCustomProperty(color, null);
            // Setting null removes the value instead of storing it.
            Assert.False(color.TryGetValue(a, out _));

            var settings = new JsonSerializerSettings
            {
                Converters = { new IPAddressConverter(), new DefaultMultiJsonConverter() },
                ContractResolver = new EmptyStringToNullResolver(),
                NullValueHandling = NullValueHandling.Ignore
            };
            string json = JsonConvert.SerializeObject(new Host { Address = IPAddress.Loopback, Folder = new DirectoryInfo("/tmp/x"), Note = "" }, settings);
            // The empty Note is left out, and the address and the folder are written as plain
            // strings.
            Assert.Equal("{\"Address\":\"127.0.0.1\",\"Folder\":\"/tmp/x\"}", json);
            var host = JsonConvert.DeserializeObject<Host>(json, settings);
            Assert.Equal("127.0.0.1", host.Address.ToString());
            Assert.Equal("/tmp/x", host.Folder.FullName);
            // Reads a single named property straight from the JSON text.
            Assert.Equal("/tmp/x", JsonExtensions.DeserializeProp<string>("Folder", json));
        }

        [Theory]
        [InlineData(true, "old,a,b")]
        [InlineData(false, "a,b")]
        public void XmlStoreListLoadsWithAndWithoutMerge(bool merge, string expected)
        {
            string file = Path.GetTempFileName();
            try
            {
                new ItemList { new Item { Name = "a" }, new Item { Name = "b" } }.Save<ItemList>(file);
                var list = new ItemList { new Item { Name = "old" } };
                list.Load<ItemList>(file, merge);
                // With merge, the loaded items follow the existing ones; without it, they replace
                // them.
                Assert.Equal(expected, string.Join(",", list.Select(i => i.Name)));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ModelsCompareByteArraysByTheirBytes()
        {
            // Equal contents count as equal even though the two arrays are different instances.
            Assert.True(new Blob { Data = new byte[] { 1, 2 } }.IsModelDataEqual(new Blob { Data = new byte[] { 1, 2 } }));
            Assert.False(new Blob { Data = new byte[] { 1, 2 } }.IsModelDataEqual(new Blob { Data = new byte[] { 1, 3 } }));
        }

        [Fact]
        public void LoremIpsumCountsStayWithinTheirInclusiveRanges()
        {
            // Over 200 sentences both ends of the 3 to 6 word range appear, so the upper bound is
            // inclusive.
            var words = Enumerable.Range(0, 200).Select(_ => LoremIpsum.GenerateSentence(3, 6).Split(' ').Length).ToList();
            Assert.Equal((3, 6), (words.Min(), words.Max()));
            Assert.Equal(5, LoremIpsum.GenerateSentence(5, 5).Split(' ').Length);
            // Splitting on periods gives one more piece than there are periods, so this expects
            // exactly two sentence ends.
            Assert.Equal(2, LoremIpsum.Generate(1, 1, 2, 2, 1).Split('.').Length - 1);
        }

        [Fact]
        public void SuppressedEventsAreQueuedNotRaisedAndHandlersRestore()
        {
            var collection = new Collection();
            var seen = new List<int>();
            collection.CollectionChanged += (s, e) => seen.AddRange(e.NewItems.Cast<int>());

            collection.SuppressNotifications = true;
            collection.Add(1);
            collection.SuppressNotifications = false;
            // The add made while suppressed is queued, and turning suppression off does not raise
            // it.
            Assert.Equal(1, collection.Missed);
            Assert.Empty(seen);

            var handlers = collection.BackupEvents();
            collection.Add(2);
            // BackupEvents detaches the handlers, so 2 goes unseen; after RestoreEvents, 3 reaches
            // the handler again.
            collection.RestoreEvents(handlers);
            collection.Add(3);
            Assert.Equal(new[] { 3 }, seen);
        }
    }
}
