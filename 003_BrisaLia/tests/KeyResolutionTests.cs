using System;
using System.IO;
using System.Linq;
using Belmeto.Configuration;
using BrisaLia.Cryptography;
using BrisaLia.Tools.Commands;
using Xunit;

namespace BrisaLia.Tools.Tests
{
    /// <summary>
    /// PathHelper.Initialize and DirProvider.SetProvider may run once per process: this sets both
    /// once, on a temp key store, and keeps generated pairs ("Kb", "kc", "pa") in a cache folder
    /// outside it, from where Hold copies them into the store.
    /// </summary>
    public class KeyStoreFixture : IDisposable
    {
        public readonly DirectoryInfo Store = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "keystore-" + Guid.NewGuid().ToString("N")));
        public readonly DirectoryInfo Cache = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "keycache-" + Guid.NewGuid().ToString("N")));

        public KeyStoreFixture()
        {
            PathHelper.Initialize(new string[0], ConfigFactory.ToolsDirChilds);
            DirProvider.SetProvider(new DirProvider(Store.FullName));
            foreach (var name in new[] { "Kb", "kc", "pa" }) RSAUtilities.Generate(name, false, 512).Dispose();
            foreach (var file in Store.GetFiles()) file.MoveTo(Path.Combine(Cache.FullName, file.Name));
        }

        /// <summary>Leaves exactly these keys in the store.</summary>
        public void Hold(params string[] names)
        {
            foreach (var file in Store.GetFiles()) file.Delete();
            foreach (var file in names.SelectMany(name => Cache.GetFiles(name + "-*.pem"))) file.CopyTo(Path.Combine(Store.FullName, file.Name));
        }

        public string InCache(string fileName) => fileName == null ? null : Path.Combine(Cache.FullName, fileName);

        public void Dispose()
        {
            Store.Delete(true);
            Cache.Delete(true);
        }
    }

    [CollectionDefinition("KeyStore")]
    public class KeyStoreCollection : ICollectionFixture<KeyStoreFixture> { }

    [Collection("KeyStore")]
    public class KeyResolutionTests
    {
        readonly KeyStoreFixture fixture;

        public KeyResolutionTests(KeyStoreFixture fixture) { this.fixture = fixture; }

        // The store holds two keys, so each case resolves before the store is asked.
        [Theory]
        [InlineData(null, "pa-public.pem", "Kb", null, "pa")]
        [InlineData(null, null, "Kb", "pa-private.pem", "pa")]
        [InlineData("kc", null, "Kb", null, "kc")]
        [InlineData(null, null, "Kb", null, "Kb")]
        public void KeyComesFromPathThenName(string key, string keyPath, string configKey, string configKeyPath, string expected)
        {
            fixture.Hold("Kb", "kc");
            var target = new KeyTestCommand { KeyName = key, KeyPath = fixture.InCache(keyPath) };
            new BaseConfig { KeyName = configKey, KeyPath = fixture.InCache(configKeyPath) }.HandleKeyNameValidation(target);
            Assert.Equal(expected, target.KeyName);
        }

        // "Kb" has a capital: a stored name must keep its case to find its files.
        [Theory]
        [InlineData(new[] { "Kb" }, "Kb")]
        [InlineData(new string[0], "key name not specified and no keys found!")]
        [InlineData(new[] { "Kb", "kc" }, "key name not specified and multiple keys found!")]
        public void WithoutNamesTheStoreMustHoldOneKey(string[] stored, string expected)
        {
            fixture.Hold(stored);
            var target = new KeyTestCommand();
            var error = Record.Exception(() => new BaseConfig().HandleKeyNameValidation(target));
            Assert.Equal(expected, error?.Message ?? target.KeyName);
        }
    }
}
