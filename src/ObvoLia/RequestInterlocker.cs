/*
 * Passes one pending RequestId between threads; a newer Make overwrites any request not yet taken.
 */
using System.Threading;

namespace ObvoLia
{
    public class RequestInterlocker
    {
        int storedRequest = (int)RequestId.None;

        public RequestId Take()
        {
            // Swapping in None means each stored request is returned only once.
            return (RequestId)Interlocked.Exchange(ref storedRequest,
                (int)RequestId.None);
        }

        public void Make(RequestId request)
        {
            Interlocked.Exchange(ref storedRequest, (int)request);
        }
    }
}
