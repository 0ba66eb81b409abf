// Replacement for Aardvark.Base.IL: a state-monad code generator (ldarg, ldconst, jmp, mark, call, newobj, ret with labels) whose cil.Run emits a DynamicMethod through System.Reflection.Emit and returns it as a curried F# function.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.FSharp.Core;
using Step = Microsoft.FSharp.Core.FSharpFunc<Aardvark.Base.IL.Frontend.CodeGenState, System.Tuple<Aardvark.Base.IL.Frontend.CodeGenState, Microsoft.FSharp.Core.Unit>>;

namespace Aardvark.Base.IL
{
    public enum JumpCondition { Always, Equal, NotEqual, Less, LessOrEqual, Greater, GreaterOrEqual, True, False }

    /// <summary>A jump target; it becomes an emitted label in the method being generated.</summary>
    public sealed partial class Label { }

    public static partial class StateMonad
    {
        public static partial class State
        {
            /// <summary>Runs m on the state, then f on its result and the new state.</summary>
            public static Tuple<s, b> bind<a, s, b>(FSharpFunc<a, FSharpFunc<s, Tuple<s, b>>> f, FSharpFunc<s, Tuple<s, a>> m, s state)
            {
                var r = m.Invoke(state);
                return FSharpFunc<a, s>.InvokeFast(f, r.Item2, r.Item1);
            }
        }
    }

    public static partial class Frontend
    {
        /// <summary>The method being emitted: its generator, argument types, labels and the types on the evaluation stack.</summary>
        public sealed partial class CodeGenState
        {
            public readonly ILGenerator Generator;
            public readonly Type[] ArgumentTypes;
            internal readonly Dictionary<Label, System.Reflection.Emit.Label> labels = new Dictionary<Label, System.Reflection.Emit.Label>();
            internal readonly Stack<Type> stack = new Stack<Type>();
            public CodeGenState(ILGenerator generator, Type[] argumentTypes) { Generator = generator; ArgumentTypes = argumentTypes; }

            internal System.Reflection.Emit.Label Get(Label l)
            {
                if (!labels.TryGetValue(l, out var e)) { e = Generator.DefineLabel(); labels[l] = e; }
                return e;
            }
        }

        sealed class Emit : Step
        {
            readonly Action<CodeGenState> action;
            public Emit(Action<CodeGenState> action) { this.action = action; }
            public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s) { action(s); return Tuple.Create(s, (Unit)null); }
        }

        static bool IsUnsigned(Type t) => t == typeof(byte) || t == typeof(ushort) || t == typeof(uint) || t == typeof(ulong) || t == typeof(char);

        public static partial class IL
        {
            public static Step ldarg(int i) => new Emit(s =>
            {
                switch (i)
                {
                    case 0: s.Generator.Emit(OpCodes.Ldarg_0); break;
                    case 1: s.Generator.Emit(OpCodes.Ldarg_1); break;
                    case 2: s.Generator.Emit(OpCodes.Ldarg_2); break;
                    case 3: s.Generator.Emit(OpCodes.Ldarg_3); break;
                    default: s.Generator.Emit(OpCodes.Ldarg, (short)i); break;
                }
                s.stack.Push(s.ArgumentTypes[i]);
            });

            public static Step ldconst(double v) => new Emit(s => { s.Generator.Emit(OpCodes.Ldc_R8, v); s.stack.Push(typeof(double)); });
            public static Step ldconst(int v) => new Emit(s => { s.Generator.Emit(OpCodes.Ldc_I4, v); s.stack.Push(typeof(int)); });

            /// <summary>Marks the place the label stands for.</summary>
            public static Step mark(Label l) => new Emit(s => s.Generator.MarkLabel(s.Get(l)));

            /// <summary>A conditional jump comparing the two topmost values (one for True/False); unsigned values compare unsigned.</summary>
            public static FSharpFunc<Label, Step> jmp(JumpCondition c) => FSharpFunc<Label, Step>.FromConverter(l => new Emit(s =>
            {
                var target = s.Get(l);
                if (c == JumpCondition.Always) { s.Generator.Emit(OpCodes.Br, target); return; }
                if (c == JumpCondition.True || c == JumpCondition.False)
                {
                    s.stack.Pop();
                    s.Generator.Emit(c == JumpCondition.True ? OpCodes.Brtrue : OpCodes.Brfalse, target);
                    return;
                }
                s.stack.Pop();
                var un = IsUnsigned(s.stack.Pop());
                OpCode op;
                switch (c)
                {
                    case JumpCondition.Equal: op = OpCodes.Beq; break;
                    case JumpCondition.NotEqual: op = OpCodes.Bne_Un; break;
                    case JumpCondition.Less: op = un ? OpCodes.Blt_Un : OpCodes.Blt; break;
                    case JumpCondition.LessOrEqual: op = un ? OpCodes.Ble_Un : OpCodes.Ble; break;
                    case JumpCondition.Greater: op = un ? OpCodes.Bgt_Un : OpCodes.Bgt; break;
                    default: op = un ? OpCodes.Bge_Un : OpCodes.Bge; break;
                }
                s.Generator.Emit(op, target);
            }));

            public static Step call(MethodInfo m) => new Emit(s =>
            {
                foreach (var _ in m.GetParameters()) s.stack.Pop();
                if (!m.IsStatic) s.stack.Pop();
                s.Generator.EmitCall(m.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, m, null);
                if (m.ReturnType != typeof(void)) s.stack.Push(m.ReturnType);
            });

            public static Step newobj(ConstructorInfo c) => new Emit(s =>
            {
                foreach (var _ in c.GetParameters()) s.stack.Pop();
                s.Generator.Emit(OpCodes.Newobj, c);
                s.stack.Push(c.DeclaringType);
            });

            public static Step ret => new Emit(s => { s.Generator.Emit(OpCodes.Ret); s.stack.Clear(); });
        }

        /// <summary>Turns generated code into a function of the curried F# type T (arguments and result read off T).</summary>
        public sealed partial class ExecutableBuilder
        {
            public T Run<T>(Step code)
            {
                var types = new List<Type>();
                var t = typeof(T);
                while (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(FSharpFunc<,>))
                {
                    var ga = t.GetGenericArguments();
                    types.Add(ga[0]);
                    t = ga[1];
                }
                var args = types.ToArray();
                var dm = new DynamicMethod("cil", t, args, typeof(ExecutableBuilder).Module, true);
                code.Invoke(new CodeGenState(dm.GetILGenerator(), args));
                var funcType = Expression.GetFuncType(args.Concat(new[] { t }).ToArray());
                var del = dm.CreateDelegate(funcType);
                var fromFunc = typeof(FuncConvert).GetMethods()
                    .Single(m => m.Name == "FromFunc" && m.GetParameters().Length == 1 && m.GetGenericArguments().Length == args.Length + 1
                                 && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == funcType.GetGenericTypeDefinition());
                return (T)fromFunc.MakeGenericMethod(args.Concat(new[] { t }).ToArray()).Invoke(null, new object[] { del });
            }
        }

        public static readonly ExecutableBuilder cil = new ExecutableBuilder();
    }

    static class Expression
    {
        public static Type GetFuncType(Type[] types) => System.Linq.Expressions.Expression.GetFuncType(types);
    }
}
