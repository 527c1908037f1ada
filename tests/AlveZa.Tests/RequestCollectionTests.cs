/*
 * Checks RequestCollection in two ways. With a client of a running BaseServer, adding a request
 * raises RequestAdded, puts the request in its client's requests and stamps lastRequestTime, and
 * removing it undoes both. Without a client, ByGUID picks the newest of requests that share a
 * GUID, and the indexer gives null outside the list.
 */
using AlveZa.Components.Communications;

namespace AlveZa.Tests
{
    public class RequestCollectionTests
    {
        [Fact]
        public void AddLinksTheClientAndRemoveUnlinksIt()
        {
            var server = new BaseServer { Port = ServerTests.FreePort() };
            server.StartServer();
            try
            {
                // ConnectedUser waits up to five seconds for the server's ClientConnected and
                // returns that UserConnection.
                var user = ServerTests.ConnectedUser(server, out var client);
                var requests = new RequestCollection();
                Request added = null;
                requests.RequestAdded += (sender, request) => added = request;
                var first = new Request { Client = user };

                requests.Add(first);

                Assert.Same(first, added);
                Assert.Same(first, Assert.Single(user.requests));
                Assert.NotEqual(default, user.lastRequestTime);

                requests.Remove(first);
                Assert.Empty(requests);
                Assert.Empty(user.requests);
                client.Close();
            }
            finally
            {
                server.StopServer();
            }
        }

        [Fact]
        public void ByGuidFindsTheNewestMatchAndTheIndexerGivesNullOutOfRange()
        {
            var requests = new RequestCollection();
            var older = new Request();
            // Copying older's GUID makes two requests share it. The request added between them
            // checks that the later addition wins, not the nearer one.
            var newer = new Request { GUID = older.GUID };
            requests.Add(older);
            requests.Add(new Request());
            requests.Add(newer);

            Assert.Same(newer, requests.ByGUID(older.GUID.ToString()));
            Assert.Null(requests.ByGUID(System.Guid.NewGuid().ToString()));
            Assert.Same(older, requests[0]);
            // Index 3 is one past the three requests added, and -1 is before the first; both give
            // null instead of throwing.
            Assert.Null(requests[3]);
            Assert.Null(requests[-1]);
        }
    }
}
