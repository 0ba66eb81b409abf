// Replacement for Aardvark.UI's thread pool (shared part: what App needs to run an app's background
// jobs; the Proc/ThreadPool helper owns these types and ThreadPoolModule).
using System;
using Microsoft.FSharp.Core;

namespace FSharp.Data.Adaptive
{
    /// <summary>The background jobs of a model, by id. App starts the ids that appear and stops those that go.</summary>
    [Serializable]
    public sealed partial class ThreadPool<T>
    {
        public FSharpHashMap<string, Command<T>> store { get; }

        public ThreadPool(FSharpHashMap<string, Command<T>> store) { this.store = store; }

        public static ThreadPool<T> Empty { get; } = new ThreadPool<T>(FSharpHashMap<string, Command<T>>.Empty);
    }

    /// <summary>A background job: Start runs it, sending its messages to emit; disposing the result stops it.</summary>
    public abstract partial class Command<T>
    {
        public abstract IDisposable Start(FSharpFunc<T, Unit> emit);
    }
}
