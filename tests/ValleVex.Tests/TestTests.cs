/*
 * Checks IsValidResponse against each branch of its rule: a success code, a 404 with and without
 * Is404ValidResponse, a non-404 error with the flag set, and no response at all.
 */
using System.Net;
using System.Net.Http;
using ValleVex.ViewModel;
using Xunit;

namespace ValleVex.Tests
{
    public class TestTests
    {
        [Fact]
        public void IsValidResponse_AcceptsSuccessAndA404OnlyWhereItIsValid()
        {
            Assert.True(new Test() { HttpResponseMessage = new HttpResponseMessage(HttpStatusCode.OK) }.IsValidResponse);
            Assert.False(new Test() { HttpResponseMessage = new HttpResponseMessage(HttpStatusCode.NotFound) }.IsValidResponse);
            Assert.True(new Test() { Is404ValidResponse = true, HttpResponseMessage = new HttpResponseMessage(HttpStatusCode.NotFound) }.IsValidResponse);
            Assert.False(new Test() { Is404ValidResponse = true, HttpResponseMessage = new HttpResponseMessage(HttpStatusCode.InternalServerError) }.IsValidResponse);
            // Without an HttpResponseMessage the flag alone is not enough, and the null check
            // yields false.
            Assert.False(new Test() { Is404ValidResponse = true }.IsValidResponse);
        }
    }
}
