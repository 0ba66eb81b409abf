/*
 * Builds, at runtime, functions that open a volume store of a chosen element type from a
 * FileStream. Each builder closes a generic store type over that element type, finds the store's
 * FileStream constructor and emits a small IL body through a state-monad code builder. Both
 * emitter classes follow one pattern: reflection picks the constructor, then a chain of bind nodes
 * is handed to cil.Run, where each node pairs a continuation with a state step over CodeGenState.
 * The dense path builds its chain from CtorArgLoader and NewObjFunc. The sparse path spells the
 * sequence out as load argument 0, newobj, ret, then a step that leaves the state unchanged. The
 * remaining classes wrap a curried two-Type callback from VolumeStore.failf and defer brick
 * initialization for a given store and brick size.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Core;
using static Aardvark.Base.IL.Frontend;

namespace App.TextureAtlas
{
    internal static partial class BrickClosures
    {
        /// <summary>
        /// Pairs a continuation with a state step and runs them through State.bind. By the types,
        /// Next yields a new CodeGenState with a unit result, and First takes that unit to produce
        /// the step that continues from the updated state.
        /// </summary>
        [Serializable]
        internal sealed class BindState : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            /// <summary>
            /// Continuation applied to the unit result of Next; it returns the state step that runs
            /// after Next.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> First;
            /// <summary>
            /// State step bound first; its CodeGenState output is the state that First's step
            /// continues from.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Next;

            [DebuggerNonUserCode]
            internal BindState(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> first, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> next)
            {
                this.First = first;
                this.Next = next;
            }

            /// <summary>
            /// Threads the incoming state s through the pair. Nothing is emitted until this runs,
            /// so building a BindState has no effect on the generator by itself.
            /// </summary>
            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                return Aardvark.Base.IL.StateMonad.State.bind<Unit, CodeGenState, Unit>(
                    (FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>)this.First,
                    (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)this.Next,
                    s);
            }
        }

        /// <summary>
        /// Deferred program for the dense store. Given unit, it yields a bind of IL.ldarg(0) with a
        /// NewObjFunc for the same constructor, so the body starts by loading the FileStream
        /// argument.
        /// </summary>
        [Serializable]
        internal sealed class CtorArgLoader : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            /// <summary>
            /// Constructor of the closed store type that takes a FileStream, found by
            /// VolumeStoreEmitter and passed on unchanged to NewObjFunc.
            /// </summary>
            public System.Reflection.ConstructorInfo ctor;

            [DebuggerNonUserCode]
            internal CtorArgLoader(System.Reflection.ConstructorInfo ctor)
            {
                this.ctor = ctor;
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Invoke(Unit unit)
            {
                // Each call builds a new BindState, so the returned step carries nothing over from
                // earlier runs.
                return (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)new BindState(
                    (FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>)new NewObjFunc(this.ctor),
                    (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)IL.ldarg(0));
            }
        }

        /// <summary>
        /// Adapter that turns a unit-taking program builder into a plain state step that cil.Run
        /// can execute.
        /// </summary>
        [Serializable]
        internal sealed class RunUnitFunc : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> Inner;

            [DebuggerNonUserCode]
            internal RunUnitFunc(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> inner)
            {
                this.Inner = inner;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                // InvokeFast applies Inner to unit (null at runtime in F#) and to s in one call,
                // returning the final state and the unit result.
                return FSharpFunc<Unit, CodeGenState>.InvokeFast<Tuple<CodeGenState, Unit>>(
                    this.Inner, (Unit)null, s);
            }
        }

        /// <summary>
        /// Creates the FileStream-to-store function for a dense VolumeStore whose element type is
        /// only known at runtime.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        [SpecialName]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        internal static class VolumeStoreEmitter
        {
            /// <summary>
            /// For t = typeof(float), VolumeStore&lt;int&gt; is reduced to its definition
            /// VolumeStore&lt;&gt; and closed to VolumeStore&lt;float&gt;, whose FileStream
            /// constructor is then looked up. MakeGenericType throws if t breaks the type's generic
            /// constraints.
            /// </summary>
            internal static FSharpFunc<System.IO.FileStream, VolumeStore> Invoke(Type t)
            {
                TypeInfo typeInfo;
                Type type = typeof(VolumeStore<int>);
                // The int argument serves only to reach the generic definition; a non-generic type
                // would be used as it is.
                if (type.GetTypeInfo().IsGenericType)
                {
                    TypeInfo typeInfo2;
                    Type typeDefinition = type.GetGenericTypeDefinition();
                    typeInfo2 = typeDefinition.GetTypeInfo();
                    typeInfo = typeInfo2;
                }
                else
                {
                    typeInfo = type.GetTypeInfo();
                }
                TypeInfo typeInfo3;
                Type type2 = typeInfo.MakeGenericType(new Type[1] { t });
                typeInfo3 = type2.GetTypeInfo();
                // Public and non-public instance constructors both qualify, under any calling
                // convention. The match must be one whose single parameter is exactly FileStream,
                // chosen by the default binder.
                System.Reflection.ConstructorInfo constructorInfo = typeInfo3.GetConstructor(
                    System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                    Type.DefaultBinder,
                    System.Reflection.CallingConventions.Any,
                    new Type[1] { typeof(FileStream) },
                    ((System.Reflection.ParameterModifier[])null));
                // Without a matching constructor nothing is emitted; the caller gets a plain
                // Exception instead of a null function.
                if (constructorInfo == null)
                {
                    throw new Exception("[VolumeStore] internal error");
                }
                // The state program is RunUnitFunc over CtorArgLoader. cil.Run turns it into a
                // function from FileStream to VolumeStore, so the caller sees only the base store
                // type, whatever t was.
                return cil.Run<FSharpFunc<System.IO.FileStream, VolumeStore>>(
                    (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)
                    new RunUnitFunc(
                    (FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>)
                    new CtorArgLoader(constructorInfo)));
            }
        }

        /// <summary>
        /// Last step of the sparse chain: returns the state it receives, together with a unit
        /// result, and emits nothing.
        /// </summary>
        [Serializable]
        internal sealed class IdentityState : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerNonUserCode]
            internal IdentityState()
            {
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                return
                    new Tuple<CodeGenState, Unit>(s, (Unit)null);
            }

            /// <summary>
            /// Shared instance; the step keeps no per-call data, so one copy serves every chain.
            /// </summary>
            internal static readonly IdentityState IdentityInstance = new IdentityState();
        }

        /// <summary>
        /// Continuation that ignores its unit input and always yields the shared IdentityState.
        /// </summary>
        [Serializable]
        internal sealed class ConstIdentity : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            [DebuggerNonUserCode]
            internal ConstIdentity()
            {
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
            Invoke(Unit unit)
            {
                return IdentityState.IdentityInstance;
            }

            internal static readonly ConstIdentity ConstIdentityInstance = new ConstIdentity();
        }

        /// <summary>
        /// Same bind as BindState. ReturnPipeline uses it to put IL.ret before the identity step.
        /// </summary>
        [Serializable]
        internal sealed class BindReturn : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> First;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Next;

            [DebuggerNonUserCode]
            internal BindReturn(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> first, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> next)
            {
                this.First = first;
                this.Next = next;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                return Aardvark.Base.IL.StateMonad.State.bind<Unit, CodeGenState, Unit>(
                    (FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>)this.First,
                    (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)this.Next,
                    s);
            }
        }

        /// <summary>
        /// Continuation that ends a sparse body: given unit, it yields ret followed by the identity
        /// step.
        /// </summary>
        [Serializable]
        internal sealed class ReturnPipeline : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            [DebuggerNonUserCode]
            internal ReturnPipeline()
            {
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Invoke(Unit unit)
            {
                FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> first =
                    (FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>)ConstIdentity.ConstIdentityInstance;
                FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> next =
                    (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)IL.ret;
                return
                    (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)new BindReturn(first, next);
            }

            /// <summary>
            /// Shared instance, handed to every NewObjectEmitter; it holds no fields, so sharing is
            /// harmless.
            /// </summary>
            internal static readonly ReturnPipeline ReturnPipelineInstance = new ReturnPipeline();
        }

        /// <summary>
        /// Same bind as BindState. NewObjectEmitter uses it to follow newobj with the return
        /// pipeline.
        /// </summary>
        [Serializable]
        internal sealed class BindStates : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> First;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Next;

            [DebuggerNonUserCode]
            internal BindStates(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> first, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> next)
            {
                this.First = first;
                this.Next = next;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                return Aardvark.Base.IL.StateMonad.State.bind<Unit, CodeGenState, Unit>(
                    (FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>)this.First,
                    (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)this.Next,
                    s);
            }
        }

        /// <summary>
        /// Continuation run after ldarg.0 in the sparse chain. It emits newobj for ctor, which pops
        /// the FileStream from the evaluation stack and pushes the new store, then hands on to
        /// ReturnPipeline so that store is returned.
        /// </summary>
        [Serializable]
        internal sealed class NewObjectEmitter : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            /// <summary>
            /// Constructor located by SparseVolumeStoreEmitter; it must take exactly one
            /// FileStream, or the emitted newobj would not match the single argument on the stack.
            /// </summary>
            public System.Reflection.ConstructorInfo ctor;

            [DebuggerNonUserCode]
            internal NewObjectEmitter(System.Reflection.ConstructorInfo ctor)
            {
                this.ctor = ctor;
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
            Invoke(Unit unit)
            {
                FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> first =
                    (FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>)ReturnPipeline.ReturnPipelineInstance;
                FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> next =
                    (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)IL.newobj(this.ctor);
                return new BindStates(first, next);
            }
        }

        /// <summary>
        /// Same bind as BindState; it is the outermost link of the sparse chain.
        /// </summary>
        [Serializable]
        internal sealed class BindChain : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> First;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> Next;

            [DebuggerNonUserCode]
            internal BindChain(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> first, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>> next)
            {
                this.First = first;
                this.Next = next;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                return Aardvark.Base.IL.StateMonad.State.bind<Unit, CodeGenState, Unit>(
                    (FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>)this.First,
                    (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)this.Next,
                    s);
            }
        }

        /// <summary>
        /// Start of the sparse program: binds IL.ldarg(0), which pushes the FileStream argument, to
        /// NewObjectEmitter. The full emitted order is ldarg.0, newobj ctor, ret, then the no-op
        /// identity step.
        /// </summary>
        [Serializable]
        internal sealed class LoadArgThenBind : FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>
        {
            /// <summary>
            /// Passed unchanged to a new NewObjectEmitter on every Invoke.
            /// </summary>
            public System.Reflection.ConstructorInfo ctor;

            [DebuggerNonUserCode]
            internal LoadArgThenBind(System.Reflection.ConstructorInfo ctor)
            {
                this.ctor = ctor;
            }

            public override FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
            Invoke(Unit unit)
            {
                return new BindChain(
                    (FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>)
                    new NewObjectEmitter(ctor),
                    (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)IL.ldarg(0));
            }
        }

        /// <summary>
        /// Same adapter as RunUnitFunc, used by SparseVolumeStoreEmitter.
        /// </summary>
        [Serializable]
        internal sealed class RunUnitFuncFast : FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> Inner;

            [DebuggerNonUserCode]
            internal RunUnitFuncFast(FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>> inner)
            {
                this.Inner = inner;
            }

            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
            {
                return
                    FSharpFunc<Unit, CodeGenState>.InvokeFast<Tuple<CodeGenState, Unit>>(
                    this.Inner, (Unit)null, s);
            }
        }

        /// <summary>
        /// Follows the same steps as VolumeStoreEmitter, with SparseVolumeStore&lt;&gt; as the
        /// generic definition. For t = typeof(byte), it closes SparseVolumeStore&lt;byte&gt; and
        /// needs that type's FileStream constructor.
        /// </summary>
        [Serializable]
        [SpecialName]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class SparseVolumeStoreEmitter
        {
            internal static FSharpFunc<System.IO.FileStream, VolumeStore> Invoke(Type t)
            {
                TypeInfo typeInfo;
                Type type = typeof(SparseVolumeStore<int>);
                if (type.GetTypeInfo().IsGenericType)
                {
                    TypeInfo typeInfo2;
                    Type typeDefinition = type.GetGenericTypeDefinition();
                    typeInfo2 = typeDefinition.GetTypeInfo();
                    typeInfo = typeInfo2;
                }
                else
                {
                    typeInfo = type.GetTypeInfo();
                }
                TypeInfo typeInfo3;
                Type type2 = typeInfo.MakeGenericType(new Type[1] { t });
                typeInfo3 = type2.GetTypeInfo();
                System.Reflection.ConstructorInfo constructorInfo = typeInfo3.GetConstructor(
                    System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                    Type.DefaultBinder,
                    System.Reflection.CallingConventions.Any,
                    new Type[1] { typeof(System.IO.FileStream) },
                    ((System.Reflection.ParameterModifier[])null));
                // A missing constructor raises the same plain Exception, with the same text, as on
                // the dense path.
                if (constructorInfo == null)
                {
                    throw new Exception("[VolumeStore] internal error");
                }
                // The program is built from LoadArgThenBind instead of CtorArgLoader; the result
                // has the same FileStream-to-VolumeStore shape.
                return cil.Run<FSharpFunc<System.IO.FileStream, VolumeStore>>(
                    (FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>)
                    new RunUnitFuncFast(
                    (FSharpFunc<Unit, FSharpFunc<CodeGenState, Tuple<CodeGenState, Unit>>>)new LoadArgThenBind(constructorInfo)));
            }
        }

        /// <summary>
        /// Forwards one Type to Handler; it adds nothing beyond holding the second stage of a
        /// curried call.
        /// </summary>
        [Serializable]
        internal sealed class TypeActionWrapper : FSharpFunc<Type, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Type, Unit> Handler;

            [DebuggerNonUserCode]
            internal TypeActionWrapper(FSharpFunc<Type, Unit> handler)
            {
                this.Handler = handler;
            }

            public override Unit Invoke(Type type)
            {
                return
                    this.Handler.Invoke(type);
            }
        }

        /// <summary>
        /// Curried two-Type action: the first Type goes to Curried, and the function it returns is
        /// wrapped so the second Type can follow. Invoke(a) then Invoke(b) gives the same result as
        /// Curried.Invoke(a).Invoke(b).
        /// </summary>
        [Serializable]
        internal sealed class TypeActionCurry : FSharpFunc<Type, FSharpFunc<Type, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Type, FSharpFunc<Type, Unit>> Curried;

            [DebuggerNonUserCode]
            internal TypeActionCurry(FSharpFunc<Type, FSharpFunc<Type, Unit>> curried)
            {
                this.Curried = curried;
            }

            public override FSharpFunc<Type, Unit> Invoke(Type type)
            {
                // The first Type is consumed here, before the second stage exists; any work
                // Curried does on it happens at this point.
                FSharpFunc<Type, Unit> result = this.Curried.Invoke(type);
                return new TypeActionWrapper(result);
            }
        }

        /// <summary>
        /// Given a format whose arguments are two Types, asks the store's failf for the matching
        /// curried function and wraps it in TypeActionCurry. The caller then supplies the two Types
        /// one at a time.
        /// </summary>
        [Serializable]
        internal sealed class FailfFormatter<T> : FSharpFunc<PrintfFormat<FSharpFunc<Type, FSharpFunc<Type, Unit>>, Unit, string, Unit, Tuple<Type, Type>>, FSharpFunc<Type, FSharpFunc<Type, Unit>>>
        {
            /// <summary>
            /// The store whose failf is used. No constructor sets it, so it has to be assigned
            /// before Invoke is called, or the call dereferences null.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public VolumeStore<T> @this;

            public override FSharpFunc<Type, FSharpFunc<Type, Unit>> Invoke(
                PrintfFormat<FSharpFunc<Type, FSharpFunc<Type, Unit>>, Unit, string, Unit, Tuple<Type, Type>> format)
            {
                FSharpFunc<Type, FSharpFunc<Type, Unit>> failure =
                    this.@this.failf<FSharpFunc<Type, FSharpFunc<Type, Unit>>, Unit>(format);
                return new TypeActionCurry(failure);
            }
        }

        /// <summary>
        /// Holds a store and a brick size so that brick initialization can run later as a
        /// parameterless call.
        /// </summary>
        [Serializable]
        [SpecialName]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class VolumeBrickInvoker<T>
        {
            /// <summary>
            /// Store whose bricks are initialized; read only when Invoke runs, so it must be
            /// assigned by then.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public VolumeStore<T> @this;

            /// <summary>
            /// Size of one brick along each axis, passed unchanged to InitializeBricks.
            /// </summary>
            public V3i brickSize;

            /// <summary>
            /// Passes null as the third argument of InitializeBricks. Neither field is checked
            /// here; both are read at call time, so any change made to them before the call takes
            /// effect.
            /// </summary>
            internal void Invoke()
            {
                BrickClosures.InitializeBricks<T>(this.@this, brickSize, null);
            }
        }
    }
}
