// Stands in for the store server's process: keeps one in-memory store per seed file for the life
// of the process, plus the download grants shared by the sign-in and content channels.
using System;
using System.Collections.Generic;
using System.IO;

namespace Belrezo.AuthClient.Server
{
    internal static class StoreRegistry
    {
        public const string DefaultDataFile = "StoreData/store.xml";
        public const string DefaultContentFolder = "StoreData/content";

        private static readonly object _sync = new object();
        private static readonly Dictionary<string, StoreState> _stores = new Dictionary<string, StoreState>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, FileGrant> _grants = new Dictionary<string, FileGrant>(StringComparer.Ordinal);

        /// <summary>
        /// Turns a configured location into a local path: null or empty gives the default,
        /// "file:" URIs become their local path, relative paths are taken from the application's
        /// base directory. Returns null for other URI schemes (no network is used).
        /// </summary>
        public static string ResolveLocalPath(string location, string defaultRelative)
        {
            if (string.IsNullOrWhiteSpace(location))
            {
                location = defaultRelative;
            }

            location = location.Trim();
            Uri uri;
            if (location.IndexOf("://", StringComparison.Ordinal) > 0 || location.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                if (!Uri.TryCreate(location, UriKind.Absolute, out uri) || !uri.IsFile)
                {
                    return null;
                }

                return Path.GetFullPath(uri.LocalPath);
            }

            if (!Path.IsPathRooted(location))
            {
                location = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, location);
            }

            return Path.GetFullPath(location);
        }

        /// <summary>
        /// The store for a configured service location, loaded on first use. A folder location
        /// means the store.xml inside it. Throws when the data file cannot be read.
        /// </summary>
        public static StoreState GetStore(string serviceUri)
        {
            string path = ResolveLocalPath(serviceUri, DefaultDataFile);
            if (path == null)
            {
                throw new InvalidOperationException("The store service location '" + serviceUri + "' is not a local path or file URI.");
            }

            if (Directory.Exists(path))
            {
                path = Path.Combine(path, "store.xml");
            }

            lock (_sync)
            {
                StoreState store;
                if (!_stores.TryGetValue(path, out store))
                {
                    store = StoreState.Load(path);
                    _stores.Add(path, store);
                }

                return store;
            }
        }

        public static void AddGrant(FileGrant grant)
        {
            lock (_sync)
            {
                // Expired grants are dropped whenever a new one arrives.
                var expired = new List<string>();
                foreach (var pair in _grants)
                {
                    if (pair.Value.ExpiresUtc < DateTime.UtcNow)
                    {
                        expired.Add(pair.Key);
                    }
                }

                foreach (string token in expired)
                {
                    _grants.Remove(token);
                }

                _grants[grant.Token] = grant;
            }
        }

        public static FileGrant FindGrant(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            lock (_sync)
            {
                FileGrant grant;
                if (!_grants.TryGetValue(token, out grant) || grant.ExpiresUtc < DateTime.UtcNow)
                {
                    return null;
                }

                return grant;
            }
        }
    }
}
