/*
 * Immutable payload for JDevice.ProgressChanged carrying the stage text, the percentage and a
 * completion flag. IsCompleted defaults to false when it is not given.
 */
using System;

namespace RalveRio.Model.Helper;

public class ProgressEventArgs : EventArgs
{
    private readonly string _currentStage;
    private readonly int _progressPercentage;
    private readonly bool _isCompleted;

    public string CurrentStage => _currentStage;
    public int ProgressPercentage => _progressPercentage;
    public bool IsCompleted => _isCompleted;

    public ProgressEventArgs(string currentStage, int progressPercentage, bool isCompleted = false)
    {
        _currentStage = currentStage;
        _progressPercentage = progressPercentage;
        _isCompleted = isCompleted;
    }
}
