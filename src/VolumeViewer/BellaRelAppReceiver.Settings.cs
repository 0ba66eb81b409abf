/*
 * Builds the pieces behind an Aardvark.UI settings app. It yields a resolution dropdown bound to
 * the model's subsampling value and serves either a full-page transfer function view or the 3D
 * view, depending on the request. Small function objects build and update the adaptive model, lift
 * import messages into app messages and run the update and view functions. They also turn single
 * messages into one-element batches for the app's update entry point. AssemblyResources is a
 * singleton token that treats any two non-null instances as equal.
 */
using System;
using System.Collections.Generic;
using Aardvark.UI;
using Aardvark.UI.Primitives;
using FSharp.Data.Adaptive;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;

namespace VolumeViewer
{
    public static partial class SettingsApp
    {
        internal sealed partial class DropdownResolutionSequence : GeneratedSequenceBase<DomNode<Message>>
        {
            /// <summary>
            /// Works as a two-state machine. From state 0 it builds the dropdown into current,
            /// moves to state 1 and returns 1, so exactly one element is produced. The next call,
            /// or any call after Close, returns 0 to end the sequence.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<DomNode<Message>> next)
            {
                // Clearing current drops the reference to the finished node once the sequence is
                // over.
                if (State == 1 || State == 2)
                {
                    State = 2;
                    current = null;
                    return 0;
                }

                // Keys are subsampling factors and values are their labels; for example, 0.5 is
                // shown as "50%".
                var values = AMapModule.ofList<double, string>(ListModule.OfArray(new[]
                {
                    Tuple.Create(0.25, "25%"),
                    Tuple.Create(0.33, "33%"),
                    Tuple.Create(0.50, "50%"),
                    Tuple.Create(0.75, "75%"),
                    Tuple.Create(1.00, "100%")
                }));
                // State is advanced before the node is built, so the following GenerateNext call
                // ends the sequence.
                State = 1;
                var config = new SimplePrimitives.DropdownConfig(false, "resolution");
                var attributes = new[]
                {
                    Tuple.Create("class", AttributeValue<Message>.NewString("ui inverted selection dropdown"))
                };
                // The item nodes stay keyed by the same factors, so a chosen item maps straight
                // back to its double value.
                var items = AMapModule.map<double, string, DomNode<Message>>(MakeValueNode.Instance, values);
                // The selection is derived from the model's subsampling value, so the dropdown
                // follows later model changes adaptively.
                var selected = AValModule.map<double, FSharpOption<double>>(WrapSome.Instance, Model._subsampling_);
                current = SimplePrimitives.Incremental.dropdown<Message, double>(
                    config,
                    AttributeMap.ofSeq<Message>(attributes),
                    items,
                    selected,
                    SubsamplingToMessage.Instance
                );
                // Returning 1 tells the caller that current now holds a new element.
                return 1;
            }

            public override void Close()
            {
                // Moving to state 2 makes any later GenerateNext call report the end of the
                // sequence.
                State = 2;
            }

            public override bool CheckClose => false;

            public override DomNode<Message> LastGenerated => current;

            public override IEnumerator<DomNode<Message>> GetFreshEnumerator()
            {
                // A fresh enumerator starts at state 0 with no current node, so each enumeration
                // builds the dropdown again.
                return new DropdownResolutionSequence(Model, 0, null);
            }
        }

        internal sealed class TransferFunctionRequestHandler : FSharpFunc<Request, DomNode<Message>>
        {
            public AdaptiveModel Model;

            internal TransferFunctionRequestHandler(AdaptiveModel model)
            {
                Model = model;
            }

            /// <summary>
            /// Only a "page" query parameter equal to "transferFunction" gets the standalone body;
            /// a missing or different value falls through to the 3D view.
            /// </summary>
            public override DomNode<Message> Invoke(Request request)
            {
                // TryFind yields None, which is null from C#, when the key is absent, hence the
                // null check before reading Value.
                var page = MapModule.TryFind<string, string>("page", request.queryParams);
                if (page != null && string.Equals(page.Value, "transferFunction"))
                {
                    // Zero padding, margin and border let the transfer function view fill the page
                    // on a black background.
                    var attributes = new[]
                    {
                        Tuple.Create("style", AttributeValue<Message>.NewString("width: 100%; height: 100%; padding: 0; margin: 0; border: none; background: rgba(0,0,0,1.0)"))
                    };
                    // The view is wrapped with require so the listed dependencies are attached to
                    // the page that hosts it.
                    var children = ListModule.OfArray(new[]
                    {
                        HigherOrderTags.require<Message>(dependencies, TransferFunctionView(Model))
                    });
                    return new InnerNode<Message>(
                        "body",
                        FSharpOption<string>.None,
                        AttributeMap.ofSeq<Message>(attributes),
                        AListModule.ofList<DomNode<Message>>(children)
                    );
                }
                return view3D(Model);
            }
        }

        internal sealed class AdaptiveModelFactory : FSharpFunc<Model, AdaptiveModel>
        {
            internal static readonly AdaptiveModelFactory Instance = new AdaptiveModelFactory();

            internal AdaptiveModelFactory()
            {
            }

            public override AdaptiveModel Invoke(Model m)
            {
                return new AdaptiveModel(m);
            }
        }

        internal sealed class AdaptiveModelUpdater : OptimizedClosures.FSharpFunc<AdaptiveModel, Model, Unit>
        {
            internal static readonly AdaptiveModelUpdater Instance = new AdaptiveModelUpdater();

            internal AdaptiveModelUpdater()
            {
            }

            public override Unit Invoke(AdaptiveModel mm, Model m)
            {
                mm.Update(m);
                // A null Unit is how F# unit is returned from C#.
                return null;
            }
        }

        internal sealed class ImportMessageConverter : FSharpFunc<ImportMessage, Message>
        {
            internal static readonly ImportMessageConverter Instance = new ImportMessageConverter();

            internal ImportMessageConverter()
            {
            }

            public override Message Invoke(ImportMessage message)
            {
                return Message.NewImportMessage(message);
            }
        }

        internal sealed class ImportThreadPoolFactory : FSharpFunc<Model, ThreadPool<Message>>
        {
            internal static readonly ImportThreadPoolFactory Instance = new ImportThreadPoolFactory();

            internal ImportThreadPoolFactory()
            {
            }

            public override ThreadPool<Message> Invoke(Model m)
            {
                // Reuses the import source's thread pool and converts each ImportMessage it emits
                // into an app Message.
                return ThreadPoolModule.map<ImportMessage, Message>(ImportMessageConverter.Instance, m.importSource.threads);
            }
        }

        internal sealed class UpdateFunction : OptimizedClosures.FSharpFunc<Model, Message, Model>
        {
            /// <summary>
            /// This is held as a ref cell so update always reads the function it currently
            /// contains, including one assigned after this object was created.
            /// </summary>
            public FSharpRef<FSharpFunc<Message, Unit>> emit;

            internal UpdateFunction(FSharpRef<FSharpFunc<Message, Unit>> emit)
            {
                this.emit = emit;
            }

            public override Model Invoke(Model model, Message msg)
            {
                return update(emit, model, msg);
            }
        }

        internal sealed class ViewFunction : FSharpFunc<AdaptiveModel, DomNode<Message>>
        {
            internal static readonly ViewFunction Instance = new ViewFunction();

            internal ViewFunction()
            {
            }

            public override DomNode<Message> Invoke(AdaptiveModel m)
            {
                return view(m);
            }
        }

        [Serializable]
        public sealed class AssemblyResources : IEquatable<AssemblyResources>, IComparable<AssemblyResources>, IComparable
        {
            public static AssemblyResources Instance { get; } = new AssemblyResources();

            internal AssemblyResources()
            {
            }

            public int Tag => 0;

            public override string ToString()
            {
                return "AssemblyResources";
            }

            /// <summary>
            /// Any non-null instance compares equal; null is ordered before an instance, so the
            /// result is 1.
            /// </summary>
            public int CompareTo(AssemblyResources obj)
            {
                return obj != null ? 0 : 1;
            }

            public int CompareTo(object obj)
            {
                // A non-AssemblyResources argument makes the cast throw.
                return CompareTo((AssemblyResources)obj);
            }

            public override int GetHashCode()
            {
                // A constant hash stays consistent with Equals, which treats all instances as
                // equal.
                return 0;
            }

            public bool Equals(AssemblyResources obj)
            {
                return obj != null;
            }

            public override bool Equals(object obj)
            {
                return obj is AssemblyResources other && Equals(other);
            }
        }

        internal sealed class IgnoreMessage : FSharpFunc<Message, Unit>
        {
            internal static readonly IgnoreMessage Instance = new IgnoreMessage();

            internal IgnoreMessage()
            {
            }

            /// <summary>
            /// Discards the message; this serves as a no-op emit target.
            /// </summary>
            public override Unit Invoke(Message m)
            {
                return null;
            }
        }

        internal sealed class MessageDispatcher : FSharpFunc<Message, Unit>
        {
            public MutableApp<Model, Message> mapp;

            internal MessageDispatcher(MutableApp<Model, Message> mapp)
            {
                this.mapp = mapp;
            }

            /// <summary>
            /// Wraps the message in a one-element list and passes it to the app's batch update,
            /// using Guid.Empty as the identifier argument.
            /// </summary>
            public override Unit Invoke(Message msg)
            {
                IEnumerable<Message> messages = ListModule.Singleton(msg);
                return FSharpFunc<Guid, IEnumerable<Message>>.InvokeFast<Unit>(mapp.update, Guid.Empty, messages);
            }
        }

        internal sealed class SingleMessageEmitter : FSharpFunc<Message, Unit>
        {
            public FSharpFunc<IEnumerable<Message>, Unit> dispatch;

            internal SingleMessageEmitter(FSharpFunc<IEnumerable<Message>, Unit> dispatch)
            {
                this.dispatch = dispatch;
            }

            public override Unit Invoke(Message x)
            {
                // Turns a single message into a one-element sequence for a dispatcher that expects
                // batches.
                return dispatch.Invoke(SeqModule.Singleton(x));
            }
        }
    }
}
