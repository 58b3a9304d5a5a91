/*
 * Runs an asynchronous operation through a fixed retry loop and, when the caller allows it, one
 * failover pass. If every attempt fails, it asks whether to retry, runs the switch action, then
 * repeats the whole loop once.
 */
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace REST
{
    public static class AsyncRetryHelper
    {
        /// <summary>
        /// In the worst case the operation is called 2 × (retryCount + 1) times. doRetry is checked
        /// only once, so failures after the switch propagate to the caller.
        /// </summary>
        public static async Task<T> RetryOnExceptionAsync<T>(Func<Task<T>> operation, Func<bool> doRetry, Action beforeRetry, int retryCount = 2)
        {
            try
            {
                return await RetryOnExceptionAsync(operation, retryCount);
            }
            catch (Exception ex) when (doRetry())
            {
                Log.Warning(ex, "Current active RestURL failed. Switching to alternative URL");
                beforeRetry();
                return await RetryOnExceptionAsync(operation, retryCount);
            }
        }

        private static async Task<T> RetryOnExceptionAsync<T>(Func<Task<T>> operation, int retryCount = 2)
        {
          
            for (var i = 0; i <= retryCount; i++)
            {
                try
                {
                  return await operation();
                }
                catch (Exception ex)
                {
                  // The delay grows with the attempt index: with retryCount 2, failures wait 100
                  // ms and then 1100 ms, and the third failure is rethrown without waiting.
                  var retryIn = 100 + (i * 1000);
                  Log.Warning(ex, string.Format("AddIn RestURL is not responding (Retry in {0} ms)", retryIn));

                  if (i == retryCount)
                    {
                    throw;
                    }
                    
                  Thread.Sleep(retryIn);
                }
            }
            // Reached only when retryCount is negative, because then the loop makes no attempt.
            throw new Exception("unexpected error when trying to connect to the IXNEBEX AddIn REST API");
        }
    }
}
