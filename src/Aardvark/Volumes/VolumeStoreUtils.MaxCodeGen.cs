/*
 * Builds, as a chain of state-monad steps, the IL code that loads 0.05 and branches to the first
 * label when the value already on the stack is at most 0.05, then loads argument 0 and 0.95 and
 * branches to the second label when argument 0 is at least 0.95. If neither branch is taken, it
 * loads arguments 1 and 2 and continues with a less-than jump. Each factory class turns unit into
 * one bind step: that step emits one instruction and then asks the next factory for the rest. The
 * two labels are copied unchanged from factory to factory, so every branch in the chain targets
 * the same pair.
 */
using System;
using Aardvark.Base.IL;
using static Aardvark.Base.IL.Frontend;
using Microsoft.FSharp.Core;
using static Aardvark.Base.IL.JumpCondition;
using Step = Microsoft.FSharp.Core.FSharpFunc<Aardvark.Base.IL.Frontend.CodeGenState, System.Tuple<Aardvark.Base.IL.Frontend.CodeGenState, Microsoft.FSharp.Core.Unit>>;
using StepFactory = Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.FSharpFunc<Aardvark.Base.IL.Frontend.CodeGenState, System.Tuple<Aardvark.Base.IL.Frontend.CodeGenState, Microsoft.FSharp.Core.Unit>>>;

namespace Aardvark.Volumes;

public static partial class VolumeStoreUtils
{
    internal sealed partial class LabelPairStep : StepFactory
    {
        internal LabelPairStep(Label a, Label b)
        {
            FirstLabel = a;
            SecondLabel = b;
        }

        /// <summary>
        /// Last link of the chain. It emits ldarg 2, so that arguments 1 and 2 are both on the
        /// stack. It then hands both labels to JumpLessStep through BindReturnJumpStep, which
        /// carries out the comparison of those two arguments.
        /// </summary>
        public override Step Invoke(Unit unit)
        {
            StepFactory next = new JumpLessStep(FirstLabel, SecondLabel);
            Step load = IL.ldarg(2);
            return new BindReturnJumpStep(next, load);
        }
    }

    /// <summary>
    /// Wraps one emitted instruction and the factory for everything after it. Its Invoke threads
    /// the code generation state through both.
    /// </summary>
    [Serializable]
    internal sealed class StateBindArg2 : Step
    {
        public StepFactory FirstAction;
        public Step SecondAction;

        internal StateBindArg2(StepFactory f, Step m)
        {
            FirstAction = f;
            SecondAction = m;
        }

        /// <summary>
        /// The bind runs SecondAction on the state first. It then feeds the unit result to
        /// FirstAction, and the step that returns is run on the updated state. Swapping the two
        /// would emit the instructions in the wrong order.
        /// </summary>
        public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
        {
            return StateMonad.State.bind<Unit, CodeGenState, Unit>(FirstAction, SecondAction, s);
        }
    }

    [Serializable]
    internal sealed class LabelledArg1Step : StepFactory
    {
        public Label FirstLabel;
        public Label SecondLabel;

        internal LabelledArg1Step(Label a, Label b)
        {
            FirstLabel = a;
            SecondLabel = b;
        }

        /// <summary>
        /// Emits ldarg 1 and continues with LabelPairStep. This code is reached only when neither
        /// earlier branch was taken.
        /// </summary>
        public override Step Invoke(Unit unit)
        {
            StepFactory next = new LabelPairStep(FirstLabel, SecondLabel);
            Step load = IL.ldarg(1);
            return new StateBindArg2(next, load);
        }
    }

    [Serializable]
    internal sealed class StateBindGreaterOrEqual : Step
    {
        public StepFactory FirstAction;
        public Step SecondAction;

        internal StateBindGreaterOrEqual(StepFactory f, Step m)
        {
            FirstAction = f;
            SecondAction = m;
        }

        public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
        {
            return StateMonad.State.bind<Unit, CodeGenState, Unit>(FirstAction, SecondAction, s);
        }
    }

    [Serializable]
    internal sealed class LabelledGreaterOrEqualStep : StepFactory
    {
        public Label FirstLabel;
        public Label SecondLabel;

        internal LabelledGreaterOrEqualStep(Label a, Label b)
        {
            FirstLabel = a;
            SecondLabel = b;
        }

        /// <summary>
        /// Emits a GreaterOrEqual branch to SecondLabel that compares argument 0 with 0.95. For
        /// example, argument 0 = 0.97 jumps, while 0.5 falls through to the loads of arguments 1
        /// and 2.
        /// </summary>
        public override Step Invoke(Unit unit)
        {
            StepFactory next = new LabelledArg1Step(FirstLabel, SecondLabel);
            Step jump = IL.jmp(GreaterOrEqual).Invoke(SecondLabel);
            return new StateBindGreaterOrEqual(next, jump);
        }
    }

    [Serializable]
    internal sealed class StateBindConst95 : Step
    {
        public StepFactory FirstAction;
        public Step SecondAction;

        internal StateBindConst95(StepFactory f, Step m)
        {
            FirstAction = f;
            SecondAction = m;
        }

        public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
        {
            return StateMonad.State.bind<Unit, CodeGenState, Unit>(FirstAction, SecondAction, s);
        }
    }

    [Serializable]
    internal sealed class LabelledConst95Step : StepFactory
    {
        public Label FirstLabel;
        public Label SecondLabel;

        internal LabelledConst95Step(Label a, Label b)
        {
            FirstLabel = a;
            SecondLabel = b;
        }

        /// <summary>
        /// Pushes 0.95 as the right operand of the following GreaterOrEqual branch. The branch
        /// needs argument 0 already below it on the stack.
        /// </summary>
        public override Step Invoke(Unit unit)
        {
            StepFactory next = new LabelledGreaterOrEqualStep(FirstLabel, SecondLabel);
            Step load = IL.ldconst(0.95);
            return new StateBindConst95(next, load);
        }
    }

    [Serializable]
    internal sealed class StateBindArg0 : Step
    {
        public StepFactory FirstAction;
        public Step SecondAction;

        internal StateBindArg0(StepFactory f, Step m)
        {
            FirstAction = f;
            SecondAction = m;
        }

        public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
        {
            return StateMonad.State.bind<Unit, CodeGenState, Unit>(FirstAction, SecondAction, s);
        }
    }

    [Serializable]
    internal sealed class LabelledArg0Step : StepFactory
    {
        public Label FirstLabel;
        public Label SecondLabel;

        internal LabelledArg0Step(Label a, Label b)
        {
            FirstLabel = a;
            SecondLabel = b;
        }

        /// <summary>
        /// Emits ldarg 0 after the first branch has consumed its two operands. This starts the
        /// second test on an empty comparison stack.
        /// </summary>
        public override Step Invoke(Unit unit)
        {
            StepFactory next = new LabelledConst95Step(FirstLabel, SecondLabel);
            Step load = IL.ldarg(0);
            return new StateBindArg0(next, load);
        }
    }

    [Serializable]
    internal sealed class StateBindLessOrEqual : Step
    {
        public StepFactory FirstAction;
        public Step SecondAction;

        internal StateBindLessOrEqual(StepFactory f, Step m)
        {
            FirstAction = f;
            SecondAction = m;
        }

        public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
        {
            return StateMonad.State.bind<Unit, CodeGenState, Unit>(FirstAction, SecondAction, s);
        }
    }

    [Serializable]
    internal sealed class LabelledLessOrEqualStep : StepFactory
    {
        public Label FirstLabel;
        public Label SecondLabel;

        internal LabelledLessOrEqualStep(Label a, Label b)
        {
            FirstLabel = a;
            SecondLabel = b;
        }

        /// <summary>
        /// Emits a LessOrEqual branch to FirstLabel, which pops the earlier value and 0.05. For
        /// example, a value of 0.03 jumps to FirstLabel, while 0.5 falls through to the test on
        /// argument 0.
        /// </summary>
        public override Step Invoke(Unit unit)
        {
            StepFactory next = new LabelledArg0Step(FirstLabel, SecondLabel);
            Step jump = IL.jmp(LessOrEqual).Invoke(FirstLabel);
            return new StateBindLessOrEqual(next, jump);
        }
    }

    [Serializable]
    internal sealed class StateBindConst05 : Step
    {
        public StepFactory FirstAction;
        public Step SecondAction;

        internal StateBindConst05(StepFactory f, Step m)
        {
            FirstAction = f;
            SecondAction = m;
        }

        public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
        {
            return StateMonad.State.bind<Unit, CodeGenState, Unit>(FirstAction, SecondAction, s);
        }
    }

    [Serializable]
    internal sealed class LabelledConst05Step : StepFactory
    {
        public Label FirstLabel;
        public Label SecondLabel;

        internal LabelledConst05Step(Label a, Label b)
        {
            FirstLabel = a;
            SecondLabel = b;
        }

        /// <summary>
        /// Head of the chain shown here. It pushes 0.05 as the right operand of the LessOrEqual
        /// branch that follows. The left operand must already be on the stack when this step runs.
        /// </summary>
        public override Step Invoke(Unit unit)
        {
            StepFactory next = new LabelledLessOrEqualStep(FirstLabel, SecondLabel);
            Step load = IL.ldconst(0.05);
            return new StateBindConst05(next, load);
        }
    }

    /// <summary>
    /// Same bind wrapper as the others: it runs SecondAction and then the step built by
    /// FirstAction.
    /// </summary>
    [Serializable]
    internal sealed class StateBindPlain : Step
    {
        public StepFactory FirstAction;
        public Step SecondAction;

        internal StateBindPlain(StepFactory f, Step m)
        {
            FirstAction = f;
            SecondAction = m;
        }

        public override Tuple<CodeGenState, Unit> Invoke(CodeGenState s)
        {
            return StateMonad.State.bind<Unit, CodeGenState, Unit>(FirstAction, SecondAction, s);
        }
    }

    [Serializable]
    internal sealed partial class ArgLoadThunk : StepFactory
    {
        /// <summary>
        /// The two branch targets. They are stored in this object so its Invoke can pass them on
        /// through the chain.
        /// </summary>
        public Label firstLabel;
        public Label secondLabel;

        internal ArgLoadThunk(Label a, Label b)
        {
            firstLabel = a;
            secondLabel = b;
        }
    }
}
