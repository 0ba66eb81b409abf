using System;
using System.IO;
using Aardvark.Base;
using Aardvark.Volumes;
using Microsoft.FSharp.Core;

namespace Velvilio.Importer
{
    /// <summary>What the importer reads (input: a raw file with its descriptor, or a folder of slices) and writes (output: a .store).</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ImportConfig
    {
        public bool proposePlaceholder { get; }
        public FSharpOption<string> tileSource { get; }
        public bool generateMipMaps { get; }
        public string input { get; }
        public string output { get; }
        public FSharpOption<string> storeCache { get; }
        public FSharpOption<string> nameOverload { get; }
        public VolumeImportApi.Quota quota { get; }

        public ImportConfig(bool proposePlaceholder, FSharpOption<string> tileSource, bool generateMipMaps, string input, string output,
            FSharpOption<string> storeCache, FSharpOption<string> nameOverload, VolumeImportApi.Quota quota)
        {
            this.proposePlaceholder = proposePlaceholder;
            this.tileSource = tileSource;
            this.generateMipMaps = generateMipMaps;
            this.input = input;
            this.output = output;
            this.storeCache = storeCache;
            this.nameOverload = nameOverload;
            this.quota = quota;
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ImportConfigModule
    {
        public static ImportConfig empty { get; } =
            new ImportConfig(false, null, true, "", "", null, null, new VolumeImportApi.Quota(Environment.ProcessorCount));
    }

    /// <summary>The outcome of an import: the store written, or why none was.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ImportResult
    {
        public static ImportResult NewSuccess(string storeFile) => new Success(storeFile);
        public static ImportResult NewFailure(string message) => new Failure(message);
        public bool IsSuccess => this is Success;

        public sealed class Success : ImportResult
        {
            public string storeFile { get; }
            internal Success(string storeFile) { this.storeFile = storeFile; }
        }

        public sealed class Failure : ImportResult
        {
            public string message { get; }
            internal Failure(string message) { this.message = message; }
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class CLI
    {
        /// <summary>
        /// Imports config.input (a folder of image slices, other files in it left out, or a file
        /// that its .vgi/.vgl descriptor describes) into the store config.output, with mip levels,
        /// reporting its progress (0 to 1) to progress.
        /// </summary>
        public static ImportResult run(ImportConfig config, FSharpFunc<double, Unit> progress)
        {
            try
            {
                var info = Directory.Exists(config.input)
                    ? VolumeInfoModule.tryOfFolder(config.input, VolumeInfoModule.ImageFilePattern)
                    : VolumeInfoModule.tryOfFileInfo(new FileInfo(config.input));
                if (info == null) return ImportResult.NewFailure("cannot read " + config.input);
                VolumeStore.Create(config.output, info.Value, FSharpOption<bool>.Some(true), null, null, null, null, null,
                    FSharpOption<FSharpFunc<double, Unit>>.Some(progress))
                    .Dispose();
                return ImportResult.NewSuccess(config.output);
            }
            catch (Exception e)
            {
                return ImportResult.NewFailure(e.Message);
            }
        }
    }
}
