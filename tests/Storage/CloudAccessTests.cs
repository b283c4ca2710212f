/*
 * Covers the cloud access types. Credentials open a session on the repository address, an account
 * is checked for the storage entitlement, and the attachment download settings keep their three
 * flags. The semaphore test takes both slots, queues two more waiters and releases one slot at a
 * time to show that waiters get in in the order they arrived.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telerik.TestStudio.Shared;
using Telerik.TestStudio.Shared.Storage.Cloud;
using Xunit;

namespace Tests.Storage
{
    public class CloudAccessTests
    {
        [Fact]
        public void CredentialsMakeSessionsAndOnlyTheStorageEntitlementAuthorises()
        {
            var credentials = new CloudStorageCredentials(new Uri("http://storage.example/api/"));
            Assert.Equal("http://storage.example/api/", Assert.IsType<CloudStorageSession>(credentials.CreateStorageSession()).RepositoryUri);

            // An account with no entitlements is not authorised. Of the ids tried only 1 grants
            // access, and one such entry among others is enough.
            Assert.False(new CloudAccount().IsAuthorizedForCloudStorage());
            Assert.False(new CloudAccount { Entitlements = new List<EntitlementObject> { new EntitlementObject { EntitlementId = 2 } } }.IsAuthorizedForCloudStorage());
            Assert.True(new CloudAccount { Entitlements = new List<EntitlementObject> { new EntitlementObject { EntitlementId = 2 }, new EntitlementObject { EntitlementId = 1 } } }.IsAuthorizedForCloudStorage());

            // The constructor flags map in order to getting, deserializing and closing the streams
            // of attachments.
            var settings = new AttachmentDownloadSettings(true, false, true);
            Assert.Equal((true, false, true), (settings.ShouldGetAttachments, settings.ShouldDeserializeAttachments, settings.ShouldCloseAttachmentStreams));
        }

        [Fact]
        public async Task SemaphoreLetsWaitersInOneAtATimeInOrder()
        {
            var semaphore = new AsyncSemaphore(2);
            await semaphore.WaitOne();
            await semaphore.WaitOne();
            var order = new List<int>();
            // Both slots are already held, so these waits stay pending and are counted in
            // TasksWaitingForResource. Each Release lets the earliest of them through.
            Task third = semaphore.WaitOne().ContinueWith(_ => order.Add(3));
            Task fourth = semaphore.WaitOne().ContinueWith(_ => order.Add(4));

            Assert.False(third.IsCompleted);
            Assert.Equal(2, semaphore.TasksWaitingForResource);
            semaphore.Release();
            await third;
            Assert.False(fourth.IsCompleted);
            semaphore.Release();
            await fourth;
            Assert.Equal(new[] { 3, 4 }, order);
            Assert.Equal(0, semaphore.TasksWaitingForResource);
            // A count of zero is rejected when the semaphore is built.
            Assert.Throws<ArgumentOutOfRangeException>(() => new AsyncSemaphore(0));
        }
    }
}
