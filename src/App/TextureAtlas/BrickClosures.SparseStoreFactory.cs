/*
 * Builds, at run time, a curried function that forwards its two arguments to a generic static
 * method chosen by type, by emitting IL through the state-monad code generator.
 * SparseStoreFactory.Invoke closes createSparseStore over the given type and starts a chain of
 * closures. In that chain LoadArgZeroFunc emits ldarg 0, LoadArgOneFunc emits ldarg 1,
 * CallMethodFunc emits the call and ReturnUnitState emits the final ret, and bind nodes thread one
 * CodeGenState through them in that order. IdentityState2 and IdentityStateFunc end a chain by
 * passing the state on unchanged. NewObjFunc, ChainState, ReturnStateFunc and ReturnBindState form
 * a second chain that emits newobj for a constructor and then ret.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Aardvark.Volumes;
using CodeGenState = Aardvark.Base.IL.Frontend.CodeGenState;
using Frontend = Aardvark.Base.IL.Frontend;
using IL = Aardvark.Base.IL.Frontend.IL;
using State = Aardvark.Base.IL.StateMonad.State;

namespace App.TextureAtlas
{
    internal static partial class BrickClosures
    {
        /// <summary>
        /// Bind node built by ReturnUnitState. State.bind runs Continuation on the state first,
        /// then applies Step to the unit result and runs the action it returns, so Continuation's
        /// instructions come before Step's.
        /// </summary>
        [Serializable]
        internal sealed class BindState2 : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            /// <summary>
            /// Part that runs after Continuation; ReturnUnitState passes IdentityStateFunc here, so
            /// nothing is emitted after it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> Step;

            /// <summary>
            /// State action that runs first; ReturnUnitState supplies IL.ret.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Continuation;

            [DebuggerNonUserCode]
            internal BindState2(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> f, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> m)
            {
                this.Step = f;
                this.Continuation = m;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                // The returned tuple holds the state after both parts have run; its Unit item
                // carries no data.
                return State.bind<Unit, CodeGenState, Unit>(Step, Continuation, s);
            }
        }
        /// <summary>
        /// Emits the closing ret of the forwarding code. The type has no fields, so the single
        /// shared UnitInstance serves every chain.
        /// </summary>
        [Serializable]
        internal sealed class ReturnUnitState : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            internal static readonly ReturnUnitState UnitInstance = new ReturnUnitState();
            [DebuggerNonUserCode]
            internal ReturnUnitState()
            {
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Invoke(Unit _arg7)
            {
                // Pairing ret with the identity step ends the chain, so no instruction follows
                // ret.
                FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> a = BrickClosures.IdentityStateFunc.UnitFuncInstance;
                FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> b = IL.ret;
                return new BindState2(a, b);
            }
        }
        /// <summary>
        /// Bind node built by CallMethodFunc; through State.bind it emits the call instruction
        /// before the ret that ReturnUnitState produces.
        /// </summary>
        [Serializable]
        internal sealed class SequenceState : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> Step;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Continuation;

            [DebuggerNonUserCode]
            internal SequenceState(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> f, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> m)
            {
                this.Step = f;
                this.Continuation = m;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                return State.bind<Unit, CodeGenState, Unit>(Step, Continuation, s);
            }
        }
        /// <summary>
        /// Step that emits a call to the closed generic method and then continues with
        /// ReturnUnitState.
        /// </summary>
        [Serializable]
        internal sealed class CallMethodFunc : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            /// <summary>
            /// Closed generic method from SparseStoreFactory.Invoke. It was found with
            /// BindingFlags.Static, so the call takes the loaded values as parameters and not as a
            /// receiver.
            /// </summary>
            public System.Reflection.MethodInfo mCreate;

            [DebuggerNonUserCode]
            internal CallMethodFunc(System.Reflection.MethodInfo mCreate)
            {
                this.mCreate = mCreate;
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Invoke(Unit _arg6)
            {
                FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> a = ReturnUnitState.UnitInstance;
                // By the time this call runs in the generated code, the values from ldarg 0 and
                // ldarg 1 are already on the evaluation stack.
                FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> b = IL.call(mCreate);
                return new SequenceState(a, b);
            }
        }
        /// <summary>
        /// Bind node built by LoadArgOneFunc: it emits ldarg 1 first and then the part of the chain
        /// that comes from CallMethodFunc.
        /// </summary>
        [Serializable]
        internal sealed class BindThenState : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> Step;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Continuation;

            [DebuggerNonUserCode]
            internal BindThenState(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> f, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> m)
            {
                this.Step = f;
                this.Continuation = m;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                return State.bind<Unit, CodeGenState, Unit>(Step, Continuation, s);
            }
        }
        /// <summary>
        /// Second emitting step. It pushes argument 1 and passes mCreate on to CallMethodFunc so
        /// the call comes next.
        /// </summary>
        [Serializable]
        internal sealed class LoadArgOneFunc : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            public System.Reflection.MethodInfo mCreate;

            [DebuggerNonUserCode]
            internal LoadArgOneFunc(System.Reflection.MethodInfo mCreate)
            {
                this.mCreate = mCreate;
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Invoke(Unit _arg5)
            {
                FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> a = new CallMethodFunc(mCreate);
                // IL passes parameters in the order they were pushed, so argument 1 must follow
                // argument 0 to land in the target's second parameter.
                FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> b = IL.ldarg(1);
                return new BindThenState(a, b);
            }
        }
        /// <summary>
        /// Bind node built by LoadArgZeroFunc: it emits ldarg 0 first and then the rest of the
        /// chain from LoadArgOneFunc.
        /// </summary>
        [Serializable]
        internal sealed class BindLoadArgState : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> Step;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Continuation;

            [DebuggerNonUserCode]
            internal BindLoadArgState(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> f, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> m)
            {
                this.Step = f;
                this.Continuation = m;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                return State.bind<Unit, CodeGenState, Unit>(Step, Continuation, s);
            }
        }
        /// <summary>
        /// First emitting step of the chain that SparseStoreFactory starts. It only carries mCreate
        /// forward, because no instruction before the call needs it.
        /// </summary>
        [Serializable]
        internal sealed class LoadArgZeroFunc : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            public System.Reflection.MethodInfo mCreate;

            [DebuggerNonUserCode]
            internal LoadArgZeroFunc(System.Reflection.MethodInfo mCreate)
            {
                this.mCreate = mCreate;
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Invoke(Unit _arg)
            {
                FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> a = new LoadArgOneFunc(mCreate);
                // Argument 0 is pushed first so it becomes the target method's first parameter.
                FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> b = IL.ldarg(0);
                return new BindLoadArgState(a, b);
            }
        }
        /// <summary>
        /// Entry point of the chain. It holds the outermost step, which maps unit to a state
        /// action, and runs that step against a given state.
        /// </summary>
        [Serializable]
        internal sealed class InvokeFastState : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> Step;

            [DebuggerNonUserCode]
            internal InvokeFastState(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> f)
            {
                this.Step = f;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                // InvokeFast applies Step to unit, passed as null because that is F# unit at run
                // time, and then to s in one call. This emits the whole ldarg 0, ldarg 1, call,
                // ret sequence into s.
                return FSharpFunc<Unit, CodeGenState>.InvokeFast<Tuple<CodeGenState, Unit>>(Step, null, s);
            }
        }
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        [SpecialName]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        internal static class SparseStoreFactory
        {
            /// <summary>
            /// For type t the result is a curried function of a string and a VolumeImportConfig.
            /// Its generated body loads both arguments, calls createSparseStore closed over t, and
            /// returns.
            /// </summary>
            internal static FSharpFunc<string, FSharpFunc<VolumeImportConfig, Unit>> Invoke(Type t)
            {
                // The target method is looked up on the type that declares VolumeImporter.Marker,
                // not on Marker itself.
                Type declaringType = typeof(VolumeImporter.Marker).DeclaringType;
                // Both public and non-public static methods match. If several overloads share the
                // name, GetMethod throws AmbiguousMatchException instead of returning one of them.
                System.Reflection.MethodInfo method = declaringType.GetMethod("createSparseStore", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                // A missing method is reported only through this generic exception; there is no
                // fallback.
                if ((object)method == null)
                {
                    throw new Exception("[VolumeStore] internal error");
                }
                // MakeGenericMethod throws if the found method is not a generic definition with
                // exactly one type parameter, or if t breaks its constraints.
                System.Reflection.MethodInfo methodInfo = method.MakeGenericMethod(t);
                // A new closure chain is built on every call, and cil.Run turns the emitted
                // instructions into the returned function.
                return Frontend.cil.Run<FSharpFunc<string, FSharpFunc<VolumeImportConfig, Unit>>>(new InvokeFastState(new LoadArgZeroFunc(methodInfo)));
            }
        }
        /// <summary>
        /// State action that returns the state it receives unchanged and emits no code; it serves
        /// as the empty tail after ret.
        /// </summary>
        [Serializable]
        internal sealed class IdentityState2 : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            internal static readonly IdentityState2 IdentityInstance = new IdentityState2();

            [DebuggerNonUserCode]
            internal IdentityState2()
            {
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                // The null second item is the F# unit value.
                return new Tuple<CodeGenState, Unit>(s, null);
            }
        }
        /// <summary>
        /// Maps unit to the shared IdentityState2, so either chain can end without allocating.
        /// </summary>
        [Serializable]
        internal sealed class IdentityStateFunc : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            internal static readonly IdentityStateFunc UnitFuncInstance = new IdentityStateFunc();

            [DebuggerNonUserCode]
            internal IdentityStateFunc()
            {
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Invoke(Unit _arg11)
            {
                return IdentityState2.IdentityInstance;
            }
        }
        /// <summary>
        /// Bind node built by ReturnStateFunc: it emits ret and then runs the identity tail.
        /// </summary>
        [Serializable]
        internal sealed class ReturnBindState : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> Step;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Continuation;

            [DebuggerNonUserCode]
            internal ReturnBindState(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> f, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> m)
            {
                this.Step = f;
                this.Continuation = m;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                return State.bind<Unit, CodeGenState, Unit>(Step, Continuation, s);
            }
        }
        /// <summary>
        /// Same ret-and-stop step as ReturnUnitState, but reached from NewObjFunc.
        /// </summary>
        [Serializable]
        internal sealed class ReturnStateFunc : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            internal static readonly ReturnStateFunc ReturnInstance = new ReturnStateFunc();

            [DebuggerNonUserCode]
            internal ReturnStateFunc()
            {
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Invoke(Unit _arg10)
            {
                FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> a = IdentityStateFunc.UnitFuncInstance;
                FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> b = IL.ret;
                return new ReturnBindState(a, b);
            }
        }
        /// <summary>
        /// Bind node built by NewObjFunc; it places newobj before the ret step.
        /// </summary>
        [Serializable]
        internal sealed class ChainState : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> Step;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Continuation;

            [DebuggerNonUserCode]
            internal ChainState(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> f, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> m)
            {
                this.Step = f;
                this.Continuation = m;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                return State.bind<Unit, CodeGenState, Unit>(Step, Continuation, s);
            }
        }
        /// <summary>
        /// Step that emits newobj for ctor and then ret, so the generated code returns the object
        /// it has just created.
        /// </summary>
        [Serializable]
        internal sealed class NewObjFunc : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            /// <summary>
            /// Constructor that the emitted newobj invokes.
            /// </summary>
            public System.Reflection.ConstructorInfo ctor;

            [DebuggerNonUserCode]
            internal NewObjFunc(System.Reflection.ConstructorInfo ctor)
            {
                this.ctor = ctor;
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Invoke(Unit _arg9)
            {
                FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> a = ReturnStateFunc.ReturnInstance;
                // newobj pops the constructor's arguments from the evaluation stack and pushes the
                // new instance, which the following ret returns.
                FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> b = IL.newobj(ctor);
                return new ChainState(a, b);
            }
        }
    }
}
