/*
 * Stores receiver endpoints as flat string-field documents in a Lucene.Net 4.8 index and reads
 * them back. Save builds one document per endpoint: an unanalyzed id, a type tag, the list and
 * newer capability flags, and then the shared endpoint fields through the private Write overloads.
 * Delete removes documents by exact id. The Endpoints searches select documents by type tag or by
 * wildcard text over address and hostname, and DocumentEndpoint rebuilds each hit through the Read
 * overloads. Write and Read must agree on field names and text forms, with bools as True/False,
 * dates as UTC sortable text and enums by name, for values to survive the round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Util;
using CSRBStates = Crestron.Zalbera.Presentation.Core.Enums.ConnectionState.CSRBStates;

namespace zalbera.app.index
{
    public static class IndexExtensions
    {
        /// <summary>
        /// The Lucene compatibility version handed to every query parser built below.
        /// </summary>
        public static readonly LuceneVersion IndexerVersion = LuceneVersion.LUCENE_48;

        /// <summary>
        /// These field names are shared by the writing and reading code, so renaming a constant
        /// orphans data already stored under the old name.
        /// </summary>
        public static class Fields
        {
            public static class Document
            {
                public const string Id = "document.id";
                public const string Type = "document.type";
            }

            public static class Endpoint
            {
                public const string Vendor = "endpoint.vendor";
                public const string Product = "endpoint.product";
                public const string Version = "endpoint.version";
                public const string Hostname = "endpoint.hostname";
                public const string Address = "endpoint.address";
                public const string Code = "endpoint.code";
                public const string IsLoginRequired = "endpoint.is.login.required";
                public const string IsDiscovered = "endpoint.is.discovered";
                public const string IsAudioVolumeSupported = "endpoint.is.audio.volume.supported";
                public const string IsRemoteAudioMuteSupported = "endpoint.is.audio.mute.remote.supported";
                public const string IsQuadLayoutSupported = "endpoint.is.quad.layout.supported";
                public const string IsRemoteViewSupported = "endpoint.is.remote.view.supported";
                public const string IsProjectionLocked = "endpoint.is.projection.locked";
                public const string IsPersisted = "endpoint.is.persisted";
                public const string LastConnected = "endpoint.last.connected";
                public const string ListType = "endpoint.list.type";
                public const string IsRecent = "endpoing.is.recent";
                public const string IsFavorite = "endpoint.is.favorite";
                public const string IsCanvasSupported = "endpoint.is.canvas.supported";
                public const string IsWirelessConferencingSupported =
                    "endpoint.is.wireless.conferencing.supported";

                public const string IsAutoPresentDisabled = "endpoint.is.auto.present.disabled";
            }

            public static class Library
            {
                public const string Manufacturer = "library.manufacturer";
                public const string Technology = "library.technology";
                public const string Name = "library.name";
                public const string Version = "library.version";
                public const string Timestamp = "library.timestamp";
            }
        }

        #region Read Write

        /// <summary>
        /// Every field but the id is stored and analyzed, so values are tokenized by the analyzer. The
        /// id is stored whole, so the exact-term lookup in Delete matches it.
        /// </summary>
        private static void Write(this Document document, string name, string value)
        {
            // A null document or empty name makes the call a no-op. A null value is stored as
            // empty text, which Read later turns into its default.
            if (document == null || string.IsNullOrEmpty(name))
                return;

            document.Add(new Field(name, value ?? string.Empty, Field.Store.YES, Field.Index.ANALYZED));
        }

        /// <summary>
        /// Stored as "True" or "False", the forms bool.Parse in Read accepts back.
        /// </summary>
        private static void Write(this Document document, string name, bool value)
        { Write(document, name, value ? true.ToString() : false.ToString()); }

        /// <summary>
        /// Converted to UTC and written in sortable form with no zone marker, so a local 14:30 at
        /// UTC+2 is stored as ...T12:30:00.
        /// </summary>
        private static void Write(this Document document, string name, DateTime value)
        { Write(document, name, value.ToUniversalTime().ToString("s")); }

        /// <summary>
        /// A missing or blank field reads as an empty string.
        /// </summary>
        private static string Read(this Document document, string name)
        { return Read(document, name, string.Empty); }

        private static string Read(this Document document, string name, string @default)
        {
            var value = document.Get(name);

            return string.IsNullOrWhiteSpace(value) ? @default : value;
        }

        private static bool Read(this Document document, string name, bool @default)
        { return bool.Parse(Read(document, name, @default.ToString())); }

        /// <summary>
        /// DateTime.Parse returns an Unspecified kind, which ToLocalTime treats as UTC. A stored
        /// ...T12:30:00 therefore comes back as 14:30 local at UTC+2.
        /// </summary>
        private static DateTime Read(this Document document, string name, DateTime @default)
        { return DateTime.Parse(Read(document, name, @default.ToUniversalTime().ToString("s"))).ToLocalTime(); }

        private static T Read<T>(this Document document, string name, T @default)
            where T : struct, IConvertible
        {
            var value = @default;

            if (typeof(T).IsEnum)
            {
                var key = document.Get(name);

                // A missing field, or text that names no member, leaves @default. Numeric text
                // never matches, because only member names are compared.
                if (!string.IsNullOrEmpty(key))
                {
                    foreach (T state in Enum.GetValues(typeof(T)))
                    {
                        // Case-insensitive match on the trimmed name, so a stored " default "
                        // resolves to CSRBStates.Default.
                        if (state.ToString().ToLower().Equals(key.Trim().ToLower()))
                        {
                            value = state;
                            break;
                        }
                    }
                }
            }

            return value;
        }
        #endregion

        /// <summary>
        /// Library fields go into the same document as the endpoint fields; a null library writes
        /// nothing.
        /// </summary>
        private static void Write(this Document document, LibraryInformation library)
        {
            if (document == null || library == null)
                return;

            document.Write(Fields.Library.Manufacturer, library.Manufacturer);
            document.Write(Fields.Library.Technology, library.Technology);
            document.Write(Fields.Library.Name, library.Name);
            document.Write(Fields.Library.Version, library.Version);
            document.Write(Fields.Library.Timestamp, library.Timestamp);
        }

        #region Endpoints
        /// <summary>
        /// Each search returns at most this many hits, and further matching documents are dropped.
        /// </summary>
        private const int MaxIndexSearchResults = 100;

        /// <summary>
        /// Read-only snapshot of one stored document. Missing text fields become empty strings,
        /// missing flags false, a missing date DateTime.MinValue and a missing list type
        /// CSRBStates.Default.
        /// </summary>
        private class DocumentEndpoint : IZalbeRaReceiverEndpoint_AM22
        {
            public DocumentEndpoint(Document document)
            {
                Vendor = document.Read(Fields.Endpoint.Vendor);
                Product = document.Read(Fields.Endpoint.Product);
                Version = document.Read(Fields.Endpoint.Version);
                Hostname = document.Read(Fields.Endpoint.Hostname);
                Address = document.Read(Fields.Endpoint.Address);
                Code = document.Read(Fields.Endpoint.Code);
                IsAudioVolumeSupported = document.Read(Fields.Endpoint.IsAudioVolumeSupported, false);
                IsRemoteAudioMuteSupported = document.Read(Fields.Endpoint.IsRemoteAudioMuteSupported, false);
                IsDiscovered = document.Read(Fields.Endpoint.IsDiscovered, false);
                IsLoginRequired = document.Read(Fields.Endpoint.IsLoginRequired, false);
                IsQuadLayoutSupported = document.Read(Fields.Endpoint.IsQuadLayoutSupported, false);
                IsRemoteViewSupported = document.Read(Fields.Endpoint.IsRemoteViewSupported, false);
                IsProjectionLocked = document.Read(Fields.Endpoint.IsProjectionLocked, false);
                IsCanvasSupported = document.Read(Fields.Endpoint.IsCanvasSupported, false);
                IsWirelessConferencingSupported = document.Read(Fields.Endpoint.IsWirelessConferencingSupported, false);
                IsAutoPresentDisabled = document.Read(Fields.Endpoint.IsAutoPresentDisabled, false);

                // Read back as local time through the DateTime Read overload.
                LastConnected = document.Read(Fields.Endpoint.LastConnected, DateTime.MinValue);
                ListType = document.Read(Fields.Endpoint.ListType, CSRBStates.Default);
                IsRecent = document.Read(Fields.Endpoint.IsRecent, false);
                IsFavorite = document.Read(Fields.Endpoint.IsFavorite, false);

            }

            public CSRBStates ListType { get; private set; }

            public bool IsRecent { get; }
            public bool IsFavorite { get; }

            /// <summary>
            /// Indexed endpoints have no live sender. Because Write writes library fields only when
            /// Service is set, saving an indexed endpoint back drops those fields.
            /// </summary>
            public IZalbeRaSender Service { get { return null; } }

            public string Product { get; private set; }
            public string Vendor { get; private set; }
            public string Version { get; private set; }
            public string Hostname { get; private set; }
            public string Address { get; private set; }
            public string Code { get; private set; }

            public bool IsAudioVolumeSupported { get; private set; }
            public bool IsRemoteAudioMuteSupported { get; private set; }
            public bool IsDiscovered { get; private set; }
            public bool IsLoginRequired { get; private set; }
            public bool IsQuadLayoutSupported { get; private set; }
            public bool IsRemoteViewSupported { get; private set; }
            public bool IsProjectionLocked { get; private set; }
            public bool IsCanvasSupported { get; }
            public bool IsWirelessConferencingSupported { get;  }
            public bool IsAutoPresentDisabled { get; }

            /// <summary>
            /// Every instance comes from a stored document, so this is fixed at true and the stored
            /// IsPersisted field is not read.
            /// </summary>
            public bool IsPersisted { get { return true; } }
            public DateTime LastConnected { get; set; }
            public override string ToString()
            {
                var value = new StringBuilder();

                var any = false;

                // Unset flags contribute string.Empty. A LastConnected earlier than 40 years
                // before today, such as the DateTime.MinValue default for a missing field, is also
                // passed as empty.
                value.Append("Endpoint.Indexed")
                     .Append("[")
                     .Append(Hostname,                  ref any)
                     .Append(Address,                   ref any)
                     .Append(Code,                      ref any)
                     .Append(Vendor,                    ref any)
                     .Append(Product,                   ref any)
                     .Append(Version,                   ref any)
                     .Append(IsLoginRequired            ? "login-required"        : string.Empty, ref any)
                     .Append(IsDiscovered               ? "discovered"            : string.Empty, ref any)
                     .Append(IsAudioVolumeSupported     ? "volume-supported"      : string.Empty, ref any)
                     .Append(IsRemoteAudioMuteSupported ? "mute-supported"        : string.Empty, ref any)
                     .Append(IsQuadLayoutSupported      ? "quad-view-supported"   : string.Empty, ref any)
                     .Append(IsRemoteViewSupported      ? "remote-view-supported" : string.Empty, ref any)
                     .Append(LastConnected > DateTime.Today.AddYears(-40)
                             ? LastConnected.ToString("s")
                             : string.Empty,    ref any)
                     .Append(IsWirelessConferencingSupported
                         ? "wireless-conferencing-supported"
                         : string.Empty, ref any)
                     .Append(IsAutoPresentDisabled
                             ? "present-on-reconnect-disbaled"
                             : string.Empty, ref any)
                     .Append("]");

                return value.ToString();
            }
        }

        /// <summary>
        /// Exposes a DocumentEndpoint through the older interface for the first Endpoints overload.
        /// </summary>
        private static IZalbeRaReceiverEndpoint Read(this Document document)
        { return new DocumentEndpoint(document); }

        /// <summary>
        /// Matches every document whose type field parses against the fixed endpoint type tag, up
        /// to MaxIndexSearchResults. The results are lazy, so the searcher's reader must stay open
        /// until enumeration ends; the index classes call ToList inside their using blocks for this
        /// reason.
        /// </summary>
        public static IEnumerable<IZalbeRaReceiverEndpoint> Endpoints(this IndexSearcher searcher, Analyzer analyzer)
        {
            var query = new QueryParser(IndexerVersion,
                "document.type",
                analyzer)
                .Parse(GetDocumentType(null));

            var results = searcher.Search(query, MaxIndexSearchResults).ScoreDocs;

            foreach (var result in results)
            {
                var document = result.Doc;
                // Loads the stored fields of the hit by its document number.
                yield return searcher.Doc(document).Read();
            }
        }
        /// <summary>
        /// Free-text search over address and hostname. Each word of queryTerm becomes a *word*
        /// pattern, the patterns are ORed, and hits are yielded best score first. Text with no
        /// words yields nothing. Because this is an iterator, a null queryTerm throws from Split
        /// only when enumeration starts.
        /// </summary>
        public static IEnumerable<IZalbeRaReceiverEndpoint_AM22> Endpoints(this IndexSearcher searcher, Analyzer analyzer, string queryTerm)
        {
            
            string queryString = PrepareForWildCardSearch(queryTerm);
            if (string.IsNullOrEmpty(queryString))
                yield break;

            var multiParser = new MultiFieldQueryParser(IndexerVersion, new[] { "endpoint.address", "endpoint.hostname" }, analyzer)
                           {
                               // FuzzyMinSim only affects terms written with ~ fuzzy syntax, and
                               // the wildcard patterns built here contain none.
                               DefaultOperator = Operator.OR,
                               FuzzyMinSim = 0.7f,
                           };

            // Required because every pattern starts with *; without it the classic parser throws a
            // ParseException.
            multiParser.AllowLeadingWildcard = true;
            var query = multiParser.Parse(queryString);

            var results = searcher.Search(query, MaxIndexSearchResults);

            foreach (var result in results.ScoreDocs.OrderByDescending(s => s.Score))
            {
                // Builds the newer-interface endpoint directly, so list type, favorite and recent
                // are readable.
                yield return new DocumentEndpoint(searcher.Doc(result.Doc));
            }
        }

        /// <summary>
        /// Splits on spaces, hyphens and slashes and wraps each piece in stars, keeping any star
        /// already typed. For example, "conf-room 2" becomes "*conf* *room* *2*", and "lab*"
        /// becomes "*lab*". Splitting also keeps '-' and '/', which are query syntax characters,
        /// out of the parsed string. Input made only of separators yields an empty string.
        /// </summary>
        static string PrepareForWildCardSearch(string queryTerm)
        {
            string queryString = string.Empty;

            var terms = queryTerm.Split(new[] {
                ' ', '-', '/'
            }, StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < terms.Length; i++)
            {
                // The leading space is the separator from the previous piece; for "lab" this step
                // gives " *lab".
                if (terms[i].StartsWith("*"))
                    terms[i] = " " + terms[i];
                else if (!terms[i].StartsWith(" *"))
                    terms[i] = " *" + terms[i];

                // The trailing space separates the next piece, so " *lab" becomes " *lab* ".
                // Consecutive pieces are therefore joined by double spaces, which the parser
                // treats as one separator.
                if (terms[i].EndsWith("*"))
                    terms[i] = terms[i] + " ";
                else if (!terms[i].EndsWith("* "))
                    terms[i] = terms[i] + "* ";

                queryString += terms[i];
            }

            queryString = queryString.Trim();

            return queryString;
        }
        
        /// <summary>
        /// Runs the same type query as Endpoints, but yields the newer interface so the list type,
        /// favorite, recent and extra capability flags are visible to callers.
        /// </summary>
        public static IEnumerable<IZalbeRaReceiverEndpoint_AM22> Endpoints_AM22(this IndexSearcher searcher, Analyzer analyzer)
        {
            
            var query = new QueryParser(IndexerVersion, 
                "document.type", 
                analyzer)
                .Parse(GetDocumentType(null));

            var results = searcher.Search(query, MaxIndexSearchResults).ScoreDocs;

            foreach (var result in results)
            {
                var document = result.Doc;
                yield return new DocumentEndpoint(searcher.Doc(document));
            }
        }

        /// <summary>
        /// Returns one fixed tag for every endpoint; the argument is never used.
        /// </summary>
        private static string GetDocumentType(this IZalbeRaReceiverEndpoint endpoint)
        { return "zalbera.receiver.endpoint"; }

        /// <summary>
        /// The id is the type plus the address, e.g. "zalbera.receiver.endpoint.10.0.0.5".
        /// Endpoints with the same address share one id.
        /// </summary>
        private static string GetDocumentId(this IZalbeRaReceiverEndpoint endpoint)
        { return String.Format("{0}.{1}", GetDocumentType(endpoint), endpoint.Address); }

        /// <summary>
        /// Writes the fields shared by both interfaces, after Save has written the newer-interface
        /// fields. Library fields are added only while the endpoint has a live Service.
        /// </summary>
        private static void Write(this Document document, IZalbeRaReceiverEndpoint endpoint)
        {
            if (document == null || endpoint == null)
                return;

            if (endpoint.Service != null)
                document.Write(endpoint.Service.Library);

            document.Write(Fields.Endpoint.Vendor, endpoint.Vendor);
            document.Write(Fields.Endpoint.Product, endpoint.Product);
            document.Write(Fields.Endpoint.Version, endpoint.Version);
            document.Write(Fields.Endpoint.Hostname, endpoint.Hostname);
            document.Write(Fields.Endpoint.Address, endpoint.Address);
            document.Write(Fields.Endpoint.Code, endpoint.Code);
            document.Write(Fields.Endpoint.IsLoginRequired, endpoint.IsLoginRequired);
            document.Write(Fields.Endpoint.IsDiscovered, endpoint.IsDiscovered);
            document.Write(Fields.Endpoint.IsAudioVolumeSupported, endpoint.IsAudioVolumeSupported);
            document.Write(Fields.Endpoint.IsRemoteAudioMuteSupported, endpoint.IsRemoteAudioMuteSupported);
            document.Write(Fields.Endpoint.IsQuadLayoutSupported, endpoint.IsQuadLayoutSupported);
            document.Write(Fields.Endpoint.IsRemoteViewSupported, endpoint.IsRemoteViewSupported);
            document.Write(Fields.Endpoint.IsProjectionLocked, endpoint.IsProjectionLocked);
            document.Write(Fields.Endpoint.IsPersisted, endpoint.IsPersisted);
            document.Write(Fields.Endpoint.LastConnected, endpoint.LastConnected);
        }        

        /// <summary>
        /// Always adds a new document and never replaces one. Saving an endpoint twice leaves two
        /// documents with the same id unless Delete runs for it first.
        /// </summary>
        public static void Save(this IndexWriter writer, IZalbeRaReceiverEndpoint_AM22 endpoint)
        {
            if (writer == null || endpoint == null)
                return;

            var document = new Document();
            // Added directly, not through Write, so the id stays one unanalyzed term that Delete's
            // TermQuery can match.
            document.Add(new Field(Fields.Document.Id, endpoint.GetDocumentId(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            document.Write(Fields.Document.Type, endpoint.GetDocumentType());
            // Stored by enum name, which the generic Read matches back case-insensitively.
            document.Write(Fields.Endpoint.ListType, endpoint.ListType.ToString());
            document.Write(Fields.Endpoint.IsFavorite, endpoint.IsFavorite);
            document.Write(Fields.Endpoint.IsRecent, endpoint.IsRecent);
            document.Write(Fields.Endpoint.IsCanvasSupported, endpoint.IsCanvasSupported);
            document.Write(Fields.Endpoint.IsWirelessConferencingSupported, endpoint.IsWirelessConferencingSupported);
            document.Write(Fields.Endpoint.IsAutoPresentDisabled, endpoint.IsAutoPresentDisabled);
            // Shared fields and any library fields follow in the same document.
            document.Write(endpoint);

            writer.AddDocument(document);
        }

        public static void Delete(this IndexWriter writer, IZalbeRaReceiverEndpoint endpoint)
        {
            // A blank address is skipped because its id would be the type tag plus a dot, an id
            // shared by every blank-address document.
            if (writer == null || endpoint == null || string.IsNullOrWhiteSpace(endpoint.Address))
                return;

            // An exact-term match on the unanalyzed id removes every document saved under that
            // address.
            var query = new TermQuery(new Term(Fields.Document.Id, endpoint.GetDocumentId()));

            writer.DeleteDocuments(query);
        }
        #endregion
    }
}
