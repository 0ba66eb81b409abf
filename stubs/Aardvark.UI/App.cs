// Replacement for Aardvark.UI's App and MutableApp: an app runs update for each message in turn, keeps
// the model and its adaptive copy (updated in one transaction through Unpersist.update after each
// batch), starts and stops the jobs of its thread pool, and is served by MutableApp.toWebPart.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Aardvark.Rendering;
using Adaptify;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Suave.Http;

namespace Aardvark.UI
{
    public sealed partial class App<model, amodel, msg>
    {
        public Unpersist<model, amodel> unpersist { get; }
        public model initial { get; }
        public FSharpFunc<model, ThreadPool<msg>> threads { get; }
        public FSharpFunc<model, FSharpFunc<msg, model>> update { get; }
        public FSharpFunc<amodel, DomNode<msg>> view { get; }

        public App(Unpersist<model, amodel> unpersist, model initial, FSharpFunc<model, ThreadPool<msg>> threads,
                   FSharpFunc<model, FSharpFunc<msg, model>> update, FSharpFunc<amodel, DomNode<msg>> view)
        {
            this.unpersist = unpersist;
            this.initial = initial;
            this.threads = threads;
            this.update = update;
            this.view = view;
        }

        /// <summary>Starts the app: returns the adaptive model (kept up to date) and the running app.</summary>
        public Tuple<amodel, MutableApp<model, msg>> startAndGetState()
        {
            var state = unpersist.init.Invoke(initial);
            var running = new RunningApp(this, state);
            var app = new MutableApp<model, msg>(view.Invoke(state),
                FuncConvert.FromFunc<Guid, IEnumerable<msg>, Unit>((session, messages) => { running.Post(messages); return null; }),
                () => running.Model);
            running.Post(new msg[0]);
            return Tuple.Create(state, app);
        }

        sealed class RunningApp
        {
            readonly App<model, amodel, msg> app;
            readonly amodel state;
            readonly object gate = new object();
            readonly List<msg> pending = new List<msg>();
            readonly Dictionary<string, IDisposable> jobs = new Dictionary<string, IDisposable>();
            readonly FSharpFunc<msg, Unit> emit;
            internal model Model;

            internal RunningApp(App<model, amodel, msg> app, amodel state)
            {
                this.app = app;
                this.state = state;
                Model = app.initial;
                emit = FuncConvert.FromFunc<msg, Unit>(m => { Post(new[] { m }); return null; });
            }

            /// <summary>
            /// Applies the messages. A message sent while this thread is applying (from update, a
            /// job's start) waits in the queue and is applied after the current one; other threads
            /// wait for their turn.
            /// </summary>
            internal void Post(IEnumerable<msg> messages)
            {
                if (Monitor.IsEntered(gate))
                {
                    pending.AddRange(messages);
                    return;
                }
                lock (gate)
                {
                    pending.AddRange(messages);
                    do
                    {
                        while (pending.Count > 0)
                        {
                            var m = pending[0];
                            pending.RemoveAt(0);
                            Model = FSharpFunc<model, msg>.InvokeFast(app.update, Model, m);
                        }
                        var current = Model;
                        TransactionModule.transact(FuncConvert.FromFunc<Unit, Unit>(_ => FSharpFunc<amodel, model>.InvokeFast(app.unpersist.update, state, current)));
                        UpdateJobs(app.threads.Invoke(current));
                    } while (pending.Count > 0);
                }
            }

            void UpdateJobs(ThreadPool<msg> pool)
            {
                var wanted = pool.Store;
                foreach (var id in jobs.Keys.ToArray())
                {
                    if (wanted.ContainsKey(id)) continue;
                    jobs[id].Dispose();
                    jobs.Remove(id);
                }
                foreach (var job in wanted)
                {
                    if (jobs.ContainsKey(job.Key)) continue;
                    var cts = new System.Threading.CancellationTokenSource();
                    var list = job.Value;
                    System.Threading.Tasks.Task.Run(() => list.Start(m => emit.Invoke(m), cts.Token));
                    jobs[job.Key] = new Job(cts);
                }
            }
        }
    }

    /// <summary>A started job of the thread pool: disposing it cancels the job.</summary>
    sealed class Job : IDisposable
    {
        readonly System.Threading.CancellationTokenSource cts;
        public Job(System.Threading.CancellationTokenSource cts) { this.cts = cts; }
        public void Dispose() { cts.Cancel(); cts.Dispose(); }
    }

    /// <summary>A running app: its adaptive view and the function that feeds it messages (per session).</summary>
    public sealed partial class MutableApp<model, msg>
    {
        readonly Func<model> current;

        public DomNode<msg> ui { get; }
        public FSharpFunc<Guid, FSharpFunc<IEnumerable<msg>, Unit>> update { get; }
        /// <summary>The model after the messages applied so far.</summary>
        public model Model => current();

        internal MutableApp(DomNode<msg> ui, FSharpFunc<Guid, FSharpFunc<IEnumerable<msg>, Unit>> update, Func<model> current)
        {
            this.ui = ui;
            this.update = update;
            this.current = current;
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class MutableApp
    {
        /// <summary>
        /// Serves the app: GET / gives the view as HTML (the PageNode chooses by the query), POST /event
        /// (form or query fields id, name, arg...) sends a control's event, GET /version changes whenever
        /// a served page changed. The runtime and compression flag serve no purpose here (no render controls).
        /// </summary>
        public static FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>> toWebPart<model, msg>(IRuntime runtime, bool useGpuCompression, MutableApp<model, msg> app) =>
            new Aardvark.Service.AppService<model, msg>(app).WebPart;
    }
}
