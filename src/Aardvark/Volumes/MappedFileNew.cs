/*
 * Holds for MappedFileNew the same access conversion table as MappedFile, built once in the static
 * constructor, along with one MD5 hasher shared by the class.
 */
using Aardvark.Base;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;

namespace Aardvark.Volumes
{
    public sealed partial class MappedFileNew : IDisposable
    {
        /// <summary>
        /// Created at class initialisation and shared by all instances of MappedFileNew.
        /// </summary>
        static MD5 md5 = MD5.Create();

        /// converter from MappedFileAccess to MemoryMappedFileAccess
        static readonly FSharpFunc<MappedFileAccess, MemoryMappedFileAccess> toMemoryMappedFileAccess;

        /// global static constructor
        static MappedFileNew()
        {
            // The same eight entries as in MappedFile. For example, Read|Write gives ReadWrite.
            // Execute has no execute-only counterpart, so it becomes ReadExecute, and None falls
            // back to Read.
            toMemoryMappedFileAccess = NiceUtilities.LookupTable.lookupTable(ListModule.OfArray(new Tuple<MappedFileAccess, MemoryMappedFileAccess>[] {
                Tuple.Create(MappedFileAccess.None, MemoryMappedFileAccess.Read),
                Tuple.Create(MappedFileAccess.Read, MemoryMappedFileAccess.Read),
                Tuple.Create(MappedFileAccess.Write, MemoryMappedFileAccess.Write),
                Tuple.Create(MappedFileAccess.Execute, MemoryMappedFileAccess.ReadExecute),
                Tuple.Create(MappedFileAccess.Read | MappedFileAccess.Execute, MemoryMappedFileAccess.ReadExecute),
                Tuple.Create(MappedFileAccess.Read | MappedFileAccess.Write, MemoryMappedFileAccess.ReadWrite),
                Tuple.Create(MappedFileAccess.Write | MappedFileAccess.Execute, MemoryMappedFileAccess.ReadWriteExecute),
                Tuple.Create(MappedFileAccess.Read | MappedFileAccess.Write | MappedFileAccess.Execute, MemoryMappedFileAccess.ReadWriteExecute)
                }));
        }
    }
}
