/*
 * Checks whether a streaming channel exists and gathers the names in its chat, reading the
 * chatters JSON line by line instead of with a JSON parser. IsChannelValidAndExists and
 * GetChatUsers block on a web request, while UpdateChatUsersAsync is a Unity coroutine that the
 * caller steps once per frame. Both name readers fill the shared sharedNameSet and then copy it
 * into cachedNames, together with channelCacheName and a lastCheck deadline in unscaled time.
 * GetChatUsers answers from that cache while the deadline is ahead, an async update is running, or
 * CacheOnlyMode is on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using UnityEngine;

namespace Dalrolin.Social
{
    public static class Twitch
    {
        public static bool Enabled { get; set; }
        public static string Channel { get; set; }
        public static bool CacheOnlyMode { get; set; }

        /// <summary>
        /// Unscaled game time before which the chatter list is not fetched again. A successful
        /// coroutine run sets it 30 seconds ahead, and a successful GetChatUsers fetch sets it 60
        /// seconds ahead.
        /// </summary>
        private static float lastCheck;
        /// <summary>
        /// Channel names already confirmed or refused by the service, compared case-sensitively.
        /// Names are lowercased before lookup, so case variants share one entry. Nothing in this
        /// class removes entries, so a verdict lasts for the life of the process.
        /// </summary>
        private static HashSet<string> validChannelCache = new HashSet<string>(StringComparer.Ordinal);
        private static HashSet<string> invalidChannelCache = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// The last successful name list for channelCacheName. It is replaced only after a full
        /// read, so a failed fetch leaves the previous list in place.
        /// </summary>
        private static List<string> cachedNames = new List<string>();
        private static string channelCacheName;
        /// <summary>
        /// Scratch set shared by both readers. Because it is a set, it drops duplicates, such as a
        /// user listed as both moderator and viewer, or two long names that truncate to the same
        /// prefix.
        /// </summary>
        private static HashSet<string> sharedNameSet = new HashSet<string>(StringComparer.Ordinal);
        private static bool asyncUpdating;
        /// <summary>
        /// Set to true when the coroutine starts and cleared on every exit it reaches. If the
        /// coroutine is stopped while suspended, the flag stays true, and the next call treats this
        /// as an aborted run and clears both flags.
        /// </summary>
        private static bool asyncUpdateFailed;

        /// <summary>
        /// The service's base address: GAME_TWITCH_URL when set (a local stand-in answering both the
        /// channel and the chatters paths), otherwise the real one given.
        /// </summary>
        private static string ServiceAddress(string realAddress)
        {
            // When this environment variable holds a value, it replaces the base address. A
            // trailing slash is trimmed because callers append paths that already begin with one.
            string address = Environment.GetEnvironmentVariable("GAME_TWITCH_URL");
            return string.IsNullOrEmpty(address) ? realAddress : address.TrimEnd('/');
        }

        public static bool IsChannelValidAndExists(string twitchChannel)
        {
            // Sanitising happens before the empty check, so input that sanitises to nothing is
            // refused without a request.
            twitchChannel = Utilities.Sanitise(twitchChannel, Utilities.StringSanitiseOptions.Default | Utilities.StringSanitiseOptions.Lowercase);
            if (string.IsNullOrEmpty(twitchChannel))
                return false;

            if (validChannelCache.Contains(twitchChannel)) return true;
            if (invalidChannelCache.Contains(twitchChannel)) return false;

            string url = string.Format("{0}/kraken/channels/{1}", ServiceAddress("https://api.twitch.tv"), twitchChannel);
            string json = string.Empty;

            // Both assignments change static, process-wide settings for every later WebRequest,
            // not just this call. The callback accepts a certificate only when no SSL policy error
            // was reported.
            WebRequest.DefaultWebProxy = null;
            ServicePointManager.ServerCertificateValidationCallback = delegate (object a, System.Security.Cryptography.X509Certificates.X509Certificate b, System.Security.Cryptography.X509Certificates.X509Chain c, SslPolicyErrors d)
            { return d == SslPolicyErrors.None; };

            // Any failure, such as a timeout or an HTTP error status that WebClient raises,
            // becomes an empty body. The method then returns false without caching anything, so
            // the channel is asked about again on the next call.
            try
            {
                using (WebClient client = new WebClient())
                {
                    using (Stream stream = client.OpenRead(url))
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            json = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception)
            {
                json = string.Empty;
            }

            if (string.IsNullOrEmpty(json))
                return false;

            // A body that begins with an error object marks the channel as missing and is cached
            // as invalid. Any other non-empty body counts as an existing channel.
            bool returnValue = !json.StartsWith("{\"error\"");
            if (returnValue)
            {
                validChannelCache.Add(twitchChannel);
                return returnValue;
            }
            invalidChannelCache.Add(twitchChannel);
            return returnValue;
        }

        /// <summary>
        /// Meant to run under StartCoroutine. It reports nothing directly, and its result is read
        /// back later through GetChatUsers once cachedNames has been replaced.
        /// </summary>
        public static System.Collections.IEnumerator UpdateChatUsersAsync(string twitchChannel, bool filterOutNamesWithBadWords = true, int maximumLength = 11)
        {
            // Invalid parameter.
            if (string.IsNullOrEmpty(twitchChannel))
                yield break;

            // If an async update failed we must reset. It could have been aborted half-way through!
            if (asyncUpdateFailed)
            {
                asyncUpdating = false;
                asyncUpdateFailed = false;
            }

            // We are already processing.
            if (asyncUpdating)
                yield break;

            // Don't call this too often. It could cause issues with the Twitch API.
            if (lastCheck > Time.unscaledTime)
                yield break;

            asyncUpdating = true;
            // Marking the run as failed up front lets the next call detect and reset a run that
            // was stopped before reaching any exit that clears the flag.
            asyncUpdateFailed = true; // Set to false if we succeed.

            twitchChannel = Utilities.Sanitise(twitchChannel, Utilities.StringSanitiseOptions.Default | Utilities.StringSanitiseOptions.Lowercase);
            string url = string.Format("{0}/group/user/{1}/chatters", ServiceAddress("https://tmi.twitch.tv"), twitchChannel);
            string JSON = string.Empty;

            WebRequest.DefaultWebProxy = null;
            ServicePointManager.ServerCertificateValidationCallback = delegate (object a, System.Security.Cryptography.X509Certificates.X509Certificate b, System.Security.Cryptography.X509Certificates.X509Chain c, SslPolicyErrors d)
            { return d == SslPolicyErrors.None; };

            using (WebClient web = new WebClient())
            {
                bool completed = false;
                Stream webStream = null;

                // The handler only sets captured locals, which the loop below polls between
                // frames. A cancelled or failed request leaves webStream null, which leads to the
                // empty-body exit further down.
                OpenReadCompletedEventHandler handler = (sender, e) =>
                {
                    completed = true;
                    if (e.Error == null && !e.Cancelled)
                        webStream = e.Result;
                };

                web.OpenReadCompleted += handler;
                try
                {
                    web.OpenReadAsync(new Uri(url));
                }
                catch
                {
                    // If starting the request throws, the handler is detached and both flags are
                    // cleared. lastCheck is untouched, so a later call can retry at once.
                    web.OpenReadCompleted -= handler;
                    asyncUpdating = false;
                    asyncUpdateFailed = false;
                    yield break;
                }

                // Yielding null resumes this loop on the next frame. There is no timeout here, so
                // the wait lasts until WebClient raises the completion event.
                while (!completed)
                    yield return null;

                web.OpenReadCompleted -= handler;

                try
                {
                    if (webStream != null)
                    {
                        using (webStream)
                        using (StreamReader reader = new StreamReader(webStream))
                            JSON = reader.ReadToEnd();
                    }
                }
                catch
                {
                    asyncUpdating = false;
                    asyncUpdateFailed = false;
                    yield break;
                }
            }

            if (!string.IsNullOrEmpty(JSON))
            {
                sharedNameSet.Clear();
                bool processingNames = false;
                using (StringReader sr = new StringReader(JSON))
                {
                    string serBuffer;
                    while ((serBuffer = sr.ReadLine()) != null)
                    {
                        if (!processingNames)
                        {
                            // The parser expects pretty-printed JSON with one name per line. A
                            // line opening the viewers or moderators array starts name mode, a
                            // line holding ] ends it, and each line in between becomes a name once
                            // quotes and commas are removed. An array written on one line, like an
                            // empty one, contains ] and is skipped, and other arrays are ignored.
                            if ((serBuffer.Contains("\"viewers\": [") || serBuffer.Contains("\"moderators\": [")) && !serBuffer.Contains("]"))
                                processingNames = true;
                        }
                        else if (processingNames && serBuffer.Contains("]"))
                        {
                            processingNames = false;
                        }
                        else
                        {
                            string username = serBuffer.Replace("\"", "").Replace(",", "").Trim();
                            bool vulgarity = Utilities.IsVulgar(username);
                            if (!string.IsNullOrEmpty(username) && !vulgarity)
                            {
                                // Names longer than maximumLength are cut to that many characters
                                // plus a dot. With the default of 11, a 15-character name becomes
                                // its first 11 characters followed by '.', for 12 characters in
                                // all.
                                if (username.Length > maximumLength)
                                    sharedNameSet.Add(username.Substring(0, maximumLength) + ".");
                                else
                                    sharedNameSet.Add(username);
                            }
                        }
                        // The coroutine yields after every line, including non-name lines, so a
                        // 3000-line body takes at least 3000 frames to parse.
                        yield return null;
                    }
                }
            }
            else
            {
                // An empty body leaves cachedNames and lastCheck unchanged, so the previous list
                // stays and the next call may try again at once.
                asyncUpdating = false;
                asyncUpdateFailed = false;
                yield break;
            }

            // cachedNames is replaced only here, after parsing has finished. The new deadline both
            // stops further coroutine runs and lets GetChatUsers answer from the cache until it
            // passes.
            channelCacheName = twitchChannel;
            lastCheck = Time.unscaledTime + 30f; // has to be 30 or more to avoid Twitch blacklisting
            cachedNames.Clear();
            cachedNames.AddRange(sharedNameSet);
            asyncUpdating = false;
            asyncUpdateFailed = false;
        }

        /// <summary>
        /// Blocks the calling thread for the whole request when the cache cannot answer. Returns
        /// true with the names copied into usernames, or false with usernames left empty when no
        /// body could be read.
        /// </summary>
        public static bool GetChatUsers(string twitchChannel, List<string> usernames, bool filterOutNamesWithBadWords = true, int maximumLength = 11)
        {
            if (usernames == null)
                throw new Exception("Username list cannot be null.");
            if (string.IsNullOrEmpty(twitchChannel))
                throw new Exception("Twitch channel must not be empty or null.");

            // The list is cleared before any check, so on a false return the caller's list is
            // empty rather than holding old names.
            usernames.Clear();

            twitchChannel = Utilities.Sanitise(twitchChannel, Utilities.StringSanitiseOptions.Default | Utilities.StringSanitiseOptions.Lowercase);
            // The cache answers only for the same sanitised channel with a non-empty list. An
            // empty list, such as a quiet chat, forces a fresh request even before the deadline.
            if (twitchChannel == channelCacheName && cachedNames.Count != 0)
                if (asyncUpdating || CacheOnlyMode || lastCheck > Time.unscaledTime)
                {
                    usernames.AddRange(cachedNames);
                    return true;
                }

            string url = string.Format("{0}/group/user/{1}/chatters", ServiceAddress("https://tmi.twitch.tv"), twitchChannel);
            string json = string.Empty;

            WebRequest.DefaultWebProxy = null;
            ServicePointManager.ServerCertificateValidationCallback = delegate (object a, System.Security.Cryptography.X509Certificates.X509Certificate b, System.Security.Cryptography.X509Certificates.X509Chain c, SslPolicyErrors d)
            { return d == SslPolicyErrors.None; };

            try
            {
                using (WebClient client = new WebClient())
                {
                    using (Stream stream = client.OpenRead(url))
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            json = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch
            {
                json = string.Empty;
            }

            if (!string.IsNullOrEmpty(json))
            {
                sharedNameSet.Clear();
                bool processingNames = false;
                using (StringReader sr = new StringReader(json))
                {
                    string buffer;

                    while ((buffer = sr.ReadLine()) != null)
                    {
                        if (!processingNames)
                        {
                            if (buffer.Contains("\"viewers\": [") || buffer.Contains("\"moderators\": ["))
                                if (!buffer.Contains("]"))
                                    processingNames = true;
                        }
                        else if (processingNames && buffer.Contains("]"))
                        {
                            processingNames = false;
                        }
                        else
                        {
                            string username = buffer.Replace("\"", "").Replace(",", "").Trim();

                            bool vulgarity = Utilities.IsVulgar(username);
                            if (!string.IsNullOrEmpty(username))
                                if (!vulgarity)
                                {
                                    if (username.Length > maximumLength)
                                        sharedNameSet.Add(username.Substring(0, maximumLength) + ".");
                                    else
                                        sharedNameSet.Add(username);
                                }
                        }
                    }
                }
            }
            else
            {
                return false;
            }

            channelCacheName = twitchChannel;
            // This blocking path pushes the next allowed fetch 60 seconds ahead, twice the
            // coroutine's interval.
            lastCheck = Time.unscaledTime + 60f; // has to be 30 or more to avoid Twitch blacklisting
            cachedNames.Clear();
            cachedNames.AddRange(sharedNameSet);
            usernames.Clear();
            usernames.AddRange(cachedNames);
            return true;
        }
    }
}
