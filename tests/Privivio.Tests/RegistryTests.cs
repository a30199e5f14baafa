/*
 * Drives the registry wrapper against real keys: creating, opening, copying and deleting keys,
 * writing and reading typed values, and the live dictionary views over a key's values. Each test
 * works under its own fresh path from NewPath. The last test checks that typed getters convert
 * only between matching types and data lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Privivio.Platform;
using Xunit;

namespace Privivio.Tests
{
	using NativeException = Privivio.Platform.NativeException;

	public class RegistryTests
	{
		private static string NewPath()
		{
			// A GUID in "N" form is 32 hex digits without hyphens, so each call yields a path not
			// used before.
			return @"Software\PrivivioTests\" + Guid.NewGuid().ToString("N");
		}

		[Fact]
		public void RootsReachTheirTrees()
		{
			string path = NewPath();
			using (Registry.CurrentUserKey.Create(path, RegistryAccessRights.GenericAll)) { }
			// A key made through CurrentUserKey is seen through the thread's user key and through
			// a remote connection to this machine's own name.
			using (RegistryKey user = Registry.GetCurrentThreadUserKey())
			using (user.Open(path, RegistryAccessRights.GenericRead)) { }
			using (RegistryKey remote = Registry.OpenRemote(Environment.MachineName, RegistryHive.CurrentUser))
			using (remote.Open(path, RegistryAccessRights.GenericRead)) { }

			using (Registry.OpenLocal(RegistryHive.LocalMachine).Create(path, RegistryAccessRights.GenericAll)) { }
			using (Registry.LocalMachineKey.Open(path, RegistryAccessRights.GenericRead)) { }
			// The path exists only under current user and local machine, so opening it under
			// classes root fails.
			Assert.Throws<NativeException>(() => Registry.ClassesRootKey.Open(path, RegistryAccessRights.GenericRead));

			// An unreachable host fails in OpenRemote itself, with the raw code in HResult.
			NativeException error = Assert.Throws<NativeException>(() => Registry.OpenRemote("elsewhere.invalid", RegistryHive.CurrentUser));
			Assert.Equal(53, error.HResult);
		}

		[Fact]
		public void KeysAreCreatedOpenedCopiedAndDeleted()
		{
			string path = NewPath();
			bool isCreated;
			// This overload also sets a class string and reports through isCreated whether the key
			// is new.
			using (RegistryKey key = Registry.CurrentUserKey.Create(path, "folder", RegitryKeyOptions.None, RegistryAccessRights.GenericAll, null, out isCreated))
			{
				Assert.True(isCreated);
				using (key.Create(@"a\b", RegistryAccessRights.GenericAll)) { }
				// The first argument is a subkey path relative to key, so the value lands in a\b.
				key.SetValue(@"a\b", new RegistryValueInfo("v", 7));

				// Delete removes only a key without subkeys; "a" still holds "b", so it is refused
				// with code 5.
				NativeException refused = Assert.Throws<NativeException>(() => key.Delete("a"));
				Assert.Equal(5, refused.HResult);

				using (RegistryKey copy = key.Create("copy", RegistryAccessRights.GenericAll))
				{
					// The contents of "a" are copied into copy, so "b" and its value sit directly
					// under copy.
					key.CopyTree("a", copy);
					Assert.Equal(7, copy.GetValue("b", "v").GetInt32());
				}

				key.Delete(@"a\b", RegistryAccessRights.Wow64Key64);
				// With "b" gone, "a" is empty and the plain Delete succeeds.
				key.Delete("a");
				Assert.Throws<NativeException>(() => key.Open("a", RegistryAccessRights.GenericRead));
				key.Flush();
				key.DeleteTree("copy");
				Assert.Empty(key.KeyInfos);
			}
			// The key already exists, so isCreated comes back false.
			using (Registry.CurrentUserKey.Create(path, null, RegitryKeyOptions.None, RegistryAccessRights.GenericAll, null, out isCreated)) { }
			Assert.False(isCreated);
			Registry.CurrentUserKey.DeleteTree(path);
			NativeException missing = Assert.Throws<NativeException>(() => Registry.CurrentUserKey.Open(path, RegistryAccessRights.GenericRead));
			Assert.Equal("The file does not exist.", missing.Message);
		}

		[Fact]
		public void ValuesAreSetReadAndDeleted()
		{
			string path = NewPath();
			using (RegistryKey key = Registry.CurrentUserKey.Create(path, RegistryAccessRights.GenericAll))
			{
				key.SetValue(null, new RegistryValueInfo("name", "value", RegistryValueType.String));
				// "sub" is never created first; the later GetValue shows SetValue reaches it
				// anyway.
				key.SetValue("sub", new RegistryValueInfo("count", 3L));
				Assert.Equal("value", key.GetValue(null, "name").GetString());
				Assert.Equal(3L, key.GetValue("sub", "count").GetInt64());

				// Writing null data, or empty data of type None, removes the value, so both reads
				// below fail.
				key.SetValue(null, new RegistryValueInfo("name", (byte[])null, RegistryValueType.Binary));
				key.SetValue("sub", new RegistryValueInfo("count", new byte[0], RegistryValueType.None));
				Assert.Throws<NativeException>(() => key.GetValue(null, "name"));
				Assert.Throws<NativeException>(() => key.GetValue("sub", "count"));
				// Removing a value that is already gone is itself an error.
				Assert.Throws<NativeException>(() => key.SetValue(null, new RegistryValueInfo("name", (byte[])null, RegistryValueType.Binary)));
			}
		}

		[Fact]
		public void KeyInfosAndValueDictionaries()
		{
			string path = NewPath();
			DateTime before = DateTime.Now.AddSeconds(-1);
			bool isCreated;
			using (RegistryKey key = Registry.CurrentUserKey.Create(path, RegistryAccessRights.GenericAll))
			{
				using (key.Create("Beta", null, RegitryKeyOptions.None, RegistryAccessRights.GenericAll, null, out isCreated)) { }
				using (key.Create("alpha", "kind", RegitryKeyOptions.Volatile, RegistryAccessRights.GenericAll, null, out isCreated)) { }
				RegistryKeyInfo[] infos = key.KeyInfos.ToArray();
				// Subkeys are sorted without regard to case; an ordinal sort would put "Beta"
				// first.
				Assert.Equal(new[] { "alpha", "Beta" }, infos.Select(info => info.Name));
				// A null class reads back as an empty string.
				Assert.Equal(new[] { "kind", "" }, infos.Select(info => info.Class));
				Assert.InRange(infos[0].LastWriteTime, before, DateTime.Now.AddSeconds(1));

				IDictionary<string, object> values = key.Values;
				// Writes through Values go straight to the key, as the fresh view and the
				// read-only key below show.
				values["int"] = 5;
				values.Add("text", "hello");
				values["list"] = new[] { "a", "b" };
				values["bytes"] = new byte[] { 1, 2 };
				Assert.False(values.IsReadOnly);
				Assert.Equal(4, values.Count);
				// Keys come back in ascending name order, not insertion order.
				Assert.Equal(new[] { "bytes", "int", "list", "text" }, values.Keys);

				IDictionary<string, RegistryValueInfo> infosByName = key.ValueInfos;
				Assert.Equal(RegistryValueType.MultiString, infosByName["list"].Type);
				Assert.Equal(new[] { "a", "b" }, infosByName["list"].GetMultiString());
				Assert.True(infosByName.Remove("int"));
				// Assigning a RegistryValueInfo lets the caller pick the stored type, here
				// ExpandString.
				infosByName["text"] = new RegistryValueInfo("text", "bye", RegistryValueType.ExpandString);
				Assert.Equal(3, infosByName.Count);

				// A new Values view rereads the key, so it reflects the removal and replacement
				// made through ValueInfos.
				IDictionary<string, object> fresh = key.Values;
				Assert.Equal("bye", fresh["text"]);
				Assert.False(fresh.ContainsKey("int"));
				Assert.Equal(new byte[] { 1, 2 }, (byte[])fresh["bytes"]);
			}

			using (RegistryKey readOnly = Registry.CurrentUserKey.Open(path, RegistryAccessRights.GenericRead))
			{
				// Opened with GenericRead only, the views report IsReadOnly and writes fail with
				// HResult 5.
				Assert.True(readOnly.ValueInfos.IsReadOnly);
				Assert.Equal("bye", readOnly.Values["text"]);
				Assert.Equal(5, Assert.Throws<NativeException>(() => readOnly.Values["x"] = 1).HResult);
				Assert.Throws<NativeException>(() => readOnly.ValueInfos.Remove("text"));
				Assert.Throws<NativeException>(() => readOnly.SetValue(null, new RegistryValueInfo("x", 1)));
			}
		}

		[Fact]
		public void ValueTypesRoundTripAndConvertStrictly()
		{
			string path = NewPath();
			RegistryValueInfo[] written =
			{
				new RegistryValueInfo("s", "text", RegistryValueType.String),
				new RegistryValueInfo("e", "%PATH%", RegistryValueType.ExpandString),
				new RegistryValueInfo("m", new[] { "one", "", "three" }),
				new RegistryValueInfo("i", -2),
				new RegistryValueInfo("be", new byte[] { 1, 2, 3, 4 }, RegistryValueType.Int32BE),
				new RegistryValueInfo("l", long.MinValue),
				new RegistryValueInfo("b", new byte[] { 0, 255 }, RegistryValueType.Binary),
			};
			using (RegistryKey key = Registry.CurrentUserKey.Create(path, RegistryAccessRights.GenericAll))
			{
				foreach (RegistryValueInfo info in written)
				{
					key.SetValue(null, info);
					RegistryValueInfo read = key.GetValue(null, info.Name);
					// Both the type tag and the raw bytes survive a write and a read.
					Assert.Equal(info.Type, read.Type);
					Assert.Equal(info.Data, read.Data);
				}
				// ExpandString data is returned as written; "%PATH%" is not expanded.
				Assert.Equal("%PATH%", key.GetValue(null, "e").GetString());
				Assert.Equal(new[] { "one", "", "three" }, key.GetValue(null, "m").GetMultiString());
				Assert.Equal(-2, key.GetValue(null, "i").GetInt32());
				// Int32BE stores the most significant byte first, so bytes 1,2,3,4 read as
				// 0x01020304.
				Assert.Equal(0x01020304, key.GetValue(null, "be").GetInt32());
				Assert.Equal(long.MinValue, key.GetValue(null, "l").GetInt64());
			}

			// Getters accept only a matching type: text to int, int to text, binary to
			// multi-string and a 64-bit value to 32 bits all throw.
			Assert.Throws<InvalidCastException>(() => written[0].GetInt32());
			Assert.Throws<InvalidCastException>(() => written[3].GetString());
			Assert.Throws<InvalidCastException>(() => written[6].GetMultiString());
			Assert.Throws<InvalidCastException>(() => written[5].GetInt32());
			// Integer getters also check length: three bytes are not an Int32LE, and four are not
			// an Int64LE.
			Assert.Throws<InvalidCastException>(() => new RegistryValueInfo("x", new byte[3], RegistryValueType.Int32LE).GetInt32());
			Assert.Throws<InvalidCastException>(() => new RegistryValueInfo("x", new byte[4], RegistryValueType.Int64LE).GetInt64());
			// Null data fails when read, while string data given a non-string type fails at
			// construction.
			Assert.Throws<InvalidOperationException>(() => new RegistryValueInfo("x", (byte[])null, RegistryValueType.String).GetString());
			Assert.Throws<ArgumentException>(() => new RegistryValueInfo("x", "text", RegistryValueType.Binary));
			// In UTF-16 each string ends with two zero bytes and the list with two more, so {"a"}
			// gives 'a',0,0,0,0,0.
			Assert.Equal(new byte[] { (byte)'a', 0, 0, 0, 0, 0 }, MultiString.GetBytes(new[] { "a" }, Encoding.Unicode));
			// Two zero bytes are an immediate list terminator, so no strings result.
			Assert.Empty(MultiString.GetStrings(new ArraySegment<byte>(new byte[2]), Encoding.Unicode));
			// The segment starts at index 2, holding "b\0c\0\0", so it yields "b" and "c".
			Assert.Equal(new[] { "b", "c" }, MultiString.GetStrings(new ArraySegment<char>("a\0b\0c\0\0".ToCharArray(), 2, 5)));
		}
	}
}
