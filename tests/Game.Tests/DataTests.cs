/*
 * Checks that the data helpers give their input back: the seeded ciphers, the loaders for
 * header-tagged encrypted files and buffers, the deflate pair, the text rotation and the JSON
 * helper. Several checks depend on the static TextEncrypt.Enabled flag, which tests switch on
 * partway through. Dispose switches it off again, so every test starts with encryption disabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DataTests : Scene
    {
        /// <summary>
        /// Builds a repeatable buffer that is not constant: byte i is (i*7+3) truncated to a byte,
        /// so index 0 is 3, index 1 is 10 and index 40 is 283 mod 256 = 27.
        /// </summary>
        static byte[] Sample(int length)
        {
            var data = new byte[length];
            for (int i = 0; i < length; i++) data[i] = (byte)(i * 7 + 3);
            return data;
        }

        /// <summary>
        /// Lays out a tagged file. Bytes 0-3 hold the int 8888 and bytes 4-7 hold TextEncrypt.Key,
        /// both written in BitConverter's machine byte order. The body encrypted with that key
        /// follows, so a 5-byte input gives 13 bytes. The input is cloned because the cipher
        /// rewrites its ref argument in place.
        /// </summary>
        static byte[] WithHeader(byte[] plain)
        {
            var body = (byte[])plain.Clone();
            DataEncrypt.dataEncrypt.EncryptHashTableData(ref body, TextEncrypt.Key);
            var file = new byte[body.Length + 8];
            BitConverter.GetBytes(8888).CopyTo(file, 0);
            BitConverter.GetBytes(TextEncrypt.Key).CopyTo(file, 4);
            body.CopyTo(file, 8);
            return file;
        }

        /// <summary>
        /// xUnit creates and disposes one instance per test, so resetting the static flag here
        /// stops an enabled state from leaking into later tests.
        /// </summary>
        public override void Dispose()
        {
            TextEncrypt.Enabled = false;
            base.Dispose();
        }

        [Fact]
        public void CiphersGiveTheDataBackWithTheSameSeedOnly()
        {
            var plain = Sample(37);
            var data = (byte[])plain.Clone();
            DataEncrypt.dataEncrypt.EncryptHashTableData(ref data, 77);
            Assert.NotEqual(plain, data);
            var wrong = (byte[])data.Clone();
            // Decrypting with the neighbouring seed 78 must not restore the input, which shows the
            // seed takes part in the transform.
            DataEncrypt.dataEncrypt.DecryptHashTableData(ref wrong, 78);
            Assert.NotEqual(plain, wrong);
            DataEncrypt.dataEncrypt.DecryptHashTableData(ref data, 77);
            Assert.Equal(plain, data);

            var wow = (byte[])plain.Clone();
            DataEncrypt.EncryptDataAsWow(ref wow, (uint)wow.Length, 5);
            DataEncrypt.DecryptDataAsWow(ref wow, (uint)wow.Length, 5);
            Assert.Equal(plain, wow);

            // HashString gives the same value for the same seed and text, and a different value
            // when only the seed changes.
            Assert.Equal(DataEncrypt.HashString(1, "abc"), DataEncrypt.HashString(1, "abc"));
            Assert.NotEqual(DataEncrypt.HashString(1, "abc"), DataEncrypt.HashString(2, "abc"));
        }

        [Fact]
        public void EncryptedFilesLoadWithTheHeaderAndPlainOnesAsTheyAre()
        {
            var bundleText = Encoding.UTF8.GetBytes("shader_a\nshader_b\n");
            var tagged = Path.Combine(Application.streamingAssetsPath, "tagged.unity3d");
            var plain = Path.Combine(Application.streamingAssetsPath, "plain.unity3d");
            File.WriteAllBytes(tagged, WithHeader(bundleText));
            File.WriteAllBytes(plain, bundleText);

            // While the flag is off, the loader reports false even for a tagged file. Once the
            // flag is on, it returns true and yields the body with the header stripped and
            // decrypted. An untagged file still gives false.
            byte[] buffer = null;
            Assert.False(DataEncrypt.LoadEncryptBufferByPath(tagged, ref buffer));
            TextEncrypt.Enabled = true;
            Assert.True(DataEncrypt.LoadEncryptBufferByPath(tagged, ref buffer));
            Assert.Equal(bundleText, buffer);
            Assert.False(DataEncrypt.LoadEncryptBufferByPath(plain, ref buffer));

            // On success the in-memory variant replaces the array with the decrypted body. It
            // leaves an untagged array as it was.
            var memory = WithHeader(bundleText);
            Assert.True(DataEncrypt.LoadEncryptBufferFromMemory(ref memory));
            Assert.Equal(bundleText, memory);
            var untouched = (byte[])bundleText.Clone();
            Assert.False(DataEncrypt.LoadEncryptBufferFromMemory(ref untouched));
            Assert.Equal(bundleText, untouched);

            // Bundle loading accepts tagged and plain files alike. After the flag is turned off,
            // no asset can be found by name in the tagged file.
            Assert.True(DataEncrypt.LoadBundleFromEncryptFile(tagged).Contains("shader_b"));
            Assert.True(DataEncrypt.LoadBundleFromEncryptFile(plain).Contains("shader_a"));
            Assert.True(DataEncrypt.LoadBundleFromEncryptFileAsync(tagged).assetBundle.Contains("shader_a"));
            TextEncrypt.Enabled = false;
            Assert.Null(DataEncrypt.LoadBundleFromEncryptFile(tagged).LoadAsset("shader_a"));
        }

        [Fact]
        public void DeflateThenInflateGivesTheInputBack()
        {
            var input = Encoding.ASCII.GetBytes(new string('x', 500) + "tail");
            var packed = new byte[600];
            // The 500 repeated bytes plus the 4-byte tail must pack below 504 bytes. Deflate
            // returns the length it wrote into the 600-byte target.
            int packedLength = DataDeflate.Deflate(ref packed, packed.Length, ref input, input.Length);
            Assert.InRange(packedLength, 1, input.Length - 1);

            var output = new byte[input.Length];
            Assert.Equal(output.Length, DataDeflate.Inflate(packed, packedLength, output, output.Length));
            Assert.Equal(input, output);

            // Inflate returns -1 both for bytes that are not a packed stream and for a stream cut
            // at half its length.
            Assert.Equal(-1, DataDeflate.Inflate(Sample(40), 40, output, output.Length));
            Assert.Equal(-1, DataDeflate.Inflate(packed, packedLength / 2, output, output.Length));

            // Seeded random bytes hardly compress, so up to 13 extra bytes are allowed and the
            // target has 64 bytes of slack.
            var noise = new byte[3000];
            new System.Random(7).NextBytes(noise);
            var stored = new byte[3064];
            int storedLength = DataDeflate.Deflate(ref stored, stored.Length, ref noise, noise.Length);
            Assert.InRange(storedLength, 3000, 3013);
            var back = new byte[3000];
            Assert.Equal(3000, DataDeflate.Inflate(stored, storedLength, back, back.Length));
            Assert.Equal(noise, back);
        }

        [Fact]
        public void RotEncodeRoundTripsOnlyWhenEnabled()
        {
            // With the flag off, Encode returns the text as it is. With the flag on, letters
            // change but the comma and space at indexes 5 and 6 stay, and Decode reverses the
            // change.
            Assert.Equal("Hello, World", ROTEncrypt.Encode("Hello, World"));
            TextEncrypt.Enabled = true;
            var encoded = ROTEncrypt.Encode("Hello, World");
            Assert.NotEqual("Hello, World", encoded);
            Assert.Equal(", ", encoded.Substring(5, 2));
            Assert.Equal("Hello, World", ROTEncrypt.Decode(encoded));
        }

        public class Item
        {
            public string name;
            public int count;
            public List<double> values;
        }

        [Fact]
        public void JsonHelperWritesAndReadsBack()
        {
            var json = JsonHelper.ToJson(new Item { name = "rain", count = 3, values = new List<double> { 1.5, 2 } });
            Assert.Contains("\n", json);

            var item = JsonHelper.ToObject<Item>(json);
            Assert.Equal("rain", item.name);
            Assert.Equal(3, item.count);
            Assert.Equal(new List<double> { 1.5, 2 }, item.values);

            // The untyped overload returns a LitJson.JsonData tree. JsonDataContainsKey is false
            // for an absent key and for the array node under "values".
            var data = (LitJson.JsonData)JsonHelper.ToObject(json);
            Assert.True(JsonHelper.JsonDataContainsKey(data, "count"));
            Assert.False(JsonHelper.JsonDataContainsKey(data, "missing"));
            Assert.False(JsonHelper.JsonDataContainsKey(data["values"], "count"));

            var path = Path.Combine(Root, "item.json");
            File.WriteAllText(path, json);
            Assert.Equal("rain", JsonHelper.ToObjectByPath<Item>(path).name);

            // With the flag on, plain JSON text still parses through both overloads.
            TextEncrypt.Enabled = true;
            Assert.Equal("rain", JsonHelper.ToObject<Item>(json).name);
            Assert.Equal(3, (int)((LitJson.JsonData)JsonHelper.ToObject(json))["count"]);
        }
    }
}
