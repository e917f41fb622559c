/*
 * A disposable progress reporter that raises ProgressChanged and hands out further reporters
 * through its Get overloads.
 */
using System;

namespace Interfaces.Core
{
    public interface ICumulatedProgress : IProgress<int>, IDisposable
    {
        event EventHandler<int> ProgressChanged;

        int Count { get; set; }

        ICumulatedProgress Get(int minVal, int maxVal);

        IProgress<int> Get();
    }
}
