/*
 * Tests the Ktm wrappers. It covers transaction lifecycles (commit, rollback, their asynchronous
 * forms, opening by ID) and transaction managers opened by log file and by ID. It also covers the
 * notifications a resource manager receives while a transaction commits or rolls back, and
 * registry keys whose changes follow a transaction's outcome. Expect waits for the next
 * notification and checks its type. The enlistment tests answer each notification before the
 * transaction moves on to the next phase.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Privivio.Platform;
using Xunit;

namespace Privivio.Tests
{
	using NativeException = Privivio.Platform.NativeException;

	public class KtmTests
	{
		/// <summary>
		/// Waits up to 5000 ms. A null result means nothing arrived in time, which fails NotNull
		/// before the type is checked.
		/// </summary>
		private static void Expect(KtmResourceManager resourceManager, KtmEnlistmentNotificationType type)
		{
			KtmNotificationInfo notification = resourceManager.GetNotification(5000);
			Assert.NotNull(notification);
			Assert.Equal(type, notification.Type);
		}

		[Fact]
		public void TransactionsCommitRollBackAndOpen()
		{
			Assert.Null(KtmTransaction.GetCurrent());
			using (KtmTransaction transaction = new KtmTransaction(null, false, 60000, "first"))
			{
				Assert.NotEqual(Guid.Empty, transaction.ID);
				KtmTransactionInfo info = transaction.Info;
				// Info reports the constructor's description and timeout, and an Undetermined
				// outcome while the transaction is open.
				Assert.Equal(new object[] { "first", 60000, KtmTransactionOutcome.Undetermined }, new object[] { info.Description, info.Timeout, info.Outcome });

				// The description is applied, but the Aborted outcome is not: a second handle
				// opened by ID still sees Undetermined.
				transaction.Info = new KtmTransactionInfo("renamed", 0, KtmTransactionOutcome.Aborted);
				using (KtmTransaction opened = new KtmTransaction(transaction.ID, KtmTransactionAccessRights.AllAccess))
				{
					Assert.Equal(transaction.ID, opened.ID);
					Assert.Equal("renamed", opened.Info.Description);
					Assert.Equal(KtmTransactionOutcome.Undetermined, opened.Info.Outcome);
					// Committing through the second handle commits the shared transaction. The
					// first handle then reports Commited, and both a second commit and a rollback
					// fail.
					opened.Commit();
				}
				Assert.Equal(KtmTransactionOutcome.Commited, transaction.Info.Outcome);
				NativeException error = Assert.Throws<NativeException>(() => transaction.Commit());
				Assert.Equal("The transaction has already been committed.", error.Message);
				Assert.Throws<NativeException>(() => transaction.Rollback());
			}

			using (KtmTransaction transaction = new KtmTransaction("second"))
			{
				// With no enlistments, the outcome is already set when Info is read right after
				// the asynchronous call.
				transaction.RollbackAsync();
				Assert.Equal(KtmTransactionOutcome.Aborted, transaction.Info.Outcome);
				Assert.Throws<NativeException>(() => transaction.CommitAsync());
			}
			using (KtmTransaction transaction = new KtmTransaction("third"))
			{
				transaction.CommitAsync();
				Assert.Equal(KtmTransactionOutcome.Commited, transaction.Info.Outcome);
				// Dispose inside the using block makes ID throw ObjectDisposedException, and the
				// using's own second Dispose passes without error.
				transaction.Dispose();
				Assert.Throws<ObjectDisposedException>(() => transaction.ID);
			}
			// Opening an unknown transaction ID fails, and so does committing
			// KtmTransaction.Empty.
			Assert.Throws<NativeException>(() => new KtmTransaction(Guid.NewGuid(), KtmTransactionAccessRights.AllAccess));
			Assert.Throws<NativeException>(() => KtmTransaction.Empty.Commit());
		}

		[Fact]
		public void TransactionManagersOpenByLogFileAndId()
		{
			// A unique log name in the temp folder. The finally deletes it whether or not the
			// asserts pass.
			string log = Path.Combine(Path.GetTempPath(), "privivio-" + Guid.NewGuid().ToString("N") + ".log");
			try
			{
				using (KtmTransactionManager manager = new KtmTransactionManager(log))
				using (KtmTransactionManager byLog = new KtmTransactionManager(log, KtmTransactionManagerAccessRights.AllAccess))
				using (KtmTransactionManager byId = new KtmTransactionManager(manager.ID, KtmTransactionManagerAccessRights.AllAccess))
				{
					Assert.Equal(manager.ID, byLog.ID);
					Assert.Equal(manager.ID, byId.ID);
					// CurrentClock reads 0 for the freshly created log.
					Assert.Equal(0L, byLog.CurrentClock);
				}
				// Creating a new manager on a log file that already exists fails.
				Assert.Throws<NativeException>(() => new KtmTransactionManager(log));
			}
			finally
			{
				File.Delete(log);
			}
			using (KtmTransactionManager manager = new KtmTransactionManager(null, null, true))
			{
				Assert.NotEqual(Guid.Empty, manager.ID);
			}
			Assert.Throws<NativeException>(() => new KtmTransactionManager(Guid.NewGuid(), KtmTransactionManagerAccessRights.AllAccess));
		}

		[Fact]
		public void CommitRunsThroughTheEnlistmentsPhases()
		{
			Guid id = Guid.NewGuid();
			using (KtmTransactionManager manager = new KtmTransactionManager(null, null, true))
			using (KtmResourceManager resourceManager = new KtmResourceManager(manager, id, "resources"))
			using (KtmTransaction transaction = new KtmTransaction("two-phase"))
			using (KtmEnlistment enlistment = new KtmEnlistment(resourceManager, transaction))
			using (KtmEnlistment readOnly = new KtmEnlistment(resourceManager, transaction))
			{
				Assert.Equal(id, resourceManager.ID);
				Assert.Null(resourceManager.GetNotification(50));
				// readOnly declares itself read-only, and afterwards only one notification per
				// phase arrives. PrepareComplete before any Prepare notification fails.
				readOnly.ReadOnly();
				Assert.Throws<NativeException>(() => enlistment.PrepareComplete());

				long clock = manager.CurrentClock;
				// Commit waits for the enlistment's answers, so it runs on another task while this
				// thread answers each notification in order.
				Task commit = Task.Run(() => transaction.Commit());
				Expect(resourceManager, KtmEnlistmentNotificationType.PrePrepare);
				enlistment.PrePrepareComplete();
				Expect(resourceManager, KtmEnlistmentNotificationType.Prepare);
				// The commit is still waiting for the prepare answer.
				Assert.False(commit.IsCompleted);
				// The clock is given as current plus 10, and the Commit notification is expected
				// at clock + 13.
				enlistment.PrepareComplete(manager.CurrentClock + 10);
				KtmNotificationInfo last = resourceManager.GetNotification(5000);
				Assert.Equal(KtmEnlistmentNotificationType.Commit, last.Type);
				Assert.Equal(clock + 13, last.VirtualClock);
				enlistment.CommitComplete();

				// After CommitComplete the blocked Commit returns within five seconds, and no
				// notification is left.
				Assert.True(commit.Wait(5000));
				Assert.Equal(KtmTransactionOutcome.Commited, transaction.Info.Outcome);
				Assert.Null(resourceManager.GetNotification(50));

				// Opening the resource manager by its ID and the enlistment by its ID reaches the
				// same enlistment.
				using (KtmResourceManager opened = new KtmResourceManager(manager, id, KtmResourceManagerAccessRights.AllAccess))
				using (KtmEnlistment again = new KtmEnlistment(opened, enlistment.ID, KtmEnlistmentAccessRights.AllAccess))
				{
					Assert.Equal(enlistment.ID, again.ID);
				}
			}
		}

		[Fact]
		public void RollbackReachesTheEnlistments()
		{
			using (KtmTransactionManager manager = new KtmTransactionManager(null, null, true))
			using (KtmResourceManager resourceManager = new KtmResourceManager(manager, Guid.NewGuid(), "resources"))
			using (KtmTransaction transaction = new KtmTransaction("rollback"))
			using (KtmEnlistment enlistment = new KtmEnlistment(resourceManager, transaction))
			{
				// CommitAsync returns at once. The enlistment answers PrePrepare with Rollback,
				// which aborts the transaction and brings a Rollback notification.
				transaction.CommitAsync();
				Expect(resourceManager, KtmEnlistmentNotificationType.PrePrepare);
				enlistment.Rollback();
				Expect(resourceManager, KtmEnlistmentNotificationType.Rollback);
				enlistment.RollbackComplete();
				Assert.Equal(KtmTransactionOutcome.Aborted, transaction.Info.Outcome);
				// Enlisting in a transaction that has already ended fails.
				Assert.Throws<NativeException>(() => new KtmEnlistment(resourceManager, transaction));
			}
		}

		[Fact]
		public void TransactedRegistryKeysFollowTheOutcome()
		{
			// A unique key under the current user's Software key keeps runs apart.
			string path = @"Software\PrivivioTests\" + Guid.NewGuid().ToString("N");
			using (RegistryKey key = Registry.CurrentUserKey.Create(path, RegistryAccessRights.GenericAll))
			{
				key.SetValue(null, new RegistryValueInfo("kept", 1));
			}

			using (KtmTransaction transaction = new KtmTransaction("kept"))
			{
				using (RegistryKey key = Registry.CurrentUserKey.Open(transaction, path, RegistryAccessRights.GenericAll))
				{
					key.SetValue(null, new RegistryValueInfo("added", 2));
					transaction.Commit();
					// The handle was opened inside the now-committed transaction, so further
					// writes through it fail.
					Assert.Throws<NativeException>(() => key.SetValue(null, new RegistryValueInfo("late", 3)));
				}
			}
			using (KtmTransaction transaction = new KtmTransaction("undone"))
			{
				using (RegistryKey key = Registry.CurrentUserKey.Open(transaction, path, RegistryAccessRights.GenericAll))
				{
					key.SetValue(null, new RegistryValueInfo("kept", 9));
					key.ValueInfos.Remove("added");
					using (key.Create(transaction, "child", RegistryAccessRights.GenericAll)) { }
				}
				Registry.CurrentUserKey.Create(transaction, path + @"\other", RegistryAccessRights.GenericAll).Dispose();
				Registry.CurrentUserKey.Delete(transaction, path + @"\other");
				// Rollback undoes the changed value, the removed "added" value and the child key.
				// The check below therefore sees 1, 2 and no subkeys.
				transaction.Rollback();
			}
			using (RegistryKey key = Registry.CurrentUserKey.Open(path, RegistryAccessRights.GenericAll))
			{
				Assert.Equal(1, key.GetValue(null, "kept").GetInt32());
				Assert.Equal(2, key.GetValue(null, "added").GetInt32());
				Assert.Empty(key.KeyInfos);
			}

			using (KtmTransaction transaction = new KtmTransaction("deleted"))
			{
				Registry.CurrentUserKey.Delete(transaction, path);
				// The uncommitted delete already hides the key from a non-transacted open. The
				// transaction is disposed without Commit, so afterwards the key is back with its
				// value.
				Assert.Throws<NativeException>(() => Registry.CurrentUserKey.Open(path, RegistryAccessRights.GenericRead));
			}
			using (RegistryKey key = Registry.CurrentUserKey.Open(path, RegistryAccessRights.GenericRead))
			{
				Assert.Equal(1, key.GetValue(null, "kept").GetInt32());
			}
		}
	}
}
