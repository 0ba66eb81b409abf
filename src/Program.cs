/*
 * Holds the stereo volume viewer's startup helpers and the many small function objects its
 * rendering setup is built from. parseArgs folds command-line tokens into an immutable Args
 * record, and the entry point passes argv on to runStereoViewer. Most other types are closures
 * over shared state: the update callback that feeds VolumeViewer messages into the model, the
 * adaptive model settings, the window, the offler object, and ref cells such as the last cursor
 * name and a dirty flag guarded by a lock. Scene-graph wrappers, effect lists and projection
 * helpers assemble the scene, and Shader defines the FShade records and quotation-based shaders
 * they use.
 */
using System;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Quotations;
using FSharp.Data.Adaptive;
using Aardvark.Base;
using Aardvark.Rendering;

public static partial class Program
{
    /// <summary>
    /// Mixes hash into seed: the seed shifted left by 6 and the seed shifted right by 2 are added
    /// to hash, and the constant is added last. Example: seed 0 and hash 5 give -1640531527 + 5 =
    /// -1640531522. The record GetHashCode methods call this once per field starting from 0, so
    /// changing the field order changes every hash.
    /// </summary>
    private static int CombineHash(int seed, int hash)
    {
        return -1640531527 + (hash + ((seed << 6) + (seed >> 2)));
    }

    /// <summary>
    /// Builds an F# printf format from the string and applies it to a single value. The format must
    /// therefore contain exactly one placeholder that accepts T, such as "%A" or "%+A".
    /// </summary>
    private static string Format<T>(string format, T value)
    {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<T, string>, Unit, string, string, T>(format)).Invoke(value);
    }

    /// <summary>
    /// Orders two Args by file name, then by stereo flag, then by the server, key and user options
    /// using F# generic comparison. Each step returns at the first non-zero result. The transfer
    /// field is not compared here; CompareTo compares it before calling this method.
    /// </summary>
    internal static int CompareArgs(Program.Args @this, Program.Args obj, Unit unitVar)
    {
        // Ordinal comparison works on UTF-16 code units and ignores culture and case rules, so "B"
        // sorts before "a".
        int num = string.CompareOrdinal(@this.fileValue, obj.fileValue);
        if (num < 0)
        {
            return num;
        }
        if (num > 0)
        {
            return num;
        }

        int num2;
        bool objTemp = @this.stereoValue;
        bool objTemp2 = obj.stereoValue;
        // Booleans are compared as 0 and 1, so false sorts before true, and num2 ends up as -1, 0
        // or 1.
        if ((objTemp ? 1 : 0) < (objTemp2 ? 1 : 0))
        {
            num2 = -1;
        }
        else
        {
            num2 = (objTemp ? 1 : 0) > (objTemp2 ? 1 : 0) ? 1 : 0;
        }
        if (num2 < 0)
        {
            return num2;
        }
        if (num2 > 0)
        {
            return num2;
        }

        // F# generic comparison puts None before any Some and compares two Some values by their
        // strings.
        int num3 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, @this.serverValue, obj.serverValue);
        if (num3 < 0)
        {
            return num3;
        }
        if (num3 > 0)
        {
            return num3;
        }

        int num4 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, @this.keyValue, obj.keyValue);
        if (num4 < 0)
        {
            return num4;
        }
        if (num4 > 0)
        {
            return num4;
        }

        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, @this.userValue, obj.userValue);
    }

    /// <summary>
    /// Same ordering as CompareArgs, but server, key and user are compared with the supplied
    /// comparer, which IStructuralComparable.CompareTo requires.
    /// </summary>
    internal static int CompareArgsWithComparer(System.Collections.IComparer comp, Program.Args @this, Program.Args objTemp, Unit unitVar)
    {
        int num = string.CompareOrdinal(@this.fileValue, objTemp.fileValue);
        if (num < 0)
        {
            return num;
        }
        if (num > 0)
        {
            return num;
        }

        int num2;
        bool objTemp2 = @this.stereoValue;
        bool objTemp3 = objTemp.stereoValue;
        if ((objTemp2 ? 1 : 0) < (objTemp3 ? 1 : 0))
        {
            num2 = -1;
        }
        else
        {
            num2 = (objTemp2 ? 1 : 0) > (objTemp3 ? 1 : 0) ? 1 : 0;
        }
        if (num2 < 0)
        {
            return num2;
        }
        if (num2 > 0)
        {
            return num2;
        }

        int num3 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.serverValue, objTemp.serverValue);
        if (num3 < 0)
        {
            return num3;
        }
        if (num3 > 0)
        {
            return num3;
        }

        int num4 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.keyValue, objTemp.keyValue);
        if (num4 < 0)
        {
            return num4;
        }
        if (num4 > 0)
        {
            return num4;
        }

        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.userValue, objTemp.userValue);
    }

    /// <summary>
    /// Folds command-line tokens into current from left to right and returns the final record; a
    /// later token overwrites an earlier one. Example: ["--server"; "s"; "vol"; "--no-stereo"]
    /// gives server Some "s", file "vol" and stereo false, while transfer, key and user keep their
    /// values from current.
    /// </summary>
    public static Args parseArgs(Args current, FSharpList<string> args)
    {
        // A non-null tail means the list still has a head; the empty list has a null tail and ends
        // the loop.
        while (args.TailOrNull != null)
        {
            string head = args.HeadOrDefault;
            FSharpList<string> rest = args.TailOrNull;

            // --no-stereo takes no value and consumes a single token.
            if (String.Equals(head, "--no-stereo"))
            {
                // Every option builds a new record that copies the other five fields unchanged.
                current = new Args(current.transferValue, current.fileValue, false, current.serverValue, current.keyValue, current.userValue);
                args = rest;
                continue;
            }

            // Options that take a value are recognised only when another token follows. That next
            // token is taken as the value even if it starts with '-'.
            if (rest.TailOrNull != null)
            {
                string value = rest.HeadOrDefault;

                if (String.Equals(head, "--server"))
                {
                    current = new Args(current.transferValue, current.fileValue, current.stereoValue, FSharpOption<string>.Some(value), current.keyValue, current.userValue);
                    // Skips both the option and its value.
                    args = rest.TailOrNull;
                    continue;
                }
                if (String.Equals(head, "--key"))
                {
                    current = new Args(current.transferValue, current.fileValue, current.stereoValue, current.serverValue, FSharpOption<string>.Some(value), current.userValue);
                    args = rest.TailOrNull;
                    continue;
                }
                if (String.Equals(head, "--user"))
                {
                    current = new Args(current.transferValue, current.fileValue, current.stereoValue, current.serverValue, current.keyValue, FSharpOption<string>.Some(value));
                    args = rest.TailOrNull;
                    continue;
                }
                // -t fills the transfer field.
                if (String.Equals(head, "-t"))
                {
                    current = new Args(FSharpOption<string>.Some(value), current.fileValue, current.stereoValue, current.serverValue, current.keyValue, current.userValue);
                    args = rest.TailOrNull;
                    continue;
                }
            }

            // Reached by unknown flags and by a value-taking option given as the last token; both
            // are warned about and skipped. Any token that does not start with '-' becomes the
            // file, so when there are several bare tokens the last one wins.
            if (head.StartsWith("-"))
            {
                Report.Warn("{0}", "unknown option " + head);
            }
            else
            {
                current = new Args(current.transferValue, head, current.stereoValue, current.serverValue, current.keyValue, current.userValue);
            }
            // A warned or bare token consumes exactly one token.
            args = rest;
        }

        return current;
    }

    /// <summary>
    /// Kills every running process whose name matches the literal passed to GetProcessesByName.
    /// With no matches it does nothing and logs nothing.
    /// </summary>
    public static void killAardium()
    {
        System.Diagnostics.Process[] aardiums = System.Diagnostics.Process.GetProcessesByName("Aardium");

        if (aardiums.Length > 0)
        {
            Report.Line("{0}", "killing " + aardiums.Length + " processes");

            for (int i = 0; i < aardiums.Length; i = i + 1)
            {
                System.Diagnostics.Process item = aardiums[i];

                try
                {
                    // Kill can throw, for example when the process has already exited or access is
                    // denied. Each failure is caught and logged, so the remaining processes are
                    // still tried.
                    item.Kill();
                }
                catch (Exception)
                {
                    Report.Warn("{0}", "could not kill process");
                }
            }
        }
    }

    /// <summary>
    /// Applies a cursor name to the window. The name is stored in last first, so CursorCallback can
    /// later re-apply the same name when the 3D cursor changes.
    /// </summary>
    internal static void ApplyCursor(Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win, VolumeViewer.AdaptiveModel settings, FSharpRef<string> last, string a)
    {
        last.contents = a;
        // For "none" the result depends on the model: with no 3D cursor position the default arrow
        // is shown, and with a position the system cursor is hidden.
        if (String.Equals(a, "none"))
        {
            // Reading at AdaptiveToken.Top returns the current value without adding a dependency.
            if (((IAdaptiveValue<FSharpOption<VolumeViewer.Position>>)settings._cursor_).GetValue(AdaptiveToken.Top) == null)
            {
                win.win.Cursor = Aardvark.Application.Cursor.Default;
            }
            else
            {
                win.win.Cursor = Aardvark.Application.Cursor.None;
            }
        }
        else if (String.Equals(a, "pointer"))
        {
            win.win.Cursor = Aardvark.Application.Cursor.Hand;
        }
        else if (String.Equals(a, "default"))
        {
            win.win.Cursor = Aardvark.Application.Cursor.Default;
        }
        else
        {
            // Any other name is logged with its value and falls back to the default cursor.
            Report.Warn("{0}", Format("strange cursor: %A", a));
            win.win.Cursor = Aardvark.Application.Cursor.Default;
        }
    }

    /// <summary>
    /// Blocks until another thread sets dirty, then brings the offler object to the window's
    /// current render size. Monitor.Wait releases l and takes it back before returning, so the
    /// caller must already hold the lock on l. The thread that sets dirty must also pulse l, or
    /// this wait never returns.
    /// </summary>
    internal static void ResizeOnRender(Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win, Offler.Offler offler, object l, FSharpRef<bool> dirty, Unit unitVar0)
    {
        // The loop guards against returning from Wait while dirty is still false.
        while (!dirty.contents)
        {
            System.Threading.Monitor.Wait(l);
        }
        // Cleared while the lock is held, so one signal leads to one size check.
        dirty.contents = false;

        V2i source = win.renderSize.GetValue(AdaptiveToken.Top);
        // Each axis is clamped to at least 1, so a render size of (0, 0) becomes (1, 1).
        V2i x = V2i.Max(V2i.II, source);
        // Resizes only when the size actually differs, so a signal without a size change does no
        // work.
        if ((x.X != offler.Width) || (x.Y != offler.Height))
        {
            Report.Warn("{0}", Format("resize: %A", x));
            // One warning is logged for every resize that is carried out.
            offler.Resize(x.X, x.Y);
        }
    }

    /// <summary>
    /// Entry point. STAThread makes the main thread a single-threaded COM apartment, and the result
    /// of runStereoViewer becomes the process exit code.
    /// </summary>
    [STAThread]
    public static int main(string[] argv)
    {
        return Program.runStereoViewer(argv);
    }

    /// <summary>
    /// Immutable options record with F# structural equality, hashing and ordering. parseArgs
    /// produces updated copies and never changes an existing instance.
    /// </summary>
    [Serializable]
    public sealed class Args : IEquatable<Program.Args>, System.Collections.IStructuralEquatable, IComparable<Program.Args>, IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Optional value of -t; CompareTo compares it before any other field.
        /// </summary>
        internal FSharpOption<string> transferValue;
        /// <summary>
        /// Bare command-line token; it is compared with ordinal string comparison.
        /// </summary>
        internal string fileValue;
        /// <summary>
        /// --no-stereo clears this flag; parseArgs never sets it to true.
        /// </summary>
        internal bool stereoValue;
        internal FSharpOption<string> serverValue;
        internal FSharpOption<string> keyValue;
        internal FSharpOption<string> userValue;

        public FSharpOption<string> transfer
        {
            get { return transferValue; }
        }

        public string @file
        {
            get { return fileValue; }
        }

        public bool stereo
        {
            get { return stereoValue; }
        }

        public FSharpOption<string> server
        {
            get { return serverValue; }
        }

        public FSharpOption<string> key
        {
            get { return keyValue; }
        }

        public FSharpOption<string> user
        {
            get { return userValue; }
        }

        /// <summary>
        /// Stores the values exactly as given, without null or option checks.
        /// </summary>
        public Args(FSharpOption<string> transfer, string @file, bool stereo, FSharpOption<string> server, FSharpOption<string> key, FSharpOption<string> user)
        {
            transferValue = transfer;
            fileValue = @file;
            stereoValue = stereo;
            serverValue = server;
            keyValue = key;
            userValue = user;
        }

        public override string ToString()
        {
            // "%+A" prints the record with its field names.
            return Program.Format("%+A", this);
        }

        /// <summary>
        /// A null argument makes this instance sort after it, so the method returns 1. Otherwise
        /// transfer is compared first and the remaining fields are left to CompareArgs.
        /// </summary>
        public int CompareTo(Program.Args obj)
        {
            if (obj == null)
            {
                return 1;
            }
            int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, transferValue, obj.transferValue);
            if (num < 0)
            {
                return num;
            }
            if (num > 0)
            {
                return num;
            }
            return Program.CompareArgs(this, obj, null);
        }

        /// <summary>
        /// A non-Args argument makes the cast throw InvalidCastException, while null reaches the
        /// typed overload and returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((Program.Args)obj);
        }

        /// <summary>
        /// Structural variant: it uses comp for transfer and passes comp on to
        /// CompareArgsWithComparer.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            Program.Args other = (Program.Args)obj;
            if (other == null)
            {
                return 1;
            }
            int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, transferValue, other.transferValue);
            if (num < 0)
            {
                return num;
            }
            if (num > 0)
            {
                return num;
            }
            return Program.CompareArgsWithComparer(comp, this, other, null);
        }

        /// <summary>
        /// Folds the field hashes with CombineHash in reverse declaration order, user first and
        /// transfer last. A boolean hashes as 0 or 1 and a null file as 0. Records that are equal
        /// under comp get equal hashes, because Equals checks the same six fields.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            int hash = 0;
            hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, userValue));
            hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, keyValue));
            hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, serverValue));
            hash = Program.CombineHash(hash, stereoValue ? 1 : 0);
            hash = Program.CombineHash(hash, fileValue == null ? 0 : fileValue.GetHashCode());
            hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, transferValue));
            return hash;
        }

        /// <summary>
        /// Uses the F# generic equality comparer, matching the typed Equals.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Returns false for null or a non-Args object. Fields are checked in declaration order,
        /// and the check stops at the first mismatch.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            Program.Args other = obj as Program.Args;
            if (other == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, transferValue, other.transferValue)
                && string.Equals(fileValue, other.fileValue)
                && stereoValue == other.stereoValue
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, serverValue, other.serverValue)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, keyValue, other.keyValue)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, userValue, other.userValue);
        }

        public bool Equals(Program.Args obj)
        {
            if (obj == null)
            {
                return false;
            }
            // F# ER equality is used on the options and ordinal equality on the file string, so
            // two distinct instances holding the same six values are equal.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(transferValue, obj.transferValue)
                && string.Equals(fileValue, obj.fileValue)
                && stereoValue == obj.stereoValue
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(serverValue, obj.serverValue)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(keyValue, obj.keyValue)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(userValue, obj.userValue);
        }

        public sealed override bool Equals(object obj)
        {
            Program.Args other = obj as Program.Args;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    /// <summary>
    /// Guard for the polling loop. It always returns true, so SyncProjectLoop ends only through
    /// cancellation or an exception.
    /// </summary>
    [Serializable]
    internal sealed class AlwaysTrueCondition : FSharpFunc<Unit, bool>
    {
        internal AlwaysTrueCondition()
        {
        }

        public override bool Invoke(Unit unitVar)
        {
            return true;
        }

        internal static readonly Program.AlwaysTrueCondition Instance = new Program.AlwaysTrueCondition();
    }

    /// <summary>
    /// Async body that completes at once with unit.
    /// </summary>
    [Serializable]
    internal sealed class AsyncDoneContinuation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        internal AsyncDoneContinuation()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return ctxt.OnSuccess(null);
        }

        internal static readonly Program.AsyncDoneContinuation Instance = new Program.AsyncDoneContinuation();
    }

    /// <summary>
    /// Ignores its input and returns an async that is already complete.
    /// </summary>
    [Serializable]
    internal sealed class ReturnDoneAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        internal ReturnDoneAsync()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit _arg1)
        {
            return AsyncPrimitives.MakeAsync<Unit>(Program.AsyncDoneContinuation.Instance);
        }

        internal static readonly Program.ReturnDoneAsync Instance = new Program.ReturnDoneAsync();
    }

    /// <summary>
    /// Runs computation first, then passes its unit result to binder.
    /// </summary>
    [Serializable]
    internal sealed class BindAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public FSharpAsync<Unit> computation;

        public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

        internal BindAsync(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
        }
    }

    /// <summary>
    /// Pause between synchronization rounds: it waits 500 milliseconds without blocking a thread,
    /// then completes.
    /// </summary>
    [Serializable]
    internal sealed class SleepHalfSecond : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        internal SleepHalfSecond()
        {
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            FSharpAsync<Unit> sleep = FSharpAsync.Sleep(500);
            return AsyncPrimitives.MakeAsync<Unit>(new Program.BindAsync(sleep, Program.ReturnDoneAsync.Instance));
        }

        internal static readonly Program.SleepHalfSecond Instance = new Program.SleepHalfSecond();
    }

    /// <summary>
    /// Ignores its unit input and returns the stored async, so a prepared computation can serve as
    /// the second half of a Bind.
    /// </summary>
    [Serializable]
    internal sealed class ConstantAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public FSharpAsync<Unit> computation2;

        internal ConstantAsync(FSharpAsync<Unit> computation2)
        {
            this.computation2 = computation2;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar0)
        {
            return computation2;
        }
    }

    /// <summary>
    /// Runs computation1, then the async that part2 returns.
    /// </summary>
    [Serializable]
    internal sealed class SequenceAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        public FSharpAsync<Unit> computation1;

        public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

        internal SequenceAsync(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
        {
            this.computation1 = computation1;
            this.part2 = part2;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
        }
    }

    /// <summary>
    /// One synchronization round. It pulls the shared project for the current volume and, when one
    /// is found, replaces the viewer state through update; then it pauses.
    /// </summary>
    [Serializable]
    internal sealed class SyncProjectState : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public FSharpFunc<VolumeViewer.Message, Unit> update;

        public VolumeViewer.AdaptiveModel settings;

        internal SyncProjectState(FSharpFunc<VolumeViewer.Message, Unit> update, VolumeViewer.AdaptiveModel settings)
        {
            this.update = update;
            this.settings = settings;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            // A full model snapshot is read at AdaptiveToken.Top, so this loop never becomes a
            // dependency of the model.
            VolumeViewer.Model model = settings.__adaptive.GetValue(AdaptiveToken.Top);
            FSharpOption<VolumeViewer.VolumeInfo> data = model.dataInfo;

            // Nothing is fetched until a volume is loaded and the share data reports ready.
            if (data != null && model.shareData.ready)
            {
                // A volume without a store path has no project to look up, so the round ends with
                // only the pause.
                FSharpOption<string> projectKey = data.Value.storePath;
                if (projectKey != null)
                {
                    FSharpOption<VolumeBrowser.Project> project = Velvilio.BellaRel.Synchronization.fetchProject(model.shareData, projectKey.Value);
                    // Readiness is tested again after the fetch, before the project is applied. A
                    // fetch that returns None is ignored.
                    if (project != null && model.shareData.ready)
                    {
                        update.Invoke(VolumeViewer.Message.NewUpdateState(project.Value));
                    }
                }
            }

            // The sync work above has already run by the time this async is returned, so each
            // round is the fetch followed by a 500 ms pause.
            FSharpAsync<Unit> first = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            FSharpAsync<Unit> sleep = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(Program.SleepHalfSecond.Instance);
            return AsyncPrimitives.MakeAsync<Unit>(new Program.SequenceAsync(first, new Program.ConstantAsync(sleep)));
        }
    }

    /// <summary>
    /// Polling loop that repeats SyncProjectState without end. Delay makes every round build a
    /// fresh body, so each round reads a new model snapshot instead of reusing the first one.
    /// </summary>
    [Serializable]
    internal sealed class SyncProjectLoop : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        public FSharpFunc<VolumeViewer.Message, Unit> update;

        public VolumeViewer.AdaptiveModel settings;

        internal SyncProjectLoop(FSharpFunc<VolumeViewer.Message, Unit> update, VolumeViewer.AdaptiveModel settings)
        {
            this.update = update;
            this.settings = settings;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.While(Program.AlwaysTrueCondition.Instance, ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new Program.SyncProjectState(update, settings)));
        }
    }

    /// <summary>
    /// Maps gamepad buttons to messages. Only A sends ToggleMode; every other button returns unit
    /// and does nothing.
    /// </summary>
    [Serializable]
    internal sealed class ButtonToggleHandler : FSharpFunc<Aardvark.Application.XBoxButton, Unit>
    {
        public FSharpFunc<VolumeViewer.Message, Unit> update;

        internal ButtonToggleHandler(FSharpFunc<VolumeViewer.Message, Unit> update)
        {
            this.update = update;
        }

        public override Unit Invoke(Aardvark.Application.XBoxButton button)
        {
            if (button == Aardvark.Application.XBoxButton.A)
            {
                return update.Invoke(VolumeViewer.Message.ToggleMode);
            }
            return null;
        }
    }

    /// <summary>
    /// Builds the clipping plane from the clipping mode and a distance.
    /// </summary>
    [Serializable]
    internal sealed class ClipPlaneFactory : OptimizedClosures.FSharpFunc<VolumeViewer.Clipping, double, Plane3d>
    {
        internal ClipPlaneFactory()
        {
        }

        public override Plane3d Invoke(VolumeViewer.Clipping clipping, double distance)
        {
            // Tag 1 is the second case of the Clipping union. It gives a plane with normal -Z and
            // constant -distance, so distance 0.3 gives normal (0, 0, -1) and constant -0.3. Every
            // other case gives Plane3d.Invalid.
            if (clipping.Tag == 1)
            {
                return new Plane3d(-V3d.OOI, -distance);
            }
            return Plane3d.Invalid;
        }

        internal static readonly Program.ClipPlaneFactory Instance = new Program.ClipPlaneFactory();
    }

    /// <summary>
    /// Prints the coordinate list to standard output with %A and returns the same list, so it can
    /// sit in the middle of a pipeline.
    /// </summary>
    [Serializable]
    internal sealed class PrintCoordsList : FSharpFunc<FSharpList<Aardvark.Volumes.Coord>, FSharpList<Aardvark.Volumes.Coord>>
    {
        internal PrintCoordsList()
        {
        }

        public override FSharpList<Aardvark.Volumes.Coord> Invoke(FSharpList<Aardvark.Volumes.Coord> s)
        {
            PrintfFormat<FSharpFunc<FSharpList<Aardvark.Volumes.Coord>, Unit>, TextWriter, Unit, Unit> format = new PrintfFormat<FSharpFunc<FSharpList<Aardvark.Volumes.Coord>, Unit>, TextWriter, Unit, Unit, FSharpList<Aardvark.Volumes.Coord>>("%A");
            PrintfModule.PrintFormatLineToTextWriter(Console.Out, format).Invoke(s);
            return s;
        }

        internal static readonly Program.PrintCoordsList Instance = new Program.PrintCoordsList();
    }

    /// <summary>
    /// Forwards the string to the partially applied printer.
    /// </summary>
    [Serializable]
    internal sealed class StringLogForward : FSharpFunc<string, Unit>
    {
        public FSharpFunc<string, Unit> clo2;

        internal StringLogForward(FSharpFunc<string, Unit> clo2)
        {
            this.clo2 = clo2;
        }

        public override Unit Invoke(string text)
        {
            return clo2.Invoke(text);
        }
    }

    /// <summary>
    /// Takes the bool step of the curried printer and wraps the string step that results in a
    /// StringLogForward.
    /// </summary>
    [Serializable]
    internal sealed class CurriedStringLogger : FSharpFunc<bool, FSharpFunc<string, Unit>>
    {
        public FSharpFunc<bool, FSharpFunc<string, Unit>> clo1;

        internal CurriedStringLogger(FSharpFunc<bool, FSharpFunc<string, Unit>> clo1)
        {
            this.clo1 = clo1;
        }

        public override FSharpFunc<string, Unit> Invoke(bool flag)
        {
            return new Program.StringLogForward(clo1.Invoke(flag));
        }
    }

    /// <summary>
    /// Prints one line of the form "&lt;bool&gt; -&gt; &lt;string&gt;" to standard output; true and
    /// "a" print "true -&gt; a".
    /// </summary>
    [Serializable]
    internal sealed class LogBoolString : OptimizedClosures.FSharpFunc<bool, string, Unit>
    {
        internal LogBoolString()
        {
        }

        public override Unit Invoke(bool b, string s)
        {
            // The format has two placeholders, so the printer is curried: bool first, then string.
            PrintfFormat<FSharpFunc<bool, FSharpFunc<string, Unit>>, TextWriter, Unit, Unit> format = new PrintfFormat<FSharpFunc<bool, FSharpFunc<string, Unit>>, TextWriter, Unit, Unit, Tuple<bool, string>>("%b -> %s");
            FSharpFunc<bool, FSharpFunc<string, Unit>> print = PrintfModule.PrintFormatLineToTextWriter(Console.Out, format);
            return FSharpFunc<bool, string>.InvokeFast<Unit>(new Program.CurriedStringLogger(print), b, s);
        }

        internal static readonly Program.LogBoolString Instance = new Program.LogBoolString();
    }

    /// <summary>
    /// Runs when the 3D cursor changes. It ignores the new value and re-applies the last cursor
    /// name, so a "none" cursor switches between hidden and default as the 3D cursor appears or
    /// disappears.
    /// </summary>
    [Serializable]
    internal sealed class CursorCallback : FSharpFunc<FSharpOption<VolumeViewer.Position>, Unit>
    {
        public Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win;

        public VolumeViewer.AdaptiveModel settings;

        public FSharpRef<string> last;

        internal CursorCallback(Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win, VolumeViewer.AdaptiveModel settings, FSharpRef<string> last)
        {
            this.win = win;
            this.settings = settings;
            this.last = last;
        }

        public override Unit Invoke(FSharpOption<VolumeViewer.Position> _arg1)
        {
            // Passing last.contents makes ApplyCursor store the same name again, leaving last
            // unchanged.
            Program.ApplyCursor(win, settings, last, last.contents);
            return null;
        }
    }

    /// <summary>
    /// Add half of a subscription to the offler object's CursorChanged event.
    /// </summary>
    [Serializable]
    internal sealed class AddCursorHandler : FSharpFunc<FSharpHandler<string>, Unit>
    {
        public Offler.Offler offler;

        internal AddCursorHandler(Offler.Offler offler)
        {
            this.offler = offler;
        }

        public override Unit Invoke(FSharpHandler<string> eventDelegate)
        {
            // The event keeps the delegate until the same instance is removed with -=.
            offler.CursorChanged += eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Remove half of the subscription. Delegates are matched by equality, so this must receive the
    /// handler that was added.
    /// </summary>
    [Serializable]
    internal sealed class RemoveCursorHandler : FSharpFunc<FSharpHandler<string>, Unit>
    {
        public Offler.Offler offler;

        internal RemoveCursorHandler(Offler.Offler offler)
        {
            this.offler = offler;
        }

        public override Unit Invoke(FSharpHandler<string> eventDelegate)
        {
            offler.CursorChanged -= eventDelegate;
            return null;
        }
    }

    /// <summary>
    /// Adapts a curried F# callback, taking the sender and then the argument, to the two-parameter
    /// delegate shape the event expects.
    /// </summary>
    [Serializable]
    internal sealed class EventInvoker
    {
        public FSharpFunc<object, FSharpFunc<string, Unit>> callback;

        public EventInvoker(FSharpFunc<object, FSharpFunc<string, Unit>> callback)
        {
            this.callback = callback;
        }

        internal void Invoke(object sender, string args)
        {
            // InvokeFast passes both arguments in one call when the callback supports that, and
            // one at a time otherwise.
            FSharpFunc<object, string>.InvokeFast<Unit>(callback, sender, args);
        }
    }

    /// <summary>
    /// Creates a new EventInvoker and delegate for each callback. The handler instance it returns
    /// is the one that add and remove must share.
    /// </summary>
    [Serializable]
    internal sealed class CursorHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<string, Unit>>, FSharpHandler<string>>
    {
        internal CursorHandlerFactory()
        {
        }

        public override FSharpHandler<string> Invoke(FSharpFunc<object, FSharpFunc<string, Unit>> callback)
        {
            return new FSharpHandler<string>(new Program.EventInvoker(callback).Invoke);
        }

        internal static readonly Program.CursorHandlerFactory Instance = new Program.CursorHandlerFactory();
    }

    /// <summary>
    /// Applies a cursor name reported by the offler object to the window and records it as the last
    /// name.
    /// </summary>
    [Serializable]
    internal sealed class CursorChangedCallback : FSharpFunc<string, Unit>
    {
        public Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win;

        public VolumeViewer.AdaptiveModel settings;

        public FSharpRef<string> last;

        internal CursorChangedCallback(Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win, VolumeViewer.AdaptiveModel settings, FSharpRef<string> last)
        {
            this.win = win;
            this.settings = settings;
            this.last = last;
        }

        public override Unit Invoke(string a)
        {
            Program.ApplyCursor(win, settings, last, a);
            return null;
        }
    }

    /// <summary>
    /// Builds the projection trafos for stereo rendering from the viewport size in pixels, the eye
    /// distance e and the convergence distance dist.
    /// </summary>
    [Serializable]
    internal sealed class StereoTrafoFactory : OptimizedClosures.FSharpFunc<V2i, double, double, Trafo3d[]>
    {
        /// <summary>
        /// Size of one pixel. Multiplying the viewport's pixel counts by it gives the screen size
        /// in the same unit as e and dist.
        /// </summary>
        public double pixelSize;

        internal StereoTrafoFactory(double pixelSize)
        {
            this.pixelSize = pixelSize;
        }

        public override Trafo3d[] Invoke(V2i s, double e, double dist)
        {
            Report.Line("{0}", Program.Format("%A", dist));
            V2d size = new V2d(s) * pixelSize;
            // Eye distance relative to screen width. Example: 1920 pixels at 0.0003 per pixel is
            // 0.576 wide, and e = 0.064 then gives a ratio of about 0.111.
            double vToMetersRatio = e / size.X;
            // Mono projection built with field-of-view argument 60, near plane 0.1, far plane 100
            // and the screen's aspect ratio.
            Trafo3d project = FrustumModule.projTrafo(FrustumModule.perspective(60d, 0.1, 100d, size.X / size.Y));
            M44d t = project.Forward;
            // Each eye matrix differs from the mono one only in row 0, which produces clip-space
            // x: the z coefficient and the constant term are shifted by minus the ratio for the
            // left matrix and plus the ratio for the right. For a view-space point with z = -dist
            // the two shifts cancel, so points at that depth get the same x in both matrices.
            // Nearer and farther points get offsets of opposite sign.
            M44d l = new M44d(
                t.M00, t.M01, t.M02 - vToMetersRatio, t.M03 - vToMetersRatio * dist,
                t.M10, t.M11, t.M12, t.M13,
                t.M20, t.M21, t.M22, t.M23,
                t.M30, t.M31, t.M32, t.M33);
            M44d r = new M44d(
                t.M00, t.M01, t.M02 + vToMetersRatio, t.M03 + vToMetersRatio * dist,
                t.M10, t.M11, t.M12, t.M13,
                t.M20, t.M21, t.M22, t.M23,
                t.M30, t.M31, t.M32, t.M33);
            // The order is right, left, mono. Each Trafo3d is given its matrix and the inverse
            // computed here.
            return new Trafo3d[] { new Trafo3d(r, r.Inverse), new Trafo3d(l, l.Inverse), project };
        }
    }

    /// <summary>
    /// Attaches a handler to the window's AfterRender event.
    /// </summary>
    [Serializable]
    internal sealed class AfterRenderSubscribe : FSharpFunc<FSharpHandler<Unit>, Unit>
    {
        public Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win;

        internal AfterRenderSubscribe(Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win)
        {
            this.win = win;
        }

        /// <summary>
        /// The cast exposes AddHandler on the F# delegate event.
        /// </summary>
        public override Unit Invoke(FSharpHandler<Unit> eventDelegate)
        {
            ((IDelegateEvent<FSharpHandler<Unit>>)win.win.AfterRender).AddHandler(eventDelegate);
            return null;
        }
    }

    /// <summary>
    /// Detaches a handler that AfterRenderSubscribe attached; it must be the same delegate
    /// instance.
    /// </summary>
    [Serializable]
    internal sealed class AfterRenderUnsubscribe : FSharpFunc<FSharpHandler<Unit>, Unit>
    {
        public Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win;

        internal AfterRenderUnsubscribe(Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win)
        {
            this.win = win;
        }

        public override Unit Invoke(FSharpHandler<Unit> eventDelegate)
        {
            ((IDelegateEvent<FSharpHandler<Unit>>)win.win.AfterRender).RemoveHandler(eventDelegate);
            return null;
        }
    }

    /// <summary>
    /// Delegate adapter for AfterRender, like EventInvoker but with a unit argument.
    /// </summary>
    [Serializable]
    internal sealed class UnitEventInvoker
    {
        public FSharpFunc<object, FSharpFunc<Unit, Unit>> callback;

        public UnitEventInvoker(FSharpFunc<object, FSharpFunc<Unit, Unit>> callback)
        {
            this.callback = callback;
        }

        internal void Invoke(object sender, Unit args)
        {
            FSharpFunc<object, Unit>.InvokeFast<Unit>(callback, sender, args);
        }
    }

    /// <summary>
    /// Creates the AfterRender delegate from a curried callback, with a new UnitEventInvoker each
    /// time.
    /// </summary>
    [Serializable]
    internal sealed class UnitHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<Unit, Unit>>, FSharpHandler<Unit>>
    {
        internal UnitHandlerFactory()
        {
        }

        public override FSharpHandler<Unit> Invoke(FSharpFunc<object, FSharpFunc<Unit, Unit>> callback)
        {
            return new FSharpHandler<Unit>(new Program.UnitEventInvoker(callback).Invoke);
        }

        internal static readonly Program.UnitHandlerFactory Instance = new Program.UnitHandlerFactory();
    }

    /// <summary>
    /// Sends the Rendered orbit message, wrapped in a CameraMessage, through the update callback.
    /// </summary>
    [Serializable]
    internal sealed class RenderedMessageSender : FSharpFunc<Unit, Unit>
    {
        public FSharpFunc<VolumeViewer.Message, Unit> update;

        internal RenderedMessageSender(FSharpFunc<VolumeViewer.Message, Unit> update)
        {
            this.update = update;
        }

        public override Unit Invoke(Unit unitVar0)
        {
            return update.Invoke(VolumeViewer.Message.NewCameraMessage(Velvilio.Volumes.Api.OrbitMessage.Rendered));
        }
    }

    [Serializable]
    internal sealed partial class WaitClosure : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Lock paired with dirty. ResizeOnRender waits on this object, so whoever sets the flag
        /// must hold the lock and pulse it.
        /// </summary>
        public object lockObject;

        /// <summary>
        /// Shared ref cell that signals a pending resize.
        /// </summary>
        public FSharpRef<bool> dirty;

        internal WaitClosure(object lockObject, FSharpRef<bool> dirty)
        {
            this.lockObject = lockObject;
            this.dirty = dirty;
        }
    }

    [Serializable]
    internal sealed partial class ResizeLoopClosure : FSharpFunc<Unit, Unit>
    {
        public Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win;

        public Offler.Offler offler;

        /// <summary>
        /// Same lock and flag pair as in WaitClosure, carried together with the window and the
        /// offler object that ResizeOnRender takes.
        /// </summary>
        public object lockObject;

        public FSharpRef<bool> dirty;

        internal ResizeLoopClosure(Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win, Offler.Offler offler, object lockObject, FSharpRef<bool> dirty)
        {
            this.win = win;
            this.offler = offler;
            this.lockObject = lockObject;
            this.dirty = dirty;
        }
    }

    /// <summary>
    /// Turns the current measurement into an arrow node, or into an empty node.
    /// </summary>
    [Serializable]
    internal sealed class MeasurementSgMapper : FSharpFunc<FSharpOption<VolumeViewer.Measurement>, Aardvark.UI.ISg<object>>
    {
        public VolumeViewer.AdaptiveModel settings;

        internal MeasurementSgMapper(VolumeViewer.AdaptiveModel settings)
        {
            this.settings = settings;
        }

        public override Aardvark.UI.ISg<object> Invoke(FSharpOption<VolumeViewer.Measurement> measurement)
        {
            // An arrow is drawn only once the measurement has an end point; a start point alone
            // gives the empty node.
            if (measurement != null)
            {
                VolumeViewer.Measurement m = measurement.Value;
                FSharpOption<V3d> end = m.end_;
                if (end != null)
                {
                    // The camera view is passed as an adaptive value, so the arrow can follow the
                    // camera without this mapping running again.
                    return Velvilio.Volumes.Api.Rendering.mkMeasurementArrow<object>(settings._camera_.view, m.start, end.Value, m.message);
                }
            }
            // noEvents wraps the empty scene graph, so both branches return the same ISg<object>
            // type.
            return Aardvark.UI.SceneGraphUi.Sg.noEvents<object>(Aardvark.SceneGraph.SgFSharp.Sg.empty);
        }
    }

    /// <summary>
    /// Maps an annotation's message to its scene node, for one fixed annotation kind.
    /// </summary>
    [Serializable]
    internal sealed class AnnotationSgMapper : FSharpFunc<string, FSharpOption<Aardvark.UI.ISg<object>>>
    {
        public VolumeViewer.AdaptiveModel settings;

        public VolumeBrowser.AnnotationKind kind;

        internal AnnotationSgMapper(VolumeViewer.AdaptiveModel settings, VolumeBrowser.AnnotationKind kind)
        {
            this.settings = settings;
            this.kind = kind;
        }

        public override FSharpOption<Aardvark.UI.ISg<object>> Invoke(string message)
        {
            // Only Line annotations are drawn, as an arrow from p0 to p1 labelled with the
            // message. Any other kind gives None.
            if (kind is VolumeBrowser.AnnotationKind.Line line)
            {
                return FSharpOption<Aardvark.UI.ISg<object>>.Some(Velvilio.Volumes.Api.Rendering.mkMeasurementArrow<object>(settings._camera_.view, line.p0, line.p1, message));
            }
            return null;
        }
    }

    [Serializable]
    internal sealed class AnnotationKindMapper : FSharpFunc<VolumeBrowser.AnnotationKind, IAdaptiveValue<FSharpOption<Aardvark.UI.ISg<object>>>>
    {
        public VolumeViewer.AdaptiveModel settings;

        public VolumeBrowser.AdaptiveAnnotation anno;

        internal AnnotationKindMapper(VolumeViewer.AdaptiveModel settings, VolumeBrowser.AdaptiveAnnotation anno)
        {
            this.settings = settings;
            this.anno = anno;
        }

        public override IAdaptiveValue<FSharpOption<Aardvark.UI.ISg<object>>> Invoke(VolumeBrowser.AnnotationKind kind)
        {
            // AVal.map runs AnnotationSgMapper again only when the message changes while the kind
            // stays the same.
            return AValModule.map<string, FSharpOption<Aardvark.UI.ISg<object>>>(new Program.AnnotationSgMapper(settings, kind), anno.message);
        }
    }

    [Serializable]
    internal sealed class AnnotationBinder : FSharpFunc<VolumeBrowser.AdaptiveAnnotation, IAdaptiveValue<FSharpOption<Aardvark.UI.ISg<object>>>>
    {
        public VolumeViewer.AdaptiveModel settings;

        internal AnnotationBinder(VolumeViewer.AdaptiveModel settings)
        {
            this.settings = settings;
        }

        public override IAdaptiveValue<FSharpOption<Aardvark.UI.ISg<object>>> Invoke(VolumeBrowser.AdaptiveAnnotation anno)
        {
            // bind switches to a new inner mapping whenever the annotation kind changes, so
            // changes to either the kind or the message reach the node.
            return AValModule.bind<VolumeBrowser.AnnotationKind, FSharpOption<Aardvark.UI.ISg<object>>>(new Program.AnnotationKindMapper(settings, anno), anno.kind);
        }
    }

    /// <summary>
    /// Last step of the lighting chain: an empty effect list that ends the builder sequence.
    /// </summary>
    [Serializable]
    internal sealed class EmptyEffectsA : FSharpFunc<Unit, FSharpList<FShade.Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder;

        internal EmptyEffectsA(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder)
        {
            this.effectBuilder = effectBuilder;
        }

        public override FSharpList<FShade.Effect> Invoke(Unit unitVar)
        {
            return ((Aardvark.Rendering.EffectAPI.EffectBuilder)effectBuilder).Return(null);
        }
    }

    /// <summary>
    /// Puts DefaultSurfaces.simpleLighting in front of the empty tail.
    /// </summary>
    [Serializable]
    internal sealed class LightingEffects : FSharpFunc<Unit, FSharpList<FShade.Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder;

        internal LightingEffects(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder)
        {
            this.effectBuilder = effectBuilder;
        }

        public override FSharpList<FShade.Effect> Invoke(Unit unitVar)
        {
            return ((Aardvark.Rendering.EffectAPI.EffectBuilder)effectBuilder).Bind<Aardvark.Rendering.Effects.Vertex, V4d>(
                FSharpFunc<Aardvark.Rendering.Effects.Vertex, FSharpExpr<V4d>>.FromConverter(DefaultSurfaces.simpleLighting),
                new Program.EmptyEffectsA(effectBuilder));
        }
    }

    /// <summary>
    /// Start of the chain trafo, then simpleLighting, then the empty tail, so the resulting list is
    /// [trafo; simpleLighting].
    /// </summary>
    [Serializable]
    internal sealed class TrafoEffects : FSharpFunc<Unit, FSharpList<FShade.Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder;

        internal TrafoEffects(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder)
        {
            this.effectBuilder = effectBuilder;
        }

        public override FSharpList<FShade.Effect> Invoke(Unit unitVar)
        {
            return ((Aardvark.Rendering.EffectAPI.EffectBuilder)effectBuilder).Bind<Aardvark.Rendering.Effects.Vertex, Aardvark.Rendering.Effects.Vertex>(
                FSharpFunc<Aardvark.Rendering.Effects.Vertex, FSharpExpr<Aardvark.Rendering.Effects.Vertex>>.FromConverter(DefaultSurfaces.trafo),
                new Program.LightingEffects(effectBuilder));
        }
    }

    [Serializable]
    internal sealed class PositionOrDefault : FSharpFunc<FSharpOption<VolumeViewer.Position>, V3d>
    {
        internal PositionOrDefault()
        {
        }

        public override V3d Invoke(FSharpOption<VolumeViewer.Position> position)
        {
            // None gives V3d.III * 10000, that is (10000, 10000, 10000); Some p gives p.position
            // unchanged.
            if (position == null)
            {
                return V3d.III * 10000d;
            }
            return position.Value.position;
        }

        internal static readonly Program.PositionOrDefault Instance = new Program.PositionOrDefault();
    }

    /// <summary>
    /// Wraps a node in a translation that follows the adaptive vector.
    /// </summary>
    [Serializable]
    internal sealed class TranslationSg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public IAdaptiveValue<V3d> v;

        internal TranslationSg(IAdaptiveValue<V3d> v)
        {
            this.v = v;
        }

        public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg)
        {
            return Aardvark.SceneGraph.SgFSharp.Sg.translation(v, sg);
        }
    }

    /// <summary>
    /// Takes the store info out of a volume description.
    /// </summary>
    [Serializable]
    internal sealed class VolumeStoreSelector : FSharpFunc<VolumeViewer.VolumeInfo, Aardvark.Volumes.VolumeStoreInfo>
    {
        internal VolumeStoreSelector()
        {
        }

        public override Aardvark.Volumes.VolumeStoreInfo Invoke(VolumeViewer.VolumeInfo i)
        {
            return i.storeInfo;
        }

        internal static readonly Program.VolumeStoreSelector Instance = new Program.VolumeStoreSelector();
    }

    [Serializable]
    internal sealed class OptionStoreMapper : FSharpFunc<FSharpOption<VolumeViewer.VolumeInfo>, FSharpOption<Aardvark.Volumes.VolumeStoreInfo>>
    {
        public FSharpFunc<VolumeViewer.VolumeInfo, Aardvark.Volumes.VolumeStoreInfo> mapping;

        internal OptionStoreMapper(FSharpFunc<VolumeViewer.VolumeInfo, Aardvark.Volumes.VolumeStoreInfo> mapping)
        {
            this.mapping = mapping;
        }

        public override FSharpOption<Aardvark.Volumes.VolumeStoreInfo> Invoke(FSharpOption<VolumeViewer.VolumeInfo> option)
        {
            // Option.map of the selector: Some info becomes Some info.storeInfo, and None stays
            // None.
            return OptionModule.Map(mapping, option);
        }
    }

    /// <summary>
    /// Builds the volume node when show is true and an empty node otherwise. Each true evaluation
    /// creates a new node with a new store mapping.
    /// </summary>
    [Serializable]
    internal sealed class VolumeNodeFactory : FSharpFunc<bool, Aardvark.UI.ISg<object>>
    {
        public VolumeViewer.AdaptiveModel settings;

        public Aardvark.Volumes.VolumeLodConfig config;

        public IFramebufferSignature signature;

        public Aardvark.UI.ISg<object> solidSg;

        internal VolumeNodeFactory(VolumeViewer.AdaptiveModel settings, Aardvark.Volumes.VolumeLodConfig config, IFramebufferSignature signature, Aardvark.UI.ISg<object> solidSg)
        {
            this.settings = settings;
            this.config = config;
            this.signature = signature;
            this.solidSg = solidSg;
        }

        public override Aardvark.UI.ISg<object> Invoke(bool show)
        {
            if (show)
            {
                // The store follows the model's data, so loading or clearing a volume reaches the
                // node without rebuilding it.
                IAdaptiveValue<FSharpOption<Aardvark.Volumes.VolumeStoreInfo>> store = AValModule.map<FSharpOption<VolumeViewer.VolumeInfo>, FSharpOption<Aardvark.Volumes.VolumeStoreInfo>>(
                    new Program.OptionStoreMapper(Program.VolumeStoreSelector.Instance),
                    (IAdaptiveValue<FSharpOption<VolumeViewer.VolumeInfo>>)settings._data_);
                // The signature is passed as Some, the solid geometry as a plain ISg, and the
                // colour argument is a constant C4f with all four components 0.
                Aardvark.Volumes.Sg.VolumeNode node = new Aardvark.Volumes.Sg.VolumeNode(
                    FSharpOption<IFramebufferSignature>.Some(signature),
                    store,
                    (Aardvark.SceneGraph.ISg)solidSg,
                    AValModule.constant(new C4f(0d, 0d, 0d, 0d)),
                    config);
                return Aardvark.UI.SceneGraphUi.Sg.noEvents<object>(node);
            }
            return Aardvark.UI.SceneGraphUi.Sg.noEvents<object>(Aardvark.SceneGraph.SgFSharp.Sg.empty);
        }
    }

    [Serializable]
    internal sealed partial class BlendModeSg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        /// <summary>
        /// Adaptive blend mode for the node this wraps.
        /// </summary>
        public IAdaptiveValue<BlendMode> mode;

        internal BlendModeSg(IAdaptiveValue<BlendMode> mode)
        {
            this.mode = mode;
        }
    }

    [Serializable]
    internal sealed partial class BoolValueSg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        /// <summary>
        /// Adaptive boolean for the node this wraps.
        /// </summary>
        public IAdaptiveValue<bool> value;

        internal BoolValueSg(IAdaptiveValue<bool> value)
        {
            this.value = value;
        }
    }

    [Serializable]
    internal sealed partial class ViewportSizeSg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        /// <summary>
        /// Adaptive viewport size for the node this wraps.
        /// </summary>
        public IAdaptiveValue<V2i> value;

        internal ViewportSizeSg(IAdaptiveValue<V2i> value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Packs an optional cursor and a radius into one vector.
    /// </summary>
    [Serializable]
    internal sealed class CursorRadiusVector : OptimizedClosures.FSharpFunc<FSharpOption<VolumeViewer.Position>, double, V4d>
    {
        internal CursorRadiusVector()
        {
        }

        public override V4d Invoke(FSharpOption<VolumeViewer.Position> cursor, double radius)
        {
            // Example: a radius of 500 gives a fourth component of 0.01. With no cursor every
            // component is 0, including the radius slot.
            if (cursor != null)
            {
                VolumeViewer.Position c = cursor.Value;
                // The position goes into xyz, and the fourth component carries the radius.
                return new V4d(c.position, radius / 50000d);
            }
            return V4d.Zero;
        }

        internal static readonly Program.CursorRadiusVector Instance = new Program.CursorRadiusVector();
    }

    [Serializable]
    internal sealed partial class ConstantColorSg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public IAdaptiveValue<V4d> value;

        internal ConstantColorSg(IAdaptiveValue<V4d> value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Encodes an optional measurement's start point as a vector.
    /// </summary>
    [Serializable]
    internal sealed class MeasurementColor : FSharpFunc<FSharpOption<VolumeViewer.Measurement>, V4d>
    {
        internal MeasurementColor()
        {
        }

        public override V4d Invoke(FSharpOption<VolumeViewer.Measurement> m)
        {
            // No measurement and a measurement not yet measured both give V4d.Zero, so a fourth
            // component of 1 marks a usable start point.
            if (m == null)
            {
                return V4d.Zero;
            }
            VolumeViewer.Measurement measurement = m.Value;
            if (measurement.isMeasured)
            {
                // The start point supplies xyz and the fourth component is forced to 1.
                return new V4d(measurement.start, 1d);
            }
            return V4d.Zero;
        }

        internal static readonly Program.MeasurementColor Instance = new Program.MeasurementColor();
    }

    [Serializable]
    internal sealed partial class ColorValueSg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public IAdaptiveValue<V4d> value;

        internal ColorValueSg(IAdaptiveValue<V4d> value)
        {
            this.value = value;
        }
    }

    [Serializable]
    internal sealed partial class ProjTrafosSg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        /// <summary>
        /// Adaptive array of projection trafos for the node this wraps.
        /// </summary>
        public IAdaptiveValue<Trafo3d[]> projTrafos;

        internal ProjTrafosSg(IAdaptiveValue<Trafo3d[]> projTrafos)
        {
            this.projTrafos = projTrafos;
        }
    }

    /// <summary>
    /// Repeats the camera's view trafo three times, one for each entry of the three-element
    /// projection array that StereoTrafoFactory returns.
    /// </summary>
    [Serializable]
    internal sealed class ViewTrafosArray : FSharpFunc<CameraView, Trafo3d[]>
    {
        internal ViewTrafosArray()
        {
        }

        public override Trafo3d[] Invoke(CameraView x)
        {
            // ArrayModule.Create fills all three slots with the same trafo value.
            return ArrayModule.Create(3, CameraViewModule.viewTrafo(x));
        }

        internal static readonly Program.ViewTrafosArray Instance = new Program.ViewTrafosArray();
    }

    [Serializable]
    internal sealed partial class TrafoArraySg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public IAdaptiveValue<Trafo3d[]> value;

        internal TrafoArraySg(IAdaptiveValue<Trafo3d[]> value)
        {
            this.value = value;
        }
    }

    [Serializable]
    internal sealed class ViewTrafo : FSharpFunc<CameraView, Trafo3d>
    {
        internal ViewTrafo()
        {
        }

        /// <summary>
        /// Plain view trafo of a camera view, without repetition.
        /// </summary>
        public override Trafo3d Invoke(CameraView c)
        {
            return CameraViewModule.viewTrafo(c);
        }

        internal static readonly Program.ViewTrafo Instance = new Program.ViewTrafo();
    }

    [Serializable]
    internal sealed partial class TrafoSgA : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public IAdaptiveValue<Trafo3d> m;

        internal TrafoSgA(IAdaptiveValue<Trafo3d> m)
        {
            this.m = m;
        }
    }

    /// <summary>
    /// Picks the first entry of a projection array; an empty array throws IndexOutOfRangeException.
    /// </summary>
    [Serializable]
    internal sealed class FirstTrafo : FSharpFunc<Trafo3d[], Trafo3d>
    {
        internal FirstTrafo()
        {
        }

        public override Trafo3d Invoke(Trafo3d[] a)
        {
            return a[0];
        }

        internal static readonly Program.FirstTrafo Instance = new Program.FirstTrafo();
    }

    /// <summary>
    /// Applies an adaptive projection trafo to the wrapped node.
    /// </summary>
    [Serializable]
    internal sealed class ProjTrafoSg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public IAdaptiveValue<Trafo3d> m;

        internal ProjTrafoSg(IAdaptiveValue<Trafo3d> m)
        {
            this.m = m;
        }

        public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg)
        {
            return Aardvark.SceneGraph.SgFSharp.Sg.projTrafo(m, sg);
        }
    }

    /// <summary>
    /// Scales a pixel size by a factor, rounds to whole pixels and clamps each axis to at least 1.
    /// Example: (1920, 1080) at 0.5 gives (960, 540); at 0.0001 it rounds to (0, 0) and is clamped
    /// to (1, 1). Each result is logged.
    /// </summary>
    [Serializable]
    internal sealed class RenderSizeClamp : OptimizedClosures.FSharpFunc<V2i, double, V2i>
    {
        internal RenderSizeClamp()
        {
        }

        public override V2i Invoke(V2i s, double f)
        {
            V2i scaled = new V2i(V2d.Round(f * new V2d(s)));
            V2i v = V2i.Max(V2i.II, scaled);
            Report.Line("{0}", Program.Format("rendering: %A", v));
            return v;
        }

        internal static readonly Program.RenderSizeClamp Instance = new Program.RenderSizeClamp();
    }

    /// <summary>
    /// Output view of mip level 0 of a colour texture.
    /// </summary>
    [Serializable]
    internal sealed class TextureOutputOne : FSharpFunc<IBackendTexture, IFramebufferOutput>
    {
        internal TextureOutputOne()
        {
        }

        public override IFramebufferOutput Invoke(IBackendTexture color)
        {
            // The same call, color aspect with level 0 and two null arguments, appears in all
            // three TextureOutput types, so they produce identical views.
            return Aardvark.Rendering.FramebufferOutputs.GetOutputView(color, TextureAspect.Color, 0, null, null);
        }

        internal static readonly Program.TextureOutputOne Instance = new Program.TextureOutputOne();
    }

    [Serializable]
    internal sealed class TextureOutputTwo : FSharpFunc<IBackendTexture, IFramebufferOutput>
    {
        internal TextureOutputTwo()
        {
        }

        public override IFramebufferOutput Invoke(IBackendTexture d)
        {
            return Aardvark.Rendering.FramebufferOutputs.GetOutputView(d, TextureAspect.Color, 0, null, null);
        }

        internal static readonly Program.TextureOutputTwo Instance = new Program.TextureOutputTwo();
    }

    [Serializable]
    internal sealed class TextureOutputThree : FSharpFunc<IBackendTexture, IFramebufferOutput>
    {
        internal TextureOutputThree()
        {
        }

        public override IFramebufferOutput Invoke(IBackendTexture d)
        {
            return Aardvark.Rendering.FramebufferOutputs.GetOutputView(d, TextureAspect.Color, 0, null, null);
        }

        internal static readonly Program.TextureOutputThree Instance = new Program.TextureOutputThree();
    }

    /// <summary>
    /// Sets secondHit, which makes CursorResource choose the second depth hit when there are at
    /// least two.
    /// </summary>
    [Serializable]
    internal sealed class SetSecondHitTrue : FSharpFunc<Unit, Unit>
    {
        public FSharpFunc<VolumeViewer.Message, Unit> update;

        internal SetSecondHitTrue(FSharpFunc<VolumeViewer.Message, Unit> update)
        {
            this.update = update;
        }

        public override Unit Invoke(Unit unitVar)
        {
            return update.Invoke(VolumeViewer.Message.NewSetSecondHit(true));
        }
    }

    /// <summary>
    /// Clears secondHit, so cursor picking goes back to the first hit.
    /// </summary>
    [Serializable]
    internal sealed class SetSecondHitFalse : FSharpFunc<Unit, Unit>
    {
        public FSharpFunc<VolumeViewer.Message, Unit> update;

        internal SetSecondHitFalse(FSharpFunc<VolumeViewer.Message, Unit> update)
        {
            this.update = update;
        }

        public override Unit Invoke(Unit unitVar)
        {
            return update.Invoke(VolumeViewer.Message.NewSetSecondHit(false));
        }
    }

    /// <summary>
    /// Any mouse button sets the center; the button value is ignored.
    /// </summary>
    [Serializable]
    internal sealed class CenterOnClick : FSharpFunc<Aardvark.Application.MouseButtons, Unit>
    {
        public FSharpFunc<VolumeViewer.Message, Unit> update;

        internal CenterOnClick(FSharpFunc<VolumeViewer.Message, Unit> update)
        {
            this.update = update;
        }

        public override Unit Invoke(Aardvark.Application.MouseButtons button)
        {
            return update.Invoke(VolumeViewer.Message.SetCenter);
        }
    }

    /// <summary>
    /// This closure only ever sets the shared cell to true.
    /// </summary>
    [Serializable]
    internal sealed class CtrlDownSetter : FSharpFunc<Unit, Unit>
    {
        public FSharpRef<bool> ctrlDown;

        internal CtrlDownSetter(FSharpRef<bool> ctrlDown)
        {
            this.ctrlDown = ctrlDown;
        }

        public override Unit Invoke(Unit unitVar)
        {
            ctrlDown.contents = true;
            return null;
        }
    }

    /// <summary>
    /// Same effect as CtrlDownSetter on its own ctrlDown cell.
    /// </summary>
    [Serializable]
    internal sealed class CtrlDownSetterB : FSharpFunc<Unit, Unit>
    {
        public FSharpRef<bool> ctrlDown;

        internal CtrlDownSetterB(FSharpRef<bool> ctrlDown)
        {
            this.ctrlDown = ctrlDown;
        }

        public override Unit Invoke(Unit unitVar)
        {
            ctrlDown.contents = true;
            return null;
        }
    }

    /// <summary>
    /// Adds an annotation only for a left click while Control is held.
    /// </summary>
    [Serializable]
    internal sealed class AddAnnotationOnClick : FSharpFunc<Aardvark.Application.MouseButtons, Unit>
    {
        public Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win;

        public FSharpFunc<VolumeViewer.Message, Unit> update;

        internal AddAnnotationOnClick(Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win, FSharpFunc<VolumeViewer.Message, Unit> update)
        {
            this.win = win;
            this.update = update;
        }

        public override Unit Invoke(Aardvark.Application.MouseButtons b)
        {
            // Control is read at AdaptiveToken.Top, giving its current state without creating a
            // dependency.
            if (win.win.Keyboard.Control.GetValue(AdaptiveToken.Top) && b == Aardvark.Application.MouseButtons.Left)
            {
                return update.Invoke(VolumeViewer.Message.AddAnnotation);
            }
            return null;
        }
    }

    [Serializable]
    internal sealed partial class CursorResource : AdaptiveResource<ITexture>
    {
        public Aardvark.Application.WinForms.GLFW.VulkanStereoWindow win;

        public FSharpFunc<VolumeViewer.Message, Unit> update;

        public VolumeViewer.AdaptiveModel settings;

        /// <summary>
        /// Projection trafos; only the first entry is combined with the view to map the depth
        /// sample.
        /// </summary>
        public IAdaptiveValue<Trafo3d[]> projTrafos;

        /// <summary>
        /// Colour texture that Compute returns. Create acquires it and Destroy releases it.
        /// </summary>
        public IAdaptiveResource<IBackendTexture> color;

        /// <summary>
        /// Depth layers that are read back at the mouse position to find surface hits.
        /// </summary>
        public IAdaptiveResource<IBackendTexture> depthLayers;

        /// <summary>
        /// Framebuffer that Compute evaluates before reading the textures.
        /// </summary>
        public IAdaptiveResource<IFramebuffer> renderResult;

        /// <summary>
        /// Paired with Destroy: the colour texture and the framebuffer stay acquired while this
        /// resource is in use.
        /// </summary>
        public override void Create()
        {
            ((IAdaptiveResource)color).Acquire();
            ((IAdaptiveResource)renderResult).Acquire();
        }

        public override void Destroy()
        {
            ((IAdaptiveResource)color).Release();
            ((IAdaptiveResource)renderResult).Release();
        }

        /// <summary>
        /// Every evaluation reads back the depth under the mouse, updates the 3D cursor in the
        /// model and passes the colour texture through unchanged. The mouse position, view,
        /// projections and secondHit are all read with the token, so a change in any of them runs
        /// the readback again.
        /// </summary>
        public override ITexture Compute(AdaptiveToken at, RenderToken rt)
        {
            // The returned framebuffer is discarded; the call only makes sure it is up to date
            // before color and depth are read.
            renderResult.GetValue(at, rt);
            ITexture texture = color.GetValue(at, rt);
            IBackendTexture depth = depthLayers.GetValue(at, rt);
            PixelPosition mouse = win.win.Mouse.Position.GetValue(at);
            // Only the camera's view trafo is used; the projection comes from projTrafos.
            Trafo3d view = settings._camera_.view.GetValue(at).ViewTrafo;
            Trafo3d[] proj = projTrafos.GetValue(at);
            bool secondHit = ((IAdaptiveValue<bool>)settings._secondHit_).GetValue(at);

            // Samples layer 0 of the depth texture at the normalized mouse position and maps each
            // hit with view * proj[0], which gives a list of 3D points.
            FSharpList<V3d> hits = Velvilio.Volumes.AppUtilities.ReadbackColorDepthSamples(depth, 0, view * proj[0], mouse.NormalizedPosition);

            FSharpOption<V3d> cursor;
            // An empty list gives no cursor. With at least two hits and secondHit set, the second
            // point is used; otherwise the first.
            if (hits.TailOrNull == null)
            {
                cursor = null;
            }
            else if (hits.TailOrNull.TailOrNull != null && secondHit)
            {
                // HeadOrDefault of the tail is the list's second element.
                cursor = FSharpOption<V3d>.Some(hits.TailOrNull.HeadOrDefault);
            }
            else
            {
                cursor = FSharpOption<V3d>.Some(hits.HeadOrDefault);
            }

            Report.Line("{0}", Program.Format("%A", cursor));
            // The model update is a side effect of evaluating the resource, so the cursor
            // refreshes only when the texture is pulled.
            update.Invoke(VolumeViewer.Message.NewSetCursor(cursor));
            return texture;
        }
    }

    /// <summary>
    /// Binds an adaptive texture as the diffuse texture of the wrapped node.
    /// </summary>
    [Serializable]
    internal sealed class DiffuseTextureSg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public IAdaptiveValue<ITexture> tex;

        internal DiffuseTextureSg(IAdaptiveValue<ITexture> tex)
        {
            this.tex = tex;
        }

        public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg)
        {
            return Aardvark.SceneGraph.SgFSharp.Sg.diffuseTexture<ITexture>(tex, sg);
        }
    }

    /// <summary>
    /// Function object around Shader.stereoTexture, for use with the effect builder.
    /// </summary>
    [Serializable]
    internal sealed class StereoTextureShader : FSharpFunc<Program.Shader.Vertex, FSharpExpr<V4d>>
    {
        internal StereoTextureShader()
        {
        }

        public override FSharpExpr<V4d> Invoke(Program.Shader.Vertex v)
        {
            return Program.Shader.stereoTexture(v);
        }

        internal static readonly Program.StereoTextureShader Instance = new Program.StereoTextureShader();
    }

    /// <summary>
    /// Empty tail that ends the stereo texture effect list.
    /// </summary>
    [Serializable]
    internal sealed class EmptyEffectsB : FSharpFunc<Unit, FSharpList<FShade.Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder;

        internal EmptyEffectsB(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder)
        {
            this.effectBuilder = effectBuilder;
        }

        public override FSharpList<FShade.Effect> Invoke(Unit unitVar)
        {
            return ((Aardvark.Rendering.EffectAPI.EffectBuilder)effectBuilder).Return(null);
        }
    }

    [Serializable]
    internal sealed class BindStereoEffects : FSharpFunc<Unit, FSharpList<FShade.Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder;

        internal BindStereoEffects(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder)
        {
            this.effectBuilder = effectBuilder;
        }

        public override FSharpList<FShade.Effect> Invoke(Unit unitVar)
        {
            // Binds stereoTexture and then returns unit, which gives a one-element effect list.
            return ((Aardvark.Rendering.EffectAPI.EffectBuilder)effectBuilder).Bind<Program.Shader.Vertex, V4d>(Program.StereoTextureShader.Instance, new Program.EmptyEffectsB(effectBuilder));
        }
    }

    [Serializable]
    internal sealed partial class AfterMainSg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        /// <summary>
        /// Render pass for the node this wraps.
        /// </summary>
        public RenderPass afterMain;

        internal AfterMainSg(RenderPass afterMain)
        {
            this.afterMain = afterMain;
        }
    }

    /// <summary>
    /// Function object around Shader.browserTexture.
    /// </summary>
    [Serializable]
    internal sealed class BrowserTextureShader : FSharpFunc<Program.Shader.Vertex, FSharpExpr<V4d>>
    {
        internal BrowserTextureShader()
        {
        }

        public override FSharpExpr<V4d> Invoke(Program.Shader.Vertex v)
        {
            return Program.Shader.browserTexture(v);
        }

        internal static readonly Program.BrowserTextureShader Instance = new Program.BrowserTextureShader();
    }

    [Serializable]
    internal sealed class EmptyEffectsC : FSharpFunc<Unit, FSharpList<FShade.Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder;

        internal EmptyEffectsC(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder)
        {
            this.effectBuilder = effectBuilder;
        }

        public override FSharpList<FShade.Effect> Invoke(Unit unitVar)
        {
            return ((Aardvark.Rendering.EffectAPI.EffectBuilder)effectBuilder).Return(null);
        }
    }

    [Serializable]
    internal sealed class BindBrowserEffects : FSharpFunc<Unit, FSharpList<FShade.Effect>>
    {
        public Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder;

        internal BindBrowserEffects(Aardvark.UI.FShadeSceneGraph.SgEffectBuilder<object> effectBuilder)
        {
            this.effectBuilder = effectBuilder;
        }

        public override FSharpList<FShade.Effect> Invoke(Unit unitVar)
        {
            // Same shape as BindStereoEffects, with browserTexture as the single effect.
            return ((Aardvark.Rendering.EffectAPI.EffectBuilder)effectBuilder).Bind<Program.Shader.Vertex, V4d>(Program.BrowserTextureShader.Instance, new Program.EmptyEffectsC(effectBuilder));
        }
    }

    [Serializable]
    internal sealed partial class BlendModeSgB : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public IAdaptiveValue<BlendMode> mode;

        internal BlendModeSgB(IAdaptiveValue<BlendMode> mode)
        {
            this.mode = mode;
        }
    }

    [Serializable]
    internal sealed partial class DepthTestSg : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        /// <summary>
        /// Adaptive depth test for the node this wraps.
        /// </summary>
        public IAdaptiveValue<DepthTest> test;

        internal DepthTestSg(IAdaptiveValue<DepthTest> test)
        {
            this.test = test;
        }
    }

    [Serializable]
    internal sealed partial class TrafoSgB : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        /// <summary>
        /// Constant trafo for the node this wraps; it is not adaptive.
        /// </summary>
        public Trafo3d m;

        internal TrafoSgB(Trafo3d m)
        {
            this.m = m;
        }
    }

    [Serializable]
    internal sealed partial class TrafoSgC : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public Trafo3d m;

        internal TrafoSgC(Trafo3d m)
        {
            this.m = m;
        }
    }

    /// <summary>
    /// Applies a constant, non-adaptive trafo to the wrapped node.
    /// </summary>
    [Serializable]
    internal sealed class TrafoSgD : FSharpFunc<Aardvark.SceneGraph.ISg, Aardvark.SceneGraph.ISg>
    {
        public Trafo3d m;

        internal TrafoSgD(Trafo3d m)
        {
            this.m = m;
        }

        public override Aardvark.SceneGraph.ISg Invoke(Aardvark.SceneGraph.ISg sg)
        {
            return Aardvark.SceneGraph.SgFSharp.Sg.transform(m, sg);
        }
    }

    /// <summary>
    /// FShade shader definitions and the vertex and fragment records they read and write.
    /// </summary>
    public static class Shader
    {
        /// <summary>
        /// Sampler taken from the diffuse samplers; browserTexture's type table refers to the
        /// Sampler2d type.
        /// </summary>
        public static FShade.Sampler2d sam
        {
            get { return App.Rendering.DiffuseSamplers.DiffuseSampler; }
        }

        /// <summary>
        /// Array sampler; stereoTexture's type table refers to the Sampler2dArray type.
        /// </summary>
        public static FShade.Sampler2dArray stereo
        {
            get { return App.Rendering.DiffuseSamplers.DiffuseSamplerArray; }
        }

        /// <summary>
        /// Maps to gl_Layer in generated shader code; calling it on the CPU throws.
        /// </summary>
        [FShade.GLSLIntrinsicAttribute("gl_Layer")]
        public static int layer()
        {
            throw new FShade.Imperative.FShadeOnlyInShaderCodeException("[FShade] gl_Layer can only be called in shaders");
        }

        /// <summary>
        /// Returns a quotation that Deserialize40 rebuilds at run time from a type table, the
        /// spliced values and serialized data. The spliced values are the fragment builder and v.
        /// The type table includes Sampler2dArray and int next to Vertex.
        /// </summary>
        public static FSharpExpr<V4d> stereoTexture(Program.Shader.Vertex v)
        {
            return FSharpExpr.Cast<V4d>(FSharpExpr.Deserialize40(typeof(App.Rendering.DiffuseSamplers), new Type[] { typeof(FShade.ShaderBuilders.BaseBuilder), typeof(Unit), typeof(V4d), typeof(FShade.ShaderBuilders.FragmentBuilder), typeof(int), typeof(Program.Shader), typeof(FShade.Sampler2dArray), typeof(V2d), typeof(double), typeof(Program.Shader.Vertex), typeof(Tuple<,>), typeof(string), typeof(Tuple<,,,,>) }, Array.Empty<Type>(), new FSharpExpr[] { FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@"), FSharpExpr.ValueWithName(v, "v"), FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@") }, new byte[] { 1, 1, 48, 1, 0, 1, 1, 49, 1, 5, 68, 101, 108, 97, 121, 1, 1, 50, 1, 1, 51, 1, 7, 117, 110, 105, 116, 86, 97, 114, 1, 1, 53, 1, 5, 108, 97, 121, 101, 114, 1, 1, 108, 1, 1, 52, 1, 1, 54, 1, 1, 55, 1, 1, 56, 1, 11, 83, 97, 109, 112, 108, 101, 76, 101, 118, 101, 108, 1, 6, 115, 116, 101, 114, 101, 111, 1, 1, 57, 1, 2, 116, 99, 1, 5, 99, 111, 108, 111, 114, 1, 6, 82, 101, 116, 117, 114, 110, 1, 2, 49, 48, 1, 2, 49, 49, 1, 2, 49, 50, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 63, 70, 58, 92, 79, 117, 116, 79, 102, 67, 111, 114, 101, 86, 111, 108, 117, 109, 101, 115, 45, 115, 116, 114, 101, 97, 109, 105, 110, 103, 92, 115, 114, 99, 92, 86, 111, 108, 117, 109, 101, 86, 105, 101, 119, 101, 114, 83, 116, 101, 114, 101, 111, 92, 80, 114, 111, 103, 114, 97, 109, 46, 102, 115, 0, 129, 101, 5, 0, 31, 0, 1, 1, 1, 1, 1, 1, 2, 2, 1, 0, 1, 0, 0, 0, 0, 0, 0, 3, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 0, 1, 2, 6, 1, 2, 2, 1, 0, 0, 0, 35, 0, 1, 0, 1, 7, 1, 8, 0, 0, 0, 1, 2, 9, 1, 2, 10, 1, 0, 0, 0, 35, 0, 1, 0, 31, 11, 1, 1, 1, 2, 12, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 13, 1, 0, 0, 1, 2, 4, 1, 0, 14, 0, 0, 1, 0, 1, 7, 1, 15, 1, 0, 0, 1, 0, 4, 16, 1, 17, 0, 1, 3, 1, 2, 16, 1, 0, 1, 0, 1, 1, 1, 1, 0, 14, 0, 0, 1, 1, 2, 13, 1, 0, 0, 0, 0, 1, 2, 18, 1, 2, 4, 1, 0, 0, 0, 31, 5, 1, 1, 0, 0, 0, 0, 0, 19, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 2, 1, 1, 2, 0, 0, 0, 0, 1, 0, 8, 1, 1, 2, 20, 1, 1, 1, 2, 21, 1, 0, 1, 1, 2, 22, 1, 1, 1, 2, 21, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 0, 0, 1, 0, 12, 23, 1, 1, 2, 21, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 22, 1, 1, 1, 2, 21, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 12, 24, 1, 1, 2, 21, 1, 0, 0, 0, 1, 0, 20, 128, 189, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 8, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 128, 189, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 20, 16, 1, 1, 2, 10, 1, 0, 0, 0, 0, 0, 0 }));
        }

        /// <summary>
        /// Built the same way as stereoTexture, with the fragment builder and v spliced; the type
        /// table uses Sampler2d instead of the array sampler.
        /// </summary>
        public static FSharpExpr<V4d> browserTexture(Program.Shader.Vertex v)
        {
            return FSharpExpr.Cast<V4d>(FSharpExpr.Deserialize40(typeof(App.Rendering.DiffuseSamplers), new Type[] { typeof(FShade.ShaderBuilders.BaseBuilder), typeof(Unit), typeof(V4d), typeof(FShade.ShaderBuilders.FragmentBuilder), typeof(FShade.Sampler2d), typeof(V2d), typeof(double), typeof(Program.Shader), typeof(double), typeof(void), typeof(Program.Shader.Vertex), typeof(LanguagePrimitives), typeof(Operators), typeof(Tuple<,>), typeof(string), typeof(Tuple<,,,,>), typeof(int) }, Array.Empty<Type>(), new FSharpExpr[] { FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@"), FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@"), FSharpExpr.ValueWithName(v, "v"), FSharpExpr.ValueWithName(v, "v") }, new byte[] { 1, 1, 48, 1, 0, 1, 1, 49, 1, 5, 68, 101, 108, 97, 121, 1, 1, 50, 1, 1, 51, 1, 7, 117, 110, 105, 116, 86, 97, 114, 1, 6, 82, 101, 116, 117, 114, 110, 1, 1, 52, 1, 1, 53, 1, 1, 54, 1, 11, 83, 97, 109, 112, 108, 101, 76, 101, 118, 101, 108, 1, 1, 55, 1, 3, 115, 97, 109, 1, 1, 56, 1, 1, 88, 1, 2, 49, 48, 1, 2, 116, 99, 1, 16, 111, 112, 95, 83, 117, 98, 116, 114, 97, 99, 116, 105, 111, 110, 36, 87, 1, 2, 49, 50, 1, 14, 111, 112, 95, 83, 117, 98, 116, 114, 97, 99, 116, 105, 111, 110, 1, 6, 97, 114, 103, 48, 95, 48, 1, 6, 97, 114, 103, 49, 95, 48, 1, 2, 49, 49, 1, 18, 83, 117, 98, 116, 114, 97, 99, 116, 105, 111, 110, 68, 121, 110, 97, 109, 105, 99, 1, 1, 89, 1, 2, 49, 51, 1, 2, 49, 52, 1, 2, 49, 53, 1, 2, 49, 54, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 63, 70, 58, 92, 79, 117, 116, 79, 102, 67, 111, 114, 101, 86, 111, 108, 117, 109, 101, 115, 45, 115, 116, 114, 101, 97, 109, 105, 110, 103, 92, 115, 114, 99, 92, 86, 111, 108, 117, 109, 101, 86, 105, 101, 119, 101, 114, 83, 116, 101, 114, 101, 111, 92, 80, 114, 111, 103, 114, 97, 109, 46, 102, 115, 0, 129, 201, 5, 0, 31, 0, 1, 1, 1, 1, 1, 1, 2, 2, 1, 0, 1, 0, 0, 0, 0, 0, 0, 3, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 0, 1, 2, 6, 1, 2, 2, 1, 0, 0, 0, 31, 5, 1, 1, 0, 0, 0, 0, 0, 7, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 1, 1, 0, 31, 8, 1, 1, 1, 2, 9, 1, 0, 1, 1, 2, 10, 1, 0, 0, 1, 2, 4, 1, 0, 11, 0, 0, 1, 0, 1, 12, 1, 13, 1, 0, 0, 1, 0, 26, 9, 1, 1, 1, 2, 14, 1, 0, 1, 1, 2, 14, 1, 0, 0, 0, 1, 0, 37, 9, 1, 15, 0, 1, 0, 4, 16, 1, 17, 0, 1, 3, 1, 2, 16, 1, 0, 2, 0, 0, 1, 0, 51, 18, 1, 19, 1, 20, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 1, 2, 21, 1, 2, 10, 1, 0, 0, 2, 22, 1, 2, 10, 1, 0, 0, 0, 1, 23, 1, 24, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 1, 1, 1, 1, 1, 2, 0, 1, 0, 14, 0, 255, 0, 0, 240, 63, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 37, 9, 1, 25, 0, 1, 0, 4, 16, 1, 17, 0, 1, 3, 1, 2, 16, 1, 0, 3, 0, 0, 0, 0, 1, 0, 14, 0, 0, 1, 1, 2, 10, 1, 0, 0, 0, 0, 0, 0, 1, 0, 8, 1, 1, 2, 26, 1, 1, 1, 2, 27, 1, 0, 1, 1, 2, 28, 1, 1, 1, 2, 27, 1, 0, 1, 1, 2, 29, 1, 0, 1, 1, 2, 29, 1, 0, 1, 1, 2, 29, 1, 0, 1, 1, 2, 29, 1, 0, 0, 0, 0, 1, 0, 12, 30, 1, 1, 2, 27, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 28, 1, 1, 1, 2, 27, 1, 0, 1, 1, 2, 29, 1, 0, 1, 1, 2, 29, 1, 0, 1, 1, 2, 29, 1, 0, 1, 1, 2, 29, 1, 0, 0, 0, 1, 0, 12, 31, 1, 1, 2, 27, 1, 0, 0, 0, 1, 0, 20, 128, 199, 1, 1, 2, 29, 1, 0, 0, 0, 1, 0, 20, 8, 1, 1, 2, 29, 1, 0, 0, 0, 1, 0, 20, 128, 199, 1, 1, 2, 29, 1, 0, 0, 0, 1, 0, 20, 16, 1, 1, 2, 29, 1, 0, 0, 0, 0, 0, 0 }));
        }

        /// <summary>
        /// Vertex-stage quotation over PointVertex; the spliced values are the vertex builder and
        /// v.
        /// </summary>
        public static FSharpExpr<Program.Shader.PointVertex> pointSize(Program.Shader.PointVertex v)
        {
            return FSharpExpr.Cast<Program.Shader.PointVertex>(FSharpExpr.Deserialize40(typeof(App.Rendering.DiffuseSamplers), new Type[] { typeof(FShade.ShaderBuilders.BaseBuilder), typeof(Unit), typeof(Program.Shader.PointVertex), typeof(FShade.ShaderBuilders.VertexBuilder), typeof(double), typeof(Tuple<,>), typeof(string), typeof(Tuple<,,,,>), typeof(int) }, Array.Empty<Type>(), new FSharpExpr[] { FSharpExpr.ValueWithName(FShade.ShaderBuilders.vertex, "builder@"), FSharpExpr.ValueWithName(FShade.ShaderBuilders.vertex, "builder@"), FSharpExpr.ValueWithName(v, "v"), FSharpExpr.ValueWithName(v, "v"), FSharpExpr.ValueWithName(v, "v") }, new byte[] { 1, 1, 48, 1, 0, 1, 1, 49, 1, 5, 68, 101, 108, 97, 121, 1, 1, 50, 1, 1, 51, 1, 7, 117, 110, 105, 116, 86, 97, 114, 1, 6, 82, 101, 116, 117, 114, 110, 1, 1, 52, 1, 1, 115, 1, 2, 102, 99, 1, 1, 99, 1, 2, 112, 99, 1, 1, 53, 1, 1, 54, 1, 1, 55, 1, 1, 56, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 63, 70, 58, 92, 79, 117, 116, 79, 102, 67, 111, 114, 101, 86, 111, 108, 117, 109, 101, 115, 45, 115, 116, 114, 101, 97, 109, 105, 110, 103, 92, 115, 114, 99, 92, 86, 111, 108, 117, 109, 101, 86, 105, 101, 119, 101, 114, 83, 116, 101, 114, 101, 111, 92, 80, 114, 111, 103, 114, 97, 109, 46, 102, 115, 0, 129, 77, 5, 0, 31, 0, 1, 1, 1, 1, 1, 1, 2, 2, 1, 0, 1, 0, 0, 0, 0, 0, 0, 3, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 0, 1, 2, 6, 1, 2, 2, 1, 0, 0, 0, 31, 5, 1, 1, 0, 0, 0, 0, 0, 7, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 1, 1, 0, 35, 0, 1, 0, 14, 0, 255, 0, 0, 62, 64, 1, 1, 2, 8, 1, 0, 0, 0, 1, 2, 9, 1, 2, 8, 1, 0, 0, 0, 3, 4, 1, 0, 1, 0, 4, 4, 1, 10, 0, 1, 3, 1, 2, 4, 1, 0, 2, 0, 1, 0, 4, 4, 1, 11, 0, 1, 3, 1, 2, 4, 1, 0, 3, 0, 1, 1, 1, 1, 0, 4, 4, 1, 12, 0, 1, 3, 1, 2, 4, 1, 0, 4, 0, 0, 0, 0, 0, 1, 0, 8, 1, 1, 2, 13, 1, 1, 1, 2, 14, 1, 0, 1, 1, 2, 15, 1, 1, 1, 2, 14, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 0, 0, 0, 1, 0, 12, 17, 1, 1, 2, 14, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 15, 1, 1, 1, 2, 14, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 1, 1, 2, 16, 1, 0, 0, 0, 1, 0, 12, 18, 1, 1, 2, 14, 1, 0, 0, 0, 1, 0, 20, 128, 231, 1, 1, 2, 16, 1, 0, 0, 0, 1, 0, 20, 8, 1, 1, 2, 16, 1, 0, 0, 0, 1, 0, 20, 128, 231, 1, 1, 2, 16, 1, 0, 0, 0, 1, 0, 20, 14, 1, 1, 2, 16, 1, 0, 0, 0, 0, 0, 0 }));
        }

        /// <summary>
        /// Fragment-stage quotation over PointVertex; its type table includes FShade.Primitives and
        /// V2d.
        /// </summary>
        public static FSharpExpr<V4d> pointCircular(Program.Shader.PointVertex v)
        {
            return FSharpExpr.Cast<V4d>(FSharpExpr.Deserialize40(typeof(App.Rendering.DiffuseSamplers), new Type[] { typeof(FShade.ShaderBuilders.BaseBuilder), typeof(Unit), typeof(V4d), typeof(FShade.ShaderBuilders.FragmentBuilder), typeof(V2d), typeof(Operators), typeof(double), typeof(double), typeof(Program.Shader.PointVertex), typeof(void), typeof(FShade.Primitives), typeof(Tuple<,>), typeof(string), typeof(Tuple<,,,,>), typeof(int) }, Array.Empty<Type>(), new FSharpExpr[] { FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@"), FSharpExpr.ValueWithName(v, "v"), FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@"), FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@"), FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@"), FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@"), FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@"), FSharpExpr.ValueWithName(v, "v") }, new byte[] { 1, 1, 48, 1, 0, 1, 1, 49, 1, 5, 68, 101, 108, 97, 121, 1, 1, 50, 1, 1, 51, 1, 7, 117, 110, 105, 116, 86, 97, 114, 1, 16, 111, 112, 95, 83, 117, 98, 116, 114, 97, 99, 116, 105, 111, 110, 36, 87, 1, 1, 53, 1, 14, 111, 112, 95, 83, 117, 98, 116, 114, 97, 99, 116, 105, 111, 110, 1, 1, 52, 1, 6, 97, 114, 103, 48, 95, 48, 1, 6, 97, 114, 103, 49, 95, 48, 1, 13, 111, 112, 95, 77, 117, 108, 116, 105, 112, 108, 121, 36, 87, 1, 11, 111, 112, 95, 77, 117, 108, 116, 105, 112, 108, 121, 1, 1, 54, 1, 1, 55, 1, 1, 56, 1, 2, 112, 99, 1, 2, 73, 73, 1, 1, 100, 1, 7, 67, 111, 109, 98, 105, 110, 101, 1, 14, 111, 112, 95, 71, 114, 101, 97, 116, 101, 114, 84, 104, 97, 110, 1, 13, 76, 101, 110, 103, 116, 104, 83, 113, 117, 97, 114, 101, 100, 1, 2, 49, 48, 1, 7, 100, 105, 115, 99, 97, 114, 100, 1, 1, 57, 1, 4, 90, 101, 114, 111, 1, 6, 82, 101, 116, 117, 114, 110, 1, 1, 99, 1, 2, 49, 49, 1, 2, 49, 50, 1, 2, 49, 51, 1, 2, 49, 52, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 63, 70, 58, 92, 79, 117, 116, 79, 102, 67, 111, 114, 101, 86, 111, 108, 117, 109, 101, 115, 45, 115, 116, 114, 101, 97, 109, 105, 110, 103, 92, 115, 114, 99, 92, 86, 111, 108, 117, 109, 101, 86, 105, 101, 119, 101, 114, 83, 116, 101, 114, 101, 111, 92, 80, 114, 111, 103, 114, 97, 109, 46, 102, 115, 0, 130, 161, 5, 0, 31, 0, 1, 1, 1, 1, 1, 1, 2, 2, 1, 0, 1, 0, 0, 0, 0, 0, 0, 3, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 0, 1, 2, 6, 1, 2, 2, 1, 0, 0, 0, 35, 0, 1, 0, 51, 7, 1, 8, 1, 9, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 1, 2, 11, 1, 2, 10, 1, 0, 0, 2, 12, 1, 2, 10, 1, 0, 0, 0, 31, 10, 1, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 1, 2, 10, 1, 0, 9, 0, 0, 1, 1, 1, 1, 1, 2, 0, 1, 0, 51, 13, 1, 8, 1, 14, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 15, 1, 0, 1, 1, 2, 10, 1, 0, 0, 1, 2, 11, 1, 2, 10, 1, 0, 0, 2, 12, 1, 2, 15, 1, 0, 0, 0, 31, 10, 1, 1, 1, 2, 10, 1, 0, 1, 1, 2, 16, 1, 0, 0, 1, 2, 10, 1, 0, 14, 0, 0, 1, 1, 1, 1, 1, 2, 0, 1, 0, 4, 17, 1, 18, 0, 1, 3, 1, 2, 17, 1, 0, 1, 0, 1, 0, 14, 0, 255, 0, 0, 0, 64, 1, 1, 2, 15, 1, 0, 0, 0, 0, 1, 0, 25, 10, 1, 19, 1, 2, 10, 1, 0, 0, 0, 0, 0, 1, 2, 20, 1, 2, 10, 1, 0, 0, 0, 31, 0, 1, 1, 1, 2, 2, 1, 0, 1, 0, 0, 0, 0, 0, 21, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 2, 1, 0, 0, 0, 1, 0, 1, 8, 1, 22, 0, 1, 1, 2, 15, 1, 0, 0, 1, 0, 25, 10, 1, 23, 1, 2, 16, 1, 0, 0, 0, 1, 1, 1, 0, 1, 0, 14, 0, 255, 0, 0, 240, 63, 1, 1, 2, 15, 1, 0, 0, 0, 0, 1, 0, 29, 0, 1, 0, 1, 24, 1, 25, 0, 0, 0, 1, 0, 31, 0, 1, 0, 1, 2, 26, 1, 0, 27, 0, 0, 1, 3, 1, 2, 5, 1, 0, 4, 0, 0, 1, 0, 31, 0, 1, 0, 1, 2, 26, 1, 0, 27, 0, 0, 1, 3, 1, 2, 5, 1, 0, 3, 0, 0, 1, 0, 31, 0, 1, 1, 1, 1, 1, 1, 2, 2, 1, 0, 1, 0, 0, 0, 0, 0, 0, 3, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 5, 1, 2, 6, 1, 2, 2, 1, 0, 0, 0, 31, 5, 1, 1, 0, 0, 0, 0, 0, 28, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 6, 1, 0, 4, 17, 1, 29, 0, 1, 3, 1, 2, 17, 1, 0, 7, 0, 0, 0, 0, 0, 0, 1, 0, 8, 1, 1, 2, 30, 1, 1, 1, 2, 31, 1, 0, 1, 1, 2, 32, 1, 1, 1, 2, 31, 1, 0, 1, 1, 2, 33, 1, 0, 1, 1, 2, 33, 1, 0, 1, 1, 2, 33, 1, 0, 1, 1, 2, 33, 1, 0, 0, 0, 0, 1, 0, 12, 34, 1, 1, 2, 31, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 32, 1, 1, 1, 2, 31, 1, 0, 1, 1, 2, 33, 1, 0, 1, 1, 2, 33, 1, 0, 1, 1, 2, 33, 1, 0, 1, 1, 2, 33, 1, 0, 0, 0, 1, 0, 12, 35, 1, 1, 2, 31, 1, 0, 0, 0, 1, 0, 20, 128, 235, 1, 1, 2, 33, 1, 0, 0, 0, 1, 0, 20, 8, 1, 1, 2, 33, 1, 0, 0, 0, 1, 0, 20, 128, 235, 1, 1, 2, 33, 1, 0, 0, 0, 1, 0, 20, 16, 1, 1, 2, 33, 1, 0, 0, 0, 0, 0, 0 }));
        }

        /// <summary>
        /// Fragment-stage quotation that takes and returns a Frag record.
        /// </summary>
        public static FSharpExpr<Program.Shader.Frag> emptyDepthLayers(Program.Shader.Frag v)
        {
            return FSharpExpr.Cast<Program.Shader.Frag>(FSharpExpr.Deserialize40(typeof(App.Rendering.DiffuseSamplers), new Type[] { typeof(FShade.ShaderBuilders.BaseBuilder), typeof(Unit), typeof(Program.Shader.Frag), typeof(FShade.ShaderBuilders.FragmentBuilder), typeof(V4d), typeof(double), typeof(void), typeof(double), typeof(Tuple<,>), typeof(string), typeof(Tuple<,,,,>), typeof(int) }, Array.Empty<Type>(), new FSharpExpr[] { FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@"), FSharpExpr.ValueWithName(FShade.ShaderBuilders.fragment, "builder@"), FSharpExpr.ValueWithName(v, "v"), FSharpExpr.ValueWithName(v, "v"), FSharpExpr.ValueWithName(v, "v") }, new byte[] { 1, 1, 48, 1, 0, 1, 1, 49, 1, 5, 68, 101, 108, 97, 121, 1, 1, 50, 1, 1, 51, 1, 7, 117, 110, 105, 116, 86, 97, 114, 1, 6, 82, 101, 116, 117, 114, 110, 1, 1, 99, 1, 1, 52, 1, 1, 53, 1, 1, 90, 1, 2, 102, 99, 1, 1, 55, 1, 5, 100, 101, 112, 116, 104, 1, 1, 56, 1, 1, 57, 1, 2, 49, 48, 1, 2, 49, 49, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 63, 70, 58, 92, 79, 117, 116, 79, 102, 67, 111, 114, 101, 86, 111, 108, 117, 109, 101, 115, 45, 115, 116, 114, 101, 97, 109, 105, 110, 103, 92, 115, 114, 99, 92, 86, 111, 108, 117, 109, 101, 86, 105, 101, 119, 101, 114, 83, 116, 101, 114, 101, 111, 92, 80, 114, 111, 103, 114, 97, 109, 46, 102, 115, 0, 129, 167, 5, 0, 31, 0, 1, 1, 1, 1, 1, 1, 2, 2, 1, 0, 1, 0, 0, 0, 0, 0, 0, 3, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 0, 1, 2, 6, 1, 2, 2, 1, 0, 0, 0, 31, 5, 1, 1, 0, 0, 0, 0, 0, 7, 1, 1, 1, 2, 4, 1, 0, 0, 1, 3, 1, 2, 5, 1, 0, 1, 1, 0, 35, 0, 1, 0, 4, 4, 1, 8, 0, 1, 3, 1, 2, 4, 1, 0, 2, 0, 1, 2, 8, 1, 2, 9, 1, 0, 0, 0, 35, 0, 1, 0, 26, 9, 1, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 1, 1, 2, 10, 1, 0, 0, 0, 1, 0, 37, 9, 1, 11, 0, 1, 0, 4, 4, 1, 12, 0, 1, 3, 1, 2, 4, 1, 0, 3, 0, 0, 1, 0, 14, 0, 255, 0, 0, 240, 63, 1, 1, 2, 13, 1, 0, 0, 0, 1, 0, 14, 0, 255, 0, 0, 240, 63, 1, 1, 2, 13, 1, 0, 0, 0, 1, 0, 14, 0, 255, 0, 0, 240, 63, 1, 1, 2, 13, 1, 0, 0, 0, 0, 1, 2, 14, 1, 2, 9, 1, 0, 0, 0, 3, 4, 1, 0, 1, 1, 1, 1, 0, 4, 4, 1, 12, 0, 1, 3, 1, 2, 4, 1, 0, 4, 0, 1, 1, 2, 0, 0, 0, 0, 0, 1, 0, 8, 1, 1, 2, 15, 1, 1, 1, 2, 16, 1, 0, 1, 1, 2, 17, 1, 1, 1, 2, 16, 1, 0, 1, 1, 2, 18, 1, 0, 1, 1, 2, 18, 1, 0, 1, 1, 2, 18, 1, 0, 1, 1, 2, 18, 1, 0, 0, 0, 0, 1, 0, 12, 19, 1, 1, 2, 16, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 17, 1, 1, 1, 2, 16, 1, 0, 1, 1, 2, 18, 1, 0, 1, 1, 2, 18, 1, 0, 1, 1, 2, 18, 1, 0, 1, 1, 2, 18, 1, 0, 0, 0, 1, 0, 12, 20, 1, 1, 2, 16, 1, 0, 0, 0, 1, 0, 20, 128, 255, 1, 1, 2, 18, 1, 0, 0, 0, 1, 0, 20, 8, 1, 1, 2, 18, 1, 0, 0, 0, 1, 0, 20, 128, 255, 1, 1, 2, 18, 1, 0, 0, 0, 1, 0, 20, 16, 1, 1, 2, 18, 1, 0, 0, 0, 0, 0, 0 }));
        }

        /// <summary>
        /// Fragment input record; the attributes tie FragCoord and TexCoord to their shader
        /// semantics.
        /// </summary>
        [Serializable]
        public sealed class Vertex : IEquatable<Program.Shader.Vertex>, System.Collections.IStructuralEquatable
        {
            internal V4d fragCoordValue;
            internal V2d texCoordValue;

            [FShade.InstrinsicAttributes.FragCoordAttribute]
            public V4d FragCoord
            {
                get { return fragCoordValue; }
            }

            [Aardvark.Rendering.TexCoordAttribute]
            public V2d TexCoord
            {
                get { return texCoordValue; }
            }

            public Vertex(V4d fragCoord, V2d texCoord)
            {
                fragCoordValue = fragCoord;
                texCoordValue = texCoord;
            }

            public override string ToString()
            {
                return Program.Format("%+A", this);
            }

            /// <summary>
            /// Hashes texCoord first and fragCoord second through CombineHash.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int hash = 0;
                hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, texCoordValue));
                hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, fragCoordValue));
                return hash;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Returns false for null or another type; otherwise compares fragCoord, then texCoord,
            /// with comp.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                Program.Shader.Vertex other = obj as Program.Shader.Vertex;
                if (other == null)
                {
                    return false;
                }
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, fragCoordValue, other.fragCoordValue)
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, texCoordValue, other.texCoordValue);
            }

            public bool Equals(Program.Shader.Vertex obj)
            {
                if (obj == null)
                {
                    return false;
                }
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(fragCoordValue, obj.fragCoordValue)
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(texCoordValue, obj.texCoordValue);
            }

            public sealed override bool Equals(object obj)
            {
                Program.Shader.Vertex other = obj as Program.Shader.Vertex;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }
        }

        /// <summary>
        /// Point vertex record; the attributes tie position, colour, point size and point
        /// coordinate to their built-in semantics.
        /// </summary>
        [Serializable]
        public sealed class PointVertex : IEquatable<Program.Shader.PointVertex>, System.Collections.IStructuralEquatable
        {
            internal V4d positionValue;
            internal V4d colorValue;
            internal double pointSizeValue;
            internal V2d pointCoordValue;

            [FShade.InstrinsicAttributes.PositionAttribute]
            public V4d Position
            {
                get { return positionValue; }
            }

            [FShade.InstrinsicAttributes.ColorAttribute]
            public V4d Color
            {
                get { return colorValue; }
            }

            [FShade.InstrinsicAttributes.PointSizeAttribute]
            public double PointSize
            {
                get { return pointSizeValue; }
            }

            [FShade.InstrinsicAttributes.PointCoordAttribute]
            public V2d PointCoord
            {
                get { return pointCoordValue; }
            }

            public PointVertex(V4d position, V4d color, double pointSize, V2d pointCoord)
            {
                positionValue = position;
                colorValue = color;
                pointSizeValue = pointSize;
                pointCoordValue = pointCoord;
            }

            public override string ToString()
            {
                return Program.Format("%+A", this);
            }

            /// <summary>
            /// The hash order is the reverse of the field order: pointCoord, pointSize, colour,
            /// position.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int hash = 0;
                hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, pointCoordValue));
                hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, pointSizeValue));
                hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, colorValue));
                hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, positionValue));
                return hash;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// pointSize is compared with ==, so under this overload two NaN sizes are unequal.
            /// Equals(PointVertex) uses double.Equals instead, which treats NaN as equal to NaN.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                Program.Shader.PointVertex other = obj as Program.Shader.PointVertex;
                if (other == null)
                {
                    return false;
                }
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, positionValue, other.positionValue)
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, colorValue, other.colorValue)
                    && pointSizeValue == other.pointSizeValue
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, pointCoordValue, other.pointCoordValue);
            }

            public bool Equals(Program.Shader.PointVertex obj)
            {
                if (obj == null)
                {
                    return false;
                }
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(positionValue, obj.positionValue)
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(colorValue, obj.colorValue)
                    && pointSizeValue.Equals(obj.pointSizeValue)
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(pointCoordValue, obj.pointCoordValue);
            }

            public sealed override bool Equals(object obj)
            {
                Program.Shader.PointVertex other = obj as Program.Shader.PointVertex;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }
        }

        /// <summary>
        /// Fragment output record holding a colour, the fragment coordinate and a depth vector.
        /// </summary>
        [Serializable]
        public sealed class Frag : IEquatable<Program.Shader.Frag>, System.Collections.IStructuralEquatable
        {
            internal V4d colorValue;
            internal V4d fragCoordValue;
            internal V4d depthValue;

            [FShade.InstrinsicAttributes.ColorAttribute]
            public V4d Color
            {
                get { return colorValue; }
            }

            [FShade.InstrinsicAttributes.FragCoordAttribute]
            public V4d FragCoord
            {
                get { return fragCoordValue; }
            }

            /// <summary>
            /// Bound by the semantic attribute to the "DepthLayers" output.
            /// </summary>
            [FShade.SemanticAttribute("DepthLayers")]
            public V4d depth
            {
                get { return depthValue; }
            }

            public Frag(V4d color, V4d fragCoord, V4d depth)
            {
                colorValue = color;
                fragCoordValue = fragCoord;
                depthValue = depth;
            }

            public override string ToString()
            {
                return Program.Format("%+A", this);
            }

            /// <summary>
            /// Hashes depth, fragCoord and colour, in that order.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int hash = 0;
                hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, depthValue));
                hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, fragCoordValue));
                hash = Program.CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, colorValue));
                return hash;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                Program.Shader.Frag other = obj as Program.Shader.Frag;
                if (other == null)
                {
                    return false;
                }
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, colorValue, other.colorValue)
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, fragCoordValue, other.fragCoordValue)
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, depthValue, other.depthValue);
            }

            public bool Equals(Program.Shader.Frag obj)
            {
                if (obj == null)
                {
                    return false;
                }
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(colorValue, obj.colorValue)
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(fragCoordValue, obj.fragCoordValue)
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(depthValue, obj.depthValue);
            }

            public sealed override bool Equals(object obj)
            {
                Program.Shader.Frag other = obj as Program.Shader.Frag;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }
        }
    }
}
