using System.Threading;

namespace RalriNia.Controller.Utilities
{
    /// <summary>
    /// Provides a convenient way to wrap asynchronous operations with cancellation support.
    /// </summary>
    public static class AsyncHelper {
        /// <summary>
        /// A single source is shared by the whole process. While it is null, cancel and check calls
        /// do nothing and report "not cancelled".
        /// </summary>
        private static CancellationTokenSource CancellationTokenSource;

        /// <summary>
        /// Initializes the asynchronous helper with the specified cancellation value.
        /// </summary>
        /// <remarks>Call this method before performing asynchronous operations to ensure that the helper
        /// is properly configured with the desired cancellation behavior.</remarks>
        /// <param name="value">The value that determines cancellation behavior for asynchronous operations performed by the helper.</param>
        public static void Init(CancellationTokenSource value)
        {
            CancellationTokenSource = value;
        }

        /// <summary>
        /// Cleans up AsyncHelper
        /// </summary>
        public static void CleanUp()
        {
            // This only drops the reference. The source is neither cancelled nor disposed here.
            CancellationTokenSource = null;
        }

        public static void CancelToken()
        {
            if (CancellationTokenSource != null)
            {
                CancellationTokenSource.Cancel();
            }
        }

        public static bool IsCancellationRequested()
        {
            if (CancellationTokenSource != null)
            {
                return CancellationTokenSource.Token.IsCancellationRequested;
            }

            return false;
        }

        public static void ThrowIfCancellationRequested()
        {
            if (CancellationTokenSource != null)
            {
                // Throws OperationCanceledException once Cancel has been called on the source
                // passed to Init.
                CancellationTokenSource.Token.ThrowIfCancellationRequested();
            }
        }
    }
}
