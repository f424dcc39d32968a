/*
 * Holds one process-wide cancellation source. An operation registers it before running and clears
 * it afterwards, so other code can cancel or poll that operation without holding a reference to
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Threading;

public static class CancellationManager
{
    /// <summary>
    /// While this is null, every member below does nothing and IsCancellationRequested returns
    /// false.
    /// </summary>
    private static CancellationTokenSource _cancellationTokenSource;

    public static void SetCancellationSource(CancellationTokenSource cancellationTokenSource)
    {
        _cancellationTokenSource = cancellationTokenSource;
    }

    public static void ClearCancellationSource()
    {
        _cancellationTokenSource = null;
    }

    public static void CancelOperation()
    {
        _cancellationTokenSource?.Cancel();
    }

    public static bool IsCancellationRequested()
    {
        return _cancellationTokenSource?.Token.IsCancellationRequested ?? false;
    }

    public static void ThrowIfCancellationRequested()
    {
        _cancellationTokenSource?.Token.ThrowIfCancellationRequested();
    }
}
