using Aardvark.Base;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using VolumeBrowser;

namespace Velvilio.BellaRel
{
    /* Handling synchronization with the server */
    public static class Synchronization
    {
        /// <summary>
        /// Record carrying a file update: server path, new content and user id. CLIMutable supplies
        /// the parameterless constructor and property setters, so the record can be built empty and
        /// filled one property at a time. System.Text.Json writes the public properties Path,
        /// Content and UserId, not the internal fields behind them.
        /// </summary>
        [CLIMutable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class UpdateFileRequest : IEquatable<UpdateFileRequest>, IStructuralEquatable, IComparable<UpdateFileRequest>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Backing field for Path, hidden from the debugger's variable view. The comparison,
            /// equality and hash members read these fields directly rather than going through the
            /// properties.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string filePath;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string fileContent;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string requestUserId;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Path
            {
                [DebuggerNonUserCode]
                get { return this.filePath; } [DebuggerNonUserCode] set { this.filePath = value; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string Content
            {
                [DebuggerNonUserCode]
                get { return this.fileContent; } [DebuggerNonUserCode] set { this.fileContent = value; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public string UserId
            {
                [DebuggerNonUserCode]
                get { return this.requestUserId; } [DebuggerNonUserCode] set { this.requestUserId = value; }
            }

            /// <summary>
            /// Positional constructor used by saveProject and the update path; it stores the
            /// arguments as given with no null checks, so any field may be null.
            /// </summary>
            public UpdateFileRequest(string path, string content, string userId)
            {
                this.filePath = path;
                this.fileContent = content;
                this.requestUserId = userId;
            }

            public UpdateFileRequest() { }
            /// <summary>
            /// Formats with F# structured printing (%+A), which yields a readable dump of the three
            /// fields with their names.
            /// </summary>
            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UpdateFileRequest, string>>(new PrintfFormat<FSharpFunc<UpdateFileRequest, string>, Unit, string, string, UpdateFileRequest>("%+A")).Invoke(this);

            /// <summary>
            /// Orders lexicographically by ordinal string comparison: Path first, then Content,
            /// then UserId, so later fields only break ties. A null argument sorts before any
            /// instance. string.CompareOrdinal treats a null string as less than any non-null one,
            /// so null fields sort first. Example: paths "a/x" and "a/y" decide the result on their
            /// own. Equal paths with contents "1" and "2" get a negative value from the Content
            /// step.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(UpdateFileRequest obj)
            {
                if ((object)this == null)
                {
                    return obj == null ? 0 : -1;
                }
                else if (obj == null)
                {
                    return 1;
                }
                else
                {
                    int pathComparison = string.CompareOrdinal(this.filePath, obj.filePath);
                    if (pathComparison < 0)
                    {
                        return pathComparison;
                    }
                    else if (pathComparison > 0)
                    {
                        return pathComparison;
                    }
                    else
                    {
                        int contentComparison = string.CompareOrdinal(this.fileContent, obj.fileContent);
                        if (contentComparison < 0)
                        {
                            return contentComparison;
                        }
                        else if (contentComparison > 0)
                        {
                            return contentComparison;
                        }
                        else
                        {
                            // Reached only when Path and Content are both ordinally equal, so
                            // UserId is the last tie-breaker.
                            return string.CompareOrdinal(this.requestUserId, obj.requestUserId);
                        }
                    }
                }
            }

            /// <summary>
            /// Non-generic overload. A null argument casts to null and yields 1, while an object of
            /// another type makes the cast throw InvalidCastException.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj) => ((IComparable<UpdateFileRequest>)this).CompareTo((UpdateFileRequest)obj);
            /// <summary>
            /// Structural overload; the comparer argument is ignored and the same Path, Content,
            /// UserId ordinal ordering is applied.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
                UpdateFileRequest other = (UpdateFileRequest)obj;
                if ((object)this == null)
                {
                    return (object)other == null ? 0 : -1;
                }
                else if ((object)other == null)
                {
                    return 1;
                }
                else
                {
                    int pathComparison = string.CompareOrdinal(this.filePath, other.filePath);
                    if (pathComparison < 0)
                    {
                        return pathComparison;
                    }
                    else if (pathComparison > 0)
                    {
                        return pathComparison;
                    }
                    else
                    {
                        int contentComparison = string.CompareOrdinal(this.fileContent, other.fileContent);
                        if (contentComparison < 0)
                        {
                            return contentComparison;
                        }
                        else if (contentComparison > 0)
                        {
                            return contentComparison;
                        }
                        else
                        {
                            return string.CompareOrdinal(this.requestUserId, other.requestUserId);
                        }
                    }
                }
            }

            /// <summary>
            /// Mixes the three string hashes in the order UserId, Content, Path. Each step computes
            /// num = -1640531527 + fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2) in wrapping int
            /// arithmetic, and a null field contributes 0. The comparer argument is not used; each
            /// string's own GetHashCode is called. On .NET that hash can differ between process
            /// runs, so the result is only meaningful inside one process.
            /// </summary>
            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                if ((object)this != null)
                {
                    int num = 0;
                    string userId = this.requestUserId;
                    int userIdHash;
                    if (userId == null)
                    {
                        userIdHash = 0;
                    }
                    else
                    {
                        userIdHash = ((object)userId).GetHashCode();
                    }
                    // First step: num is 0, so both shifts add nothing and num becomes -1640531527
                    // + userIdHash. A null UserId therefore leaves num at -1640531527.
                    num = -1640531527 + userIdHash + ((num << 6) + (num >> 2));
                    string content = this.fileContent;
                    int contentHash;
                    if (content == null)
                    {
                        contentHash = 0;
                    }
                    else
                    {
                        contentHash = ((object)content).GetHashCode();
                    }
                    num = -1640531527 + contentHash + ((num << 6) + (num >> 2));
                    string path = this.filePath;
                    int pathHash;
                    if (path == null)
                    {
                        pathHash = 0;
                    }
                    else
                    {
                        pathHash = ((object)path).GetHashCode();
                    }
                    // Path is mixed in last, and that final value is returned directly instead of
                    // being stored back in num.
                    return -1640531527 + pathHash + ((num << 6) + (num >> 2));
                }

                return 0;
            }

            /// <summary>
            /// Routes the ordinary hash through the structural overload. Equals compares the same
            /// three fields ordinally, so records that are equal also hash equally.
            /// </summary>
            [DebuggerNonUserCode]
            public override int GetHashCode() => ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            /// <summary>
            /// Equal only when obj is an UpdateFileRequest whose Path, Content and UserId are
            /// ordinally equal to this one's. Path is checked first, and the later fields are
            /// skipped once one differs. The comparer is never consulted.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if ((object)this != null)
                {
                    UpdateFileRequest other = obj as UpdateFileRequest;
                    if ((object)other == null)
                    {
                        return false;
                    }
                    else
                    {
                        bool pathAndContentEqual;
                        if (string.Equals(this.filePath, other.filePath))
                        {
                            pathAndContentEqual = string.Equals(this.fileContent, other.fileContent);
                        }
                        else
                        {
                            pathAndContentEqual = false;
                        }

                        if (pathAndContentEqual)
                        {
                            return string.Equals(this.requestUserId, other.requestUserId);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            /// <summary>
            /// Typed equality with the same three-field rule; a null argument gives false.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(UpdateFileRequest obj)
            {
                if ((object)this != null)
                {
                    if (obj == null)
                    {
                        return false;
                    }
                    else
                    {
                        bool pathAndContentEqual;
                        if (string.Equals(this.filePath, obj.filePath))
                        {
                            pathAndContentEqual = string.Equals(this.fileContent, obj.fileContent);
                        }
                        else
                        {
                            pathAndContentEqual = false;
                        }

                        if (pathAndContentEqual)
                        {
                            return string.Equals(this.requestUserId, obj.requestUserId);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            /// <summary>
            /// Returns false for null or for any other type before delegating to the structural
            /// Equals.
            /// </summary>
            [DebuggerNonUserCode]
            public override bool Equals(object obj)
            {
                UpdateFileRequest other = obj as UpdateFileRequest;
                if ((object)other == null)
                {
                    return false;
                }
                else
                {
                    return ((IStructuralEquatable)this).Equals(other, LanguagePrimitives.GenericEqualityComparer);
                }
            }
        }

        /// <summary>
        /// Request record for reading a file, holding only a server path and a user id. Comparison,
        /// hashing and equality follow the UpdateFileRequest pattern with Content left out, and the
        /// JSON carries the properties Path and UserId.
        /// </summary>
        [CLIMutable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class GetFileRequest : IEquatable<GetFileRequest>, IStructuralEquatable, IComparable<GetFileRequest>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string filePath;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string requestUserId;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Path
            {
                [DebuggerNonUserCode]
                get { return this.filePath; } [DebuggerNonUserCode] set { this.filePath = value; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string UserId
            {
                [DebuggerNonUserCode]
                get { return this.requestUserId; } [DebuggerNonUserCode] set { this.requestUserId = value; }
            }

            public GetFileRequest(string path, string userId)
            {
                this.filePath = path;
                this.requestUserId = userId;
            }

            public GetFileRequest() { }
            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GetFileRequest, string>>(new PrintfFormat<FSharpFunc<GetFileRequest, string>, Unit, string, string, GetFileRequest>("%+A")).Invoke(this);

            /// <summary>
            /// Ordinal order by Path, then by UserId; a null argument sorts before any instance.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(GetFileRequest obj)
            {
                if ((object)this == null)
                {
                    return obj == null ? 0 : -1;
                }
                else if (obj == null)
                {
                    return 1;
                }
                else
                {
                    int pathComparison = string.CompareOrdinal(this.filePath, obj.filePath);
                    if (pathComparison < 0)
                    {
                        return pathComparison;
                    }
                    else if (pathComparison > 0)
                    {
                        return pathComparison;
                    }
                    else
                    {
                        return string.CompareOrdinal(this.requestUserId, obj.requestUserId);
                    }
                }
            }

            /// <summary>
            /// A null argument yields 1, while an object of another type makes the cast throw.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj) => ((IComparable<GetFileRequest>)this).CompareTo((GetFileRequest)obj);
            /// <summary>
            /// The comparer argument is ignored; the same Path-then-UserId ordinal order applies.
            /// </summary>
            [DebuggerNonUserCode]
            public int CompareTo(object obj, IComparer comp)
            {
                GetFileRequest other = (GetFileRequest)obj;
                if ((object)this == null)
                {
                    return (object)other == null ? 0 : -1;
                }
                else if ((object)other == null)
                {
                    return 1;
                }
                else
                {
                    int pathComparison = string.CompareOrdinal(this.filePath, other.filePath);
                    if (pathComparison < 0)
                    {
                        return pathComparison;
                    }
                    else if (pathComparison > 0)
                    {
                        return pathComparison;
                    }
                    else
                    {
                        return string.CompareOrdinal(this.requestUserId, other.requestUserId);
                    }
                }
            }

            /// <summary>
            /// Uses the same mixing step as UpdateFileRequest, over UserId and then Path. With both
            /// fields null, the result is -1640531527 + 0 + ((-1640531527 &lt;&lt; 6) +
            /// (-1640531527 &gt;&gt; 2)) in wrapping arithmetic.
            /// </summary>
            [DebuggerNonUserCode]
            public int GetHashCode(IEqualityComparer comp)
            {
                if ((object)this != null)
                {
                    int num = 0;
                    string userId = this.requestUserId;
                    int userIdHash;
                    if (userId == null)
                    {
                        userIdHash = 0;
                    }
                    else
                    {
                        userIdHash = ((object)userId).GetHashCode();
                    }
                    num = -1640531527 + userIdHash + ((num << 6) + (num >> 2));
                    string path = this.filePath;
                    int pathHash;
                    if (path == null)
                    {
                        pathHash = 0;
                    }
                    else
                    {
                        pathHash = ((object)path).GetHashCode();
                    }
                    return -1640531527 + pathHash + ((num << 6) + (num >> 2));
                }

                return 0;
            }

            [DebuggerNonUserCode]
            public override int GetHashCode() => ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            /// <summary>
            /// Path must match ordinally before UserId is compared; the comparer is ignored.
            /// </summary>
            [DebuggerNonUserCode]
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if ((object)this != null)
                {
                    GetFileRequest other = obj as GetFileRequest;
                    if ((object)other == null)
                    {
                        return false;
                    }
                    else if (string.Equals(this.filePath, other.filePath))
                    {
                        return string.Equals(this.requestUserId, other.requestUserId);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            [DebuggerNonUserCode]
            public bool Equals(GetFileRequest obj)
            {
                if ((object)this != null)
                {
                    if (obj == null)
                    {
                        return false;
                    }
                    else if (string.Equals(this.filePath, obj.filePath))
                    {
                        return string.Equals(this.requestUserId, obj.requestUserId);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            /// <summary>
            /// Null or another type gives false; otherwise this defers to the structural Equals.
            /// </summary>
            [DebuggerNonUserCode]
            public override bool Equals(object obj)
            {
                GetFileRequest other = obj as GetFileRequest;
                if ((object)other == null)
                {
                    return false;
                }
                else
                {
                    return ((IStructuralEquatable)this).Equals(other, LanguagePrimitives.GenericEqualityComparer);
                }
            }
        }

        internal sealed class StringFuncWrapper : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> innerFunc;

            internal StringFuncWrapper(FSharpFunc<string, string> innerFunc)
            {
                this.innerFunc = innerFunc;
            }

            public override string Invoke(string arg30)
            {
                return innerFunc.Invoke(arg30);
            }
        }

        /// <summary>
        /// Middle step: applying the second argument yields a partially applied function, which is
        /// re-wrapped so the third application goes through StringFuncWrapper.
        /// </summary>
        internal sealed class StringFuncCurry2 : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> innerFunc;

            internal StringFuncCurry2(FSharpFunc<string, FSharpFunc<string, string>> innerFunc)
            {
                this.innerFunc = innerFunc;
            }

            public override FSharpFunc<string, string> Invoke(string arg20)
            {
                FSharpFunc<string, string> next = innerFunc.Invoke(arg20);
                return new StringFuncWrapper(next);
            }
        }

        /// <summary>
        /// Outer step used by PostJsonForString. It wraps a three-argument curried string formatter
        /// so FSharpFunc.InvokeFast can feed it baseUrl, key and verb one at a time. The result
        /// equals calling the formatter directly.
        /// </summary>
        internal sealed class StringFuncCurry3 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
        {
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> innerFunc;

            internal StringFuncCurry3(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> innerFunc)
            {
                this.innerFunc = innerFunc;
            }

            public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string arg10)
            {
                FSharpFunc<string, FSharpFunc<string, string>> next = innerFunc.Invoke(arg10);
                return new StringFuncCurry2(next);
            }
        }

        /// <summary>
        /// Async body that completes at once with the captured string by calling the activation's
        /// success continuation; nothing is awaited.
        /// </summary>
        internal sealed class SucceedWithPost : FSharpFunc<AsyncActivation<string>, AsyncReturn>
        {
            public string createdPost;

            internal SucceedWithPost(string createdPost)
            {
                this.createdPost = createdPost;
            }

            public override AsyncReturn Invoke(AsyncActivation<string> ctxt)
            {
                return ctxt.OnSuccess(createdPost);
            }
        }

        /// <summary>
        /// Shared continuation that lifts a response body string into an async returning that same
        /// string; it runs after the body has been read.
        /// </summary>
        internal sealed class ReturnStringAsync : FSharpFunc<string, FSharpAsync<string>>
        {
            internal static readonly ReturnStringAsync Instance = new ReturnStringAsync();

            internal ReturnStringAsync() { }

            public override FSharpAsync<string> Invoke(string createdPost)
            {
                return AsyncPrimitives.MakeAsync<string>(new SucceedWithPost(createdPost));
            }
        }

        /// <summary>
        /// Async body that runs computation, passes its string result to continuation, and
        /// completes with whatever that second async produces.
        /// </summary>
        internal sealed class BindStringAsync : FSharpFunc<AsyncActivation<string>, AsyncReturn>
        {
            public FSharpFunc<string, FSharpAsync<string>> continuation;
            public FSharpAsync<string> computation;

            internal BindStringAsync(FSharpFunc<string, FSharpAsync<string>> continuation, FSharpAsync<string> computation)
            {
                this.continuation = continuation;
                this.computation = computation;
            }

            public override AsyncReturn Invoke(AsyncActivation<string> ctxt)
            {
                return AsyncPrimitives.Bind<string, string>(ctxt, computation, continuation);
            }
        }

        /// <summary>
        /// Binder applied to the HTTP response for postGetString. A success status (200 to 299)
        /// leads to reading the body as a string and returning it through BindStringAsync and
        /// ReturnStringAsync. Any other status throws an Exception with an empty message, which
        /// ends the async and surfaces from RunSynchronously.
        /// </summary>
        internal sealed class ReadResponseContent : FSharpFunc<HttpResponseMessage, FSharpAsync<string>>
        {
            internal static readonly ReadResponseContent Instance = new ReadResponseContent();

            internal ReadResponseContent() { }

            public override FSharpAsync<string> Invoke(HttpResponseMessage response)
            {
                if (response.IsSuccessStatusCode)
                {
                    // ReadAsStringAsync starts reading as soon as it is called; AwaitTask then
                    // lets the async wait for that running task.
                    Task<string> readContent = response.Content.ReadAsStringAsync();
                    FSharpFunc<string, FSharpAsync<string>> continuation = ReturnStringAsync.Instance;
                    FSharpAsync<string> awaitedContent = FSharpAsync.AwaitTask<string>(readContent);
                    return AsyncPrimitives.MakeAsync<string>(new BindStringAsync(continuation, awaitedContent));
                }
                throw new Exception("");
            }
        }

        /// <summary>
        /// Async body that awaits the HTTP response computation and hands the message to binder,
        /// whose async supplies the final string.
        /// </summary>
        internal sealed class BindResponseAsync : FSharpFunc<AsyncActivation<string>, AsyncReturn>
        {
            public FSharpAsync<HttpResponseMessage> computation;
            public FSharpFunc<HttpResponseMessage, FSharpAsync<string>> binder;

            internal BindResponseAsync(FSharpAsync<HttpResponseMessage> computation, FSharpFunc<HttpResponseMessage, FSharpAsync<string>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<string> ctxt)
            {
                return AsyncPrimitives.Bind<string, HttpResponseMessage>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Work done with an open HttpClient for postGetString, using the base URL, key, verb and
        /// JSON payload captured from PostJsonStringRequest.
        /// </summary>
        internal sealed class PostJsonForString<a> : FSharpFunc<HttpClient, FSharpAsync<string>>
        {
            public string baseUrl;
            public string key;
            public string verb;
            public a payload;

            internal PostJsonForString(string baseUrl, string key, string verb, a payload)
            {
                this.baseUrl = baseUrl;
                this.key = key;
                this.verb = verb;
                this.payload = payload;
            }

            public override FSharpAsync<string> Invoke(HttpClient client)
            {
                FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> urlFormat = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>, Unit, string, string, Tuple<string, string, string>>("%s/%s/%s"));
                string url = FSharpFunc<string, string>.InvokeFast<string, string>(new StringFuncCurry3(urlFormat), baseUrl, key, verb);
                string loggedUrl = baseUrl + "/***/" + verb;
                // The log format receives only the masked URL and the payload; the URL containing
                // the key is never passed to the log.
                PrintfFormat<FSharpFunc<string, FSharpFunc<a, Unit>>, Unit, string, Unit> logFormat = new PrintfFormat<FSharpFunc<string, FSharpFunc<a, Unit>>, Unit, string, Unit, Tuple<string, a>>("post: %s, %A");
                FSharpFunc<string, a>.InvokeFast<Unit>(PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<string, FSharpFunc<a, Unit>>>(Log.WriteLine, logFormat), loggedUrl, payload);
                // PostAsJsonAsync starts the request here, while Invoke runs. Null options select
                // the library's default JSON settings, and no cancellation token is passed.
                FSharpAsync<HttpResponseMessage> response = FSharpAsync.AwaitTask<HttpResponseMessage>(HttpClientJsonExtensions.PostAsJsonAsync<a>(client, url, payload, (JsonSerializerOptions)null, default(CancellationToken)));
                FSharpFunc<HttpResponseMessage, FSharpAsync<string>> binder = ReadResponseContent.Instance;
                return AsyncPrimitives.MakeAsync<string>(new BindResponseAsync(response, binder));
            }
        }

        /// <summary>
        /// Delayed body for postGetString. Each time the async starts, it creates a new HttpClient
        /// and runs PostJsonForString inside Using, so the client is disposed when that async
        /// finishes, whether it succeeds or throws.
        /// </summary>
        internal sealed class PostJsonStringRequest<a> : FSharpFunc<Unit, FSharpAsync<string>>
        {
            public string baseUrl;
            public string key;
            public string verb;
            public a payload;

            internal PostJsonStringRequest(string baseUrl, string key, string verb, a payload)
            {
                this.baseUrl = baseUrl;
                this.key = key;
                this.verb = verb;
                this.payload = payload;
            }

            public override FSharpAsync<string> Invoke(Unit unitVar)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<HttpClient, string>(new HttpClient(), new PostJsonForString<a>(baseUrl, key, verb, payload));
            }
        }

        /// <summary>
        /// Forwarding wrapper with the same behavior as StringFuncWrapper, used on the
        /// unit-returning post path.
        /// </summary>
        internal sealed class StringFuncBoxed : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> innerFunc;

            internal StringFuncBoxed(FSharpFunc<string, string> innerFunc)
            {
                this.innerFunc = innerFunc;
            }

            public override string Invoke(string arg30)
            {
                return innerFunc.Invoke(arg30);
            }
        }

        /// <summary>
        /// Same role as StringFuncCurry2: re-wraps the partial application so the last argument
        /// passes through StringFuncBoxed.
        /// </summary>
        internal sealed class StringFuncCurry2Boxed : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> innerFunc;

            internal StringFuncCurry2Boxed(FSharpFunc<string, FSharpFunc<string, string>> innerFunc)
            {
                this.innerFunc = innerFunc;
            }

            public override FSharpFunc<string, string> Invoke(string arg20)
            {
                FSharpFunc<string, string> next = innerFunc.Invoke(arg20);
                return new StringFuncBoxed(next);
            }
        }

        /// <summary>
        /// Same role as StringFuncCurry3; PostJsonUnit uses it to apply baseUrl, key and verb to
        /// the URL formatter.
        /// </summary>
        internal sealed class StringFuncCurry3Boxed : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
        {
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> innerFunc;

            internal StringFuncCurry3Boxed(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> innerFunc)
            {
                this.innerFunc = innerFunc;
            }

            public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string arg10)
            {
                FSharpFunc<string, FSharpFunc<string, string>> next = innerFunc.Invoke(arg10);
                return new StringFuncCurry2Boxed(next);
            }
        }

        /// <summary>
        /// Completes an async of unit at once; null is the F# unit value.
        /// </summary>
        internal sealed class SucceedWithUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal static readonly SucceedWithUnit Instance = new SucceedWithUnit();

            internal SucceedWithUnit() { }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return ctxt.OnSuccess((Unit)null);
            }
        }

        /// <summary>
        /// Binder for postUnit. A status from 200 to 299 yields an async that completes with unit
        /// without reading the body. Any other status throws an Exception with an empty message.
        /// </summary>
        internal sealed class ReadResponseUnit : FSharpFunc<HttpResponseMessage, FSharpAsync<Unit>>
        {
            internal static readonly ReadResponseUnit Instance = new ReadResponseUnit();

            internal ReadResponseUnit() { }

            public override FSharpAsync<Unit> Invoke(HttpResponseMessage response)
            {
                if (response.IsSuccessStatusCode)
                {
                    return AsyncPrimitives.MakeAsync<Unit>(SucceedWithUnit.Instance);
                }
                throw new Exception("");
            }
        }

        /// <summary>
        /// Awaits the HTTP response, then continues with binder to produce the unit result.
        /// </summary>
        internal sealed class BindUnitResponseAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            public FSharpAsync<HttpResponseMessage> computation;
            public FSharpFunc<HttpResponseMessage, FSharpAsync<Unit>> binder;

            internal BindUnitResponseAsync(FSharpAsync<HttpResponseMessage> computation, FSharpFunc<HttpResponseMessage, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, HttpResponseMessage>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Unit-returning counterpart of PostJsonForString. It uses the same URL building and key
        /// masking, logs with the prefix postUnit, and passes the response to ReadResponseUnit.
        /// </summary>
        internal sealed class PostJsonUnit<a> : FSharpFunc<HttpClient, FSharpAsync<Unit>>
        {
            public string baseUrl;
            public string key;
            public string verb;
            public a payload;

            internal PostJsonUnit(string baseUrl, string key, string verb, a payload)
            {
                this.baseUrl = baseUrl;
                this.key = key;
                this.verb = verb;
                this.payload = payload;
            }

            public override FSharpAsync<Unit> Invoke(HttpClient client)
            {
                FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> urlFormat = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>, Unit, string, string, Tuple<string, string, string>>("%s/%s/%s"));
                string url = FSharpFunc<string, string>.InvokeFast<string, string>(new StringFuncCurry3Boxed(urlFormat), baseUrl, key, verb);
                string loggedUrl = baseUrl + "/***/" + verb;
                PrintfFormat<FSharpFunc<string, FSharpFunc<a, Unit>>, Unit, string, Unit> logFormat = new PrintfFormat<FSharpFunc<string, FSharpFunc<a, Unit>>, Unit, string, Unit, Tuple<string, a>>("postUnit: %s, %A");
                FSharpFunc<string, a>.InvokeFast<Unit>(PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<string, FSharpFunc<a, Unit>>>(Log.WriteLine, logFormat), loggedUrl, payload);
                FSharpAsync<HttpResponseMessage> response = FSharpAsync.AwaitTask<HttpResponseMessage>(HttpClientJsonExtensions.PostAsJsonAsync<a>(client, url, payload, (JsonSerializerOptions)null, default(CancellationToken)));
                FSharpFunc<HttpResponseMessage, FSharpAsync<Unit>> binder = ReadResponseUnit.Instance;
                return AsyncPrimitives.MakeAsync<Unit>(new BindUnitResponseAsync(response, binder));
            }
        }

        /// <summary>
        /// Delayed body for postUnit: a fresh HttpClient per run, disposed by Using when the post
        /// completes or fails.
        /// </summary>
        internal sealed class PostJsonUnitRequest<a> : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public string baseUrl;
            public string key;
            public string verb;
            public a payload;

            internal PostJsonUnitRequest(string baseUrl, string key, string verb, a payload)
            {
                this.baseUrl = baseUrl;
                this.key = key;
                this.verb = verb;
                this.payload = payload;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<HttpClient, Unit>(new HttpClient(), new PostJsonUnit<a>(baseUrl, key, verb, payload));
            }
        }

        /// <summary>
        /// One-argument function object that fetches a path through postGetString with fixed
        /// endpoint, key and user values, and returns the response body.
        /// </summary>
        internal sealed class GetFileFromLocalServer : FSharpFunc<string, string>
        {
            internal static readonly GetFileFromLocalServer Instance = new GetFileFromLocalServer();

            internal GetFileFromLocalServer() { }

            public override string Invoke(string path)
            {
                // These fixed local endpoints are used only through the test bindings; they bypass
                // the values carried by BellaRel.
                return Synchronization.postGetString<GetFileRequest>("http://localhost:5000", "YOUR_API_KEY", "getFile", new GetFileRequest(path, "YOUR_USER_ID"));
            }
        }

        /// <summary>
        /// Two-argument function object that sends path and content as an UpdateFileRequest through
        /// postUnit with fixed values. It returns null, the unit value.
        /// </summary>
        internal sealed class UpdateFileOnLocalServer : OptimizedClosures.FSharpFunc<string, string, Unit>
        {
            internal static readonly UpdateFileOnLocalServer Instance = new UpdateFileOnLocalServer();

            internal UpdateFileOnLocalServer() { }

            public override Unit Invoke(string path, string content)
            {
                Synchronization.postUnit<UpdateFileRequest>("http://localhost:5000", "YOUR_API_KEY", "update", new UpdateFileRequest(path, content, "YOUR_USER_ID"));
                return null;
            }
        }

        /// <summary>
        /// Posts v as JSON to baseUrl/key/verb and returns the response body as a string. Delay
        /// defers creating the HttpClient until RunSynchronously starts the async. RunSynchronously
        /// then blocks the calling thread until the reply has been read. A transport error or a
        /// status outside 200 to 299 reaches the caller as an exception.
        /// </summary>
        public static string postGetString<a>(string baseUrl, string key, string verb, a v)
        {
            FSharpAsync<string> request = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<string>(new PostJsonStringRequest<a>(baseUrl, key, verb, v));
            return FSharpAsync.RunSynchronously<string>(request, null, null);
        }

        /// <summary>
        /// Same as postGetString but ignores the body: it returns once a success status arrives and
        /// throws otherwise.
        /// </summary>
        public static void postUnit<a>(string baseUrl, string key, string verb, a v)
        {
            FSharpAsync<Unit> request = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new PostJsonUnitRequest<a>(baseUrl, key, verb, v));
            FSharpAsync.RunSynchronously<Unit>(request, null, null);
        }

        /* Some tests */
        public static FSharpFunc<string, string> testGetFile
        {
            // Exposes the string-to-string binding from App.Rendering.SyncBindings unchanged.
            get { return App.Rendering.SyncBindings.StringTransform; }
        }

        public static FSharpFunc<string, FSharpFunc<string, Unit>> testUpdateFile
        {
            // Exposes the curried two-string action from App.Rendering.SyncBindings unchanged.
            get { return App.Rendering.SyncBindings.StringAction; }
        }

        /* computes a string that can be used on the server as a key for a project file */
        public static string getServerPath(VolumeViewer.BellaRel bellaRel, string localProjectPath)
        {
            // Only the last segment of the local path is kept, so directories are dropped.
            // Example: user u1 and local path /data/work/demo.proj give home/u1/demo.proj.
            // Projects with the same file name in different local folders therefore map to the
            // same key.
            return "home" + "/" + bellaRel.user + "/" + System.IO.Path.GetFileName(localProjectPath);
        }

        /* Get the current state of a project file from the server. */
        public static FSharpOption<Project> fetchProject(VolumeViewer.BellaRel bellaRel, string localProjectPath)
        {
            try
            {
                // Builds the same key as getServerPath and requests it, with the session as the
                // URL key and the user in the request body. The body goes to
                // ProjectModule.tryDeserialize, whose result is returned as is.
                var serverPath = "home" + "/" + bellaRel.user + "/" + System.IO.Path.GetFileName(localProjectPath);
                return ProjectModule.tryDeserialize(Synchronization.postGetString<GetFileRequest>(bellaRel.connection, bellaRel.session, "getFile", new GetFileRequest(serverPath, bellaRel.user)));
            }
            catch (Exception e)
            {
                // Any exception, whether from the request, a failure status or tryDeserialize, is
                // logged as a warning and becomes null, the F# None. Callers therefore see a
                // missing project rather than an exception.
                PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<Exception, Unit>>(Log.WriteWarn, new PrintfFormat<FSharpFunc<Exception, Unit>, Unit, string, Unit, Exception>("could not fetch project: %A")).Invoke(e);
                return null;
            }
        }

        /* Send a new version for a project file to the server. */
        public static void saveProject(VolumeViewer.BellaRel bellaRel, string localProjectPath, Project project)
        {
            try
            {
                // Key building and serialization both run inside the try, so their failures are
                // logged the same way as network errors.
                var serverPath = "home" + "/" + bellaRel.user + "/" + System.IO.Path.GetFileName(localProjectPath);
                var serializedProject = ProjectModule.serialize(project);
                Synchronization.postUnit<UpdateFileRequest>(bellaRel.connection, bellaRel.session, "update", new UpdateFileRequest(serverPath, serializedProject, bellaRel.user));
            }
            catch (Exception e)
            {
                // Failures are only logged and the method returns normally, so callers cannot tell
                // whether the save reached the server.
                PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<Exception, Unit>>(Log.WriteWarn, new PrintfFormat<FSharpFunc<Exception, Unit>, Unit, string, Unit, Exception>("could not save project to server: %A")).Invoke(e);
            }
        }
    }
}
