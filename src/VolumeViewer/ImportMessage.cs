/*
 * Models the import workflow's messages as a closed set of cases told apart by an integer tag from
 * 0 to 9. Seven cases are nested subclasses that each carry one payload: an optional path string,
 * a progress double or a size int. The three cases without a payload are shared single instances.
 * Callers build values through the New… factories and static properties and test the case with the
 * Is… properties. Ordering, equality and hashing check the tag themselves and hand payload work to
 * ImportModelOps.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using App.Rendering;

namespace VolumeViewer
{
    [Serializable]
    public partial class ImportMessage : IEquatable<ImportMessage>, IStructuralEquatable, IComparable<ImportMessage>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Case number fixed by each subclass constructor (or the singleton fields); every Is…
        /// property and comparison below trusts it to match the concrete type.
        /// </summary>
        internal readonly int tag;

        /// <summary>
        /// StartImport, Finished and Reset have no payload, so the static properties return one of
        /// these instances on every call.
        /// </summary>
        internal static readonly ImportMessage uniqueStartImport = new ImportMessage(4);
        internal static readonly ImportMessage uniqueFinished = new ImportMessage(5);
        internal static readonly ImportMessage uniqueReset = new ImportMessage(6);

        /// <summary>
        /// Internal, so code outside the assembly can only obtain messages through the factories
        /// and static properties.
        /// </summary>
        internal ImportMessage(int tag)
        {
            this.tag = tag;
        }

        public int Tag => tag;

        public static ImportMessage NewOpenDirectory(FSharpOption<string> item) => new OpenDirectory(item);
        public bool IsOpenDirectory => Tag == 0;

        public static ImportMessage NewOpenFile(FSharpOption<string> item) => new OpenFile(item);
        public bool IsOpenFile => Tag == 1;

        public static ImportMessage NewSetOutputFile(FSharpOption<string> item) => new SetOutputFile(item);
        public bool IsSetOutputFile => Tag == 2;

        public static ImportMessage NewProgress(double item) => new Progress(item);
        public bool IsProgress => Tag == 3;

        public static ImportMessage StartImport => uniqueStartImport;
        public bool IsStartImport => Tag == 4;

        public static ImportMessage Finished => uniqueFinished;
        public bool IsFinished => Tag == 5;

        public static ImportMessage Reset => uniqueReset;
        public bool IsReset => Tag == 6;

        public static ImportMessage NewSetSizeX(int item) => new SetSizeX(item);
        public bool IsSetSizeX => Tag == 7;

        public static ImportMessage NewSetSizeY(int item) => new SetSizeY(item);
        public bool IsSetSizeY => Tag == 8;

        public static ImportMessage NewSetSizeZ(int item) => new SetSizeZ(item);
        public bool IsSetSizeZ => Tag == 9;

        public override string ToString()
        {
            // "%+A" prints the value in structured form, showing the case together with its
            // payload.
            var format = new PrintfFormat<FSharpFunc<ImportMessage, string>, Unit, string, string, ImportMessage>("%+A");
            return ExtraTopLevelOperators.PrintFormatToString(format).Invoke(this);
        }

        /// <summary>
        /// A null argument sorts this message after it (returns 1). Different cases order by tag
        /// difference, e.g. Progress (3) against SetSizeX (7) gives -4, so cases sort by tag. The
        /// subtraction stays small because tags lie in 0–9. Only same-case pairs reach the payload
        /// comparison.
        /// </summary>
        public int CompareTo(ImportMessage obj)
        {
            if (obj == null)
                return 1;
            if (tag != obj.tag)
                return tag - obj.tag;
            return ImportModelOps.CompareMessages(this, obj, null);
        }

        public int CompareTo(object obj)
        {
            // A non-message argument makes the cast throw InvalidCastException; null casts to null
            // and returns 1 through the typed overload.
            return CompareTo((ImportMessage)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // Same ordering as the typed overload, but the supplied comparer is passed on for
            // comparing payloads.
            var other = (ImportMessage)obj;
            if (other == null)
                return 1;
            if (tag != other.tag)
                return tag - other.tag;
            return ImportModelOps.CompareMessagesWith(comp, this, other, null);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // All hashing goes through ImportModelOps with the given comparer, so both GetHashCode
            // overloads share one path.
            return ImportModelOps.HashMessage(comp, this, null);
        }

        public sealed override int GetHashCode()
        {
            // Uses the generic equality comparer so the plain hash follows the same rules as the
            // comparer-based overload.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            var other = obj as ImportMessage;
            // Anything that is not a message, or is a different case, is unequal without calling
            // the payload check.
            if (other == null || tag != other.tag)
                return false;
            return ImportModelOps.MessagesEqualWith(this, other, comp, null);
        }

        public bool Equals(ImportMessage obj)
        {
            if (obj == null || tag != obj.tag)
                return false;
            return ImportModelOps.MessagesEqual(this, obj, null);
        }

        public sealed override bool Equals(object obj)
        {
            var other = obj as ImportMessage;
            // Routes object equality through the typed overload so both give the same answer.
            return other != null && Equals(other);
        }

        /// <summary>
        /// Tag 0 case carrying an optional directory path.
        /// </summary>
        [Serializable]
        public class OpenDirectory : ImportMessage
        {
            internal readonly FSharpOption<string> item;

            internal OpenDirectory(FSharpOption<string> item) : base(0)
            {
                this.item = item;
            }

            public FSharpOption<string> Item => item;
        }

        [Serializable]
        public class OpenFile : ImportMessage
        {
            internal readonly FSharpOption<string> item;

            internal OpenFile(FSharpOption<string> item) : base(1)
            {
                this.item = item;
            }

            public FSharpOption<string> Item => item;
        }

        [Serializable]
        public class SetOutputFile : ImportMessage
        {
            internal readonly FSharpOption<string> item;

            internal SetOutputFile(FSharpOption<string> item) : base(2)
            {
                this.item = item;
            }

            public FSharpOption<string> Item => item;
        }

        /// <summary>
        /// Tag 3 case; the progress value is stored as given, with no range check here.
        /// </summary>
        [Serializable]
        public class Progress : ImportMessage
        {
            internal readonly double item;

            internal Progress(double item) : base(3)
            {
                this.item = item;
            }

            public double Item => item;
        }

        /// <summary>
        /// Tag 7 case; SetSizeY (8) and SetSizeZ (9) follow the same shape, and none of them
        /// validates its int.
        /// </summary>
        [Serializable]
        public class SetSizeX : ImportMessage
        {
            internal readonly int item;

            internal SetSizeX(int item) : base(7)
            {
                this.item = item;
            }

            public int Item => item;
        }

        [Serializable]
        public class SetSizeY : ImportMessage
        {
            internal readonly int item;

            internal SetSizeY(int item) : base(8)
            {
                this.item = item;
            }

            public int Item => item;
        }

        [Serializable]
        public class SetSizeZ : ImportMessage
        {
            internal readonly int item;

            internal SetSizeZ(int item) : base(9)
            {
                this.item = item;
            }

            public int Item => item;
        }
    }
}
