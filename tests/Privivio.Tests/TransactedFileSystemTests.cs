/*
 * Runs file-system work inside KTM transactions under _root. It checks that rollback undoes it and
 * commit keeps it, and that a timeout rolls back file and registry changes together. It also
 * checks that mini versions freeze content and that the volume reports transactions, their files
 * and its resource manager. Change performs each transacted operation once, and State flattens the
 * folder into one sorted string for comparison.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Privivio.IO;
using Privivio.Platform;
using Xunit;

namespace Privivio.Tests
{
	using NativeException = Privivio.NativeException;

	public sealed class TransactedFileSystemTests : FolderTests
	{
		[Fact]
		public void CommitsAreCountedWithAndWithoutEnlistments()
		{
			// The counters are cumulative for the volume, so the test compares against a snapshot.
			TxfResourceManagerEntry before = FileSystem.GetResorceManagerInfo(_root);
			using (KtmTransaction transaction = new KtmTransaction("one-phase"))
			{
				FileSystem.CreateDirectory(transaction, At("one"));
				transaction.Commit();
			}
			Assert.True(FileSystem.GetResorceManagerInfo(_root).OnePCCount > before.OnePCCount);

			// Enlisting a second resource manager makes the commit two-phase, raising TwoPCCount
			// by exactly one.
			using (KtmTransactionManager manager = new KtmTransactionManager(null, null, true))
			using (KtmResourceManager resourceManager = new KtmResourceManager(manager, Guid.NewGuid(), "resources"))
			using (KtmTransaction transaction = new KtmTransaction("two-phase"))
			using (new KtmEnlistment(resourceManager, transaction, null, KtmEnlistmentNotificationType.Rollback, false))
			{
				FileSystem.CreateDirectory(transaction, At("two"));
				transaction.Commit();
			}
			Assert.Equal(before.TwoPCCount + 1, FileSystem.GetResorceManagerInfo(_root).TwoPCCount);
		}

		[Fact]
		public void TransactionRollsBackWhenItsTimeoutPasses()
		{
			string path = @"Software\PrivivioTests\" + Guid.NewGuid().ToString("N");
			using (KtmTransaction transaction = new KtmTransaction(null, false, 300, "timed"))
			{
				FileSystem.CreateDirectory(transaction, At("timed"));
				// The registry change rides on the same transaction, so it shares the file
				// change's outcome.
				Registry.CurrentUserKey.Create(transaction, path, RegistryAccessRights.GenericAll).Dispose();
				// After the sleep, the transaction is gone from the list and neither the directory
				// nor the registry key exists.
				Thread.Sleep(1000);
				Assert.DoesNotContain(FileSystem.GetTransactions(_root), item => item.ID == transaction.ID);
				Assert.False(Directory.Exists(At("timed")));
				// This is the Platform NativeException, not the Privivio.NativeException aliased
				// above.
				Assert.Throws<Privivio.Platform.NativeException>(() => Registry.CurrentUserKey.Open(path, RegistryAccessRights.GenericRead));
			}
		}

		private static string Read(Stream stream)
		{
			// Disposing the reader also closes the stream, so every stream passed to Read is
			// closed afterwards.
			using (StreamReader reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		private static void Write(Stream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
			// Flushing gets the bytes into the file before a mini version is taken or the stream
			// is closed.
			stream.Flush();
		}

		/// <summary>Every transacted operation once; returns what they leave on disk.</summary>
		private string Change(KtmTransaction transaction)
		{
			FileSystem.CreateDirectory(transaction, At("made"));
			using (TransactedFileStream stream = FileSystem.CreateFile(transaction, At("made/new.txt"), FileMode.CreateNew, FileAccessRights.GenericWrite))
			{
				Assert.True(stream.IsTransacted);
				Write(stream, "new");
			}
			FileSystem.DeleteFile(transaction, At("doomed.txt"));
			FileSystem.DeleteDirectory(transaction, At("empty"));
			FileSystem.CopyFile(transaction, At("kept.txt"), At("copy.txt"));
			FileSystem.MoveFile(transaction, At("moving.txt"), At("moved.txt"));
			FileSystem.SetAttributes(transaction, At("kept.txt"), FileAttributes.ReadOnly);
			FileSystem.CreateHardLink(transaction, At("kept.txt"), At("hard.txt"));
			FileSystem.CreateSymbolicLink(transaction, At("made"), At("soft"), true);

			// Reads inside the transaction already see its own changes.
			Assert.Equal(3, FileSystem.GetAttributes(transaction, At("made/new.txt")).Size);
			Assert.True(FileSystem.GetAttributes(transaction, At("kept.txt")).IsReadOnly);
			// Compared with Prepare's files, the listing shows both deletes, the copy, the move
			// and both links.
			Assert.Equal(new[] { "copy.txt", "hard.txt", "kept.txt", "made", "moved.txt", "soft" },
				FileSystem.FindFiles(transaction, _root, "*").Select(entry => entry.Name).OrderBy(name => name, StringComparer.Ordinal));
			Assert.Empty(FileSystem.FindFiles(transaction, _root, "*.none"));
			return State();
		}

		private string State()
		{
			// Each entry is its path relative to _root; files add "=" plus content, and "!" if
			// read-only. Entries are joined with ";" in ordinal order.
			return string.Join(";", Directory.GetFileSystemEntries(_root, "*", SearchOption.AllDirectories).OrderBy(path => path, StringComparer.Ordinal)
				.Select(path => Path.GetRelativePath(_root, path) + (File.Exists(path) ? "=" + File.ReadAllText(path) + (new FileInfo(path).IsReadOnly ? "!" : "") : "")));
		}

		/// <summary>
		/// Creates what Change deletes, copies, moves and links, so it must run before Change.
		/// </summary>
		private void Prepare()
		{
			File.WriteAllText(At("kept.txt"), "kept");
			File.WriteAllText(At("doomed.txt"), "doomed");
			File.WriteAllText(At("moving.txt"), "moving");
			Directory.CreateDirectory(At("empty"));
		}

		[Fact]
		public void RollbackUndoesAndCommitKeepsEveryOperation()
		{
			Prepare();
			string before = State();
			using (KtmTransaction transaction = new KtmTransaction("undone"))
			{
				Change(transaction);
				transaction.Rollback();
			}
			Assert.Equal(before, State());

			string after;
			using (KtmTransaction transaction = new KtmTransaction("kept"))
			{
				after = Change(transaction);
				transaction.Commit();
				// A committed transaction accepts no further operations.
				Assert.Throws<NativeException>(() => FileSystem.CreateDirectory(transaction, At("late")));
			}
			Assert.Equal(after, State());
			// hard.txt shows "!" because a hard link shares kept.txt's attributes, and
			// soft/new.txt appears because enumeration follows the directory link.
			Assert.Equal("copy.txt=kept;hard.txt=kept!;kept.txt=kept!;made;made/new.txt=new;moved.txt=moving;soft;soft/new.txt=new", after);
		}

		[Fact]
		public void MiniVersionsKeepTheContentOfTheirMoment()
		{
			using (KtmTransaction transaction = new KtmTransaction("miniversions"))
			using (TransactedFileStream stream = FileSystem.CreateFile(transaction, At("mini.txt"), FileMode.CreateNew, FileAccessRights.GenericRead | FileAccessRights.GenericWrite))
			{
				// Each mini version holds the content flushed before it was taken: "one" and then
				// "onetwo", with "three" in neither.
				Write(stream, "one");
				using (TransactedFileStream first = FileSystem.CreateFileMiniVersion(transaction, stream))
				{
					Write(stream, "two");
					using (TransactedFileStream second = FileSystem.CreateFileMiniVersion(transaction, At("mini.txt"), stream.SafeFileHandle))
					{
						Write(stream, "three");
						Assert.True(first.IsTransacted);
						Assert.False(first.CanWrite);
						Assert.Equal("one", Read(first));
						Assert.Equal("onetwo", Read(second));
					}
				}
				using (TransactedFileStream plain = FileSystem.CreateFile(At("plain.txt"), FileMode.Create))
				{
					// A stream opened outside a transaction is refused by both overloads.
					Assert.Throws<ArgumentException>(() => FileSystem.CreateFileMiniVersion(transaction, plain));
					Assert.Throws<NativeException>(() => FileSystem.CreateFileMiniVersion(transaction, At("plain.txt"), plain.SafeFileHandle));
				}
			}
			// The transaction is disposed without Commit, so the file made in it does not survive.
			Assert.False(File.Exists(At("mini.txt")));
		}

		[Fact]
		public void LatestAndCommittedViews()
		{
			File.WriteAllText(At("view.txt"), "before");
			using (KtmTransaction transaction = new KtmTransaction("views"))
			{
				using (TransactedFileStream stream = FileSystem.CreateFile(transaction, At("view.txt"), FileMode.Create, FileAccessRights.GenericWrite))
				{
					Write(stream, "after");
				}
				using (TransactedFileStream stream = FileSystem.CreateFile(transaction, At("view.txt"), FileMode.Append, FileAccessRights.GenericWrite))
				{
					Write(stream, "!");
				}
				// Latest sees this transaction's newest content, while mini version 0 still reads
				// "before".
				Assert.Equal("after!", Read(FileSystem.CreateFile(transaction, At("view.txt"), FileMode.Open, FileAccessRights.GenericRead, FileShare.Read, FileMiniVersionID.Latest)));
				Assert.Equal("before", Read(FileSystem.CreateFile(transaction, At("view.txt"), FileMode.Open, FileAccessRights.GenericRead, FileShare.Read, (FileMiniVersionID)0)));
				transaction.Commit();
			}
			Assert.Equal("after!", File.ReadAllText(At("view.txt")));
		}

		[Fact]
		public void VolumeListsTransactionsTheirFilesAndTheResourceManager()
		{
			File.WriteAllText(At("gone.txt"), "x");
			using (KtmTransaction transaction = new KtmTransaction("listed"))
			{
				FileSystem.DeleteFile(transaction, At("gone.txt"));
				for (int i = 0; i < 5; i++)
				{
					// One deleted file plus five created directories make the six entries checked
					// below.
					FileSystem.CreateDirectory(transaction, At("directory-with-a-long-name-" + i));
				}

				TransactionEntry entry = FileSystem.GetTransactions(_root).Single(item => item.ID == transaction.ID);
				Assert.Equal(TxfTransactionState.Active, entry.State);

				// Names are given from the volume's root.
				int fromRoot = FileSystem.GetVolumeMountPoint(_root).Length;
				TransactionFileEntry[] files = FileSystem.GetTransactionFiles(_root, transaction.ID);
				Assert.Equal(6, files.Length);
				TransactionFileEntry gone = files.Single(file => file.Name == At("gone.txt").Substring(fromRoot));
				Assert.True(gone.IsDeleted && !gone.IsCreated);
				Assert.True(files.Single(file => file.Name == At("directory-with-a-long-name-4").Substring(fromRoot)).IsCreated);

				// The sleep lets OldestTransactionAge reach at least 20.
				Thread.Sleep(20);
				TxfResourceManagerEntry information = FileSystem.GetResorceManagerInfo(_root);
				Assert.Equal(TxfResourceManagerState.Started, information.State);
				Assert.True(information.TransactionCount >= 1);
				Assert.True(information.OldestTransactionAge >= 20);
				Assert.EndsWith("/$TxfLog", information.LogPath);
				transaction.Rollback();
				Assert.DoesNotContain(FileSystem.GetTransactions(_root), item => item.ID == transaction.ID);
			}
			// For a missing folder these queries return null, but an unknown transaction ID on a
			// real folder throws.
			Assert.Null(FileSystem.GetTransactions(At("missing")));
			Assert.Null(FileSystem.GetTransactionFiles(At("missing"), Guid.NewGuid()));
			Assert.Null(FileSystem.GetResorceManagerInfo(At("missing")));
			Assert.Throws<NativeException>(() => FileSystem.GetTransactionFiles(_root, Guid.NewGuid()));
		}
	}
}
