/*
 * Converts MappedFileAccess flag combinations into MemoryMappedFileAccess values using a table
 * built once in the static constructor. It also holds an MD5 hasher that the whole class shares.
 */
using Aardvark.Base;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;

namespace Aardvark.Volumes
{
    public sealed partial class MappedFile : IDisposable
    {
        /// <summary>
        /// Created once, when the class is initialised, and shared by every instance.
        /// </summary>
        static MD5 md5 = MD5.Create();

        /// converter from MappedFileAccess to MemoryMappedFileAccess
        static readonly FSharpFunc<MappedFileAccess, MemoryMappedFileAccess> toMemoryMappedFileAccess;

        /// global static constructor
        static MappedFile()
        {
            // Lists all eight combinations of Read, Write and Execute, including None.
            // MemoryMappedFileAccess has no exact match for some of them, so rights are widened:
            // None gives Read, Execute alone gives ReadExecute, and Write|Execute gives
            // ReadWriteExecute.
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
