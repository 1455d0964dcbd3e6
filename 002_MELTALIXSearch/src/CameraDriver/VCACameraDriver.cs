/*
 * Talks to a camera's VCA HTTP interface using blocking HttpClient calls. GetVCAPackageData probes
 * capability, functions and camera profile in that order. It fills one VCAPackageData, which
 * VCAPackage then reduces to a feature set. GetVCAObjectMeta fetches object metadata for a time
 * window, first turning an optional pair token into an access token through LibvcaWrapper, and
 * GetVCAPairToken fetches such a pair token. The three methods that create an HttpClient each set
 * it up the same way: Basic and Digest credentials, TLS 1.2 and a no-cache header. HTTP failures
 * are caught and written to Trace, which leaves defaults or empty strings as results.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http;
using MELTALIX.Enhancer.DllLoader;
using MELTALIX.Search;
using MELTALIX.Search.Query;
using MELTALIX.Search.QueryMessage;

namespace MELTALIX.Search.CameraDriver
{
    public class VCACameraDriver
    {
        /// <summary>
        /// Appends every character and then calls MakeReadOnly, so any later attempt to modify the
        /// returned SecureString throws.
        /// </summary>
        public static System.Security.SecureString ConvertToSecureString(string input)
        {
            var secureString = new System.Security.SecureString();
            foreach (char c in input)
            {
                secureString.AppendChar(c);
            }
            secureString.MakeReadOnly();
            return secureString;
        }

        /// <summary>
        /// Reads the seventh and eighth characters of the GUID's default string form as one hex
        /// number and subtracts one. For a GUID beginning "00000003-", the substring "03" parses to
        /// 3 and the method returns 2. A parse failure leaves result at 0 through TryParse, and so
        /// does a parsed zero.
        /// </summary>
        public static uint RetrieveChannelNumber(Guid cameraGuid)
        {
            uint result;
            uint.TryParse(cameraGuid.ToString().Substring(6, 2), NumberStyles.HexNumber, null, out result);
            // Guards the decrement, because subtracting one from a uint 0 would wrap it to
            // 4294967295.
            if (result > 0)
            {
                result--;
            }
            else
            {
                result = 0u;
            }
            return result;
        }

        public static VCAPackageData GetVCAPackageData(string baseUrl, string username, System.Security.SecureString password)
        {
            // These defaults remain when a probe fails: Invalid capability, no functions and a
            // single channel. Features is recomputed at the end in any case.
            VCAPackageData vcaPackageData = new VCAPackageData
            {
                Capability = VCAPackage.Capability.Invalid,
                Functions = VCAPackage.Functions.None,
                Features = VCAPackage.Features.Invalid,
                Channel = VCAPackage.ChannelType.Single
            };
            Uri baseAddress = new Uri(baseUrl);
            // Registers both Basic and Digest for the base address so the handler can answer
            // whichever scheme the device challenges with.
            System.Net.CredentialCache credentialCache = new System.Net.CredentialCache
            {
                { baseAddress, "Basic", new System.Net.NetworkCredential(username, password) },
                { baseAddress, "Digest", new System.Net.NetworkCredential(username, password) }
            };
            System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler
            {
                Credentials = credentialCache,
                SslProtocols = System.Security.Authentication.SslProtocols.Tls12
            })
            {
                BaseAddress = baseAddress
            };
            httpClient.DefaultRequestHeaders.Add("Cache-Control", "no-cache");
            // Functions are fetched only when the capability probe returned a non-empty 200 body;
            // otherwise Functions stays None. The profile request runs either way.
            if (GetVCACapability(httpClient, baseUrl, vcaPackageData))
            {
                GetVCAFunctions(httpClient, baseUrl, vcaPackageData);
            }
            GetVCACameraProfile(httpClient, baseUrl, vcaPackageData);
            httpClient.Dispose();
            // Features derive from both probes, so this step must come after them. A failed
            // capability probe leaves Invalid, which CheckFeatures maps to Features.Invalid.
            vcaPackageData.Features = VCAPackage.CheckFeatures(vcaPackageData.Capability, vcaPackageData.Functions);
            return vcaPackageData;
        }

        /// <summary>
        /// Blocks on the request with .Result and returns true only for a 200 response with a
        /// non-empty body, after storing the parsed capability in data. Other statuses and thrown
        /// exceptions are logged and give false.
        /// </summary>
        private static bool GetVCACapability(System.Net.Http.HttpClient httpClient, string baseUrl, VCAPackageData data)
        {
            try
            {
                string requestUri = $"VCA/Capability";
                System.Net.Http.HttpResponseMessage result = httpClient.GetAsync(requestUri).Result;
                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The body task is read through .Result; reading Result again returns the same
                    // completed string.
                    System.Threading.Tasks.Task<string> task = result.Content.ReadAsStringAsync();
                    Trace.WriteLine("[DriverCommand] GET: " + baseUrl + "/VCA/Capability = " + task.Result);
                    if (!string.IsNullOrEmpty(task.Result))
                    {
                        data.Capability = VCAPackage.ParseVCACapabilityResponse(task.Result);
                        return true;
                    }
                }
                else
                {
                    Trace.WriteLine(string.Format("[DriverCommand] GET: {0}/VCA/Capability HttpStatusCode: {1}, Reason: {2}", baseUrl, result.StatusCode, result.ReasonPhrase));
                }
            }
            catch (Exception ex)
            {
                HttpExceptionHandler(ex, "[DriverCommand] GET: " + baseUrl + "/VCA/Capability");
            }
            return false;
        }

        /// <summary>
        /// Same pattern as GetVCACapability, but against VCA/Functions, storing the parsed flags in
        /// data.Functions.
        /// </summary>
        private static bool GetVCAFunctions(System.Net.Http.HttpClient httpClient, string baseUrl, VCAPackageData data)
        {
            try
            {
                string requestUri = $"VCA/Functions";
                System.Net.Http.HttpResponseMessage result = httpClient.GetAsync(requestUri).Result;
                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    System.Threading.Tasks.Task<string> task = result.Content.ReadAsStringAsync();
                    Trace.WriteLine("[DriverCommand] GET: " + baseUrl + "/VCA/Functions = " + task.Result);
                    if (!string.IsNullOrEmpty(task.Result))
                    {
                        data.Functions = VCAPackage.ParseVCAFunctionsResponse(task.Result);
                        return true;
                    }
                }
                else
                {
                    Trace.WriteLine(string.Format("[DriverCommand] GET: {0}/VCA/Functions HttpStatusCode: {1}, Reason: {2}", baseUrl, result.StatusCode, result.ReasonPhrase));
                }
            }
            catch (Exception ex)
            {
                HttpExceptionHandler(ex, "[DriverCommand] GET: " + baseUrl + "/VCA/Functions");
            }
            return false;
        }

        /// <summary>
        /// Same pattern against VCA/Camera/Profile, storing Single or Multi in data.Channel; on
        /// failure the caller's Single default stays.
        /// </summary>
        private static bool GetVCACameraProfile(System.Net.Http.HttpClient httpClient, string baseUrl, VCAPackageData data)
        {
            try
            {
                string requestUri = $"VCA/Camera/Profile";
                System.Net.Http.HttpResponseMessage result = httpClient.GetAsync(requestUri).Result;
                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    System.Threading.Tasks.Task<string> task = result.Content.ReadAsStringAsync();
                    Trace.WriteLine("[DriverCommand] GET: " + baseUrl + "/VCA/Camera/Profile = " + task.Result);
                    if (!string.IsNullOrEmpty(task.Result))
                    {
                        data.Channel = VCAPackage.ParseVCACameraProfileResponse(task.Result);
                        return true;
                    }
                }
                else
                {
                    Trace.WriteLine(string.Format("[DriverCommand] GET: {0}/VCA/Camera/Profile HttpStatusCode: {1}, Reason: {2}", baseUrl, result.StatusCode, result.ReasonPhrase));
                }
            }
            catch (Exception ex)
            {
                HttpExceptionHandler(ex, "[DriverCommand] GET: " + baseUrl + "/VCA/Camera/Profile");
            }
            return false;
        }

        /// <summary>
        /// Returns null or empty input as it is, and otherwise cuts it to maxLength characters plus
        /// "...". With maxLength 3, "abcdef" becomes "abc..." while "abc" is returned unchanged. A
        /// negative maxLength makes Substring throw for any non-empty input.
        /// </summary>
        public static string TruncateString(string input, int maxLength)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            if (input.Length <= maxLength)
            {
                return input;
            }
            return input.Substring(0, maxLength) + "...";
        }

        /// <summary>
        /// Returns the response body on a 200 response, and an empty string for any other status or
        /// an exception. The client is disposed in finally on every path.
        /// </summary>
        public static string GetVCAObjectMetaWithAccessToken(string baseUrl, string username, System.Security.SecureString password, DateTimeOffset startTime, DateTimeOffset endTime, string accessToken = "", VCAPackage.ChannelType channel = VCAPackage.ChannelType.Single, uint channelNumber = 0u)
        {
            string result = "";
            Uri baseAddress = new Uri(baseUrl);
            System.Net.CredentialCache credentialCache = new System.Net.CredentialCache
            {
                { baseAddress, "Basic", new System.Net.NetworkCredential(username, password) },
                { baseAddress, "Digest", new System.Net.NetworkCredential(username, password) }
            };
            System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler
            {
                Credentials = credentialCache,
                SslProtocols = System.Security.Authentication.SslProtocols.Tls12
            })
            {
                BaseAddress = baseAddress
            };
            httpClient.DefaultRequestHeaders.Add("Cache-Control", "no-cache");
            try
            {
                // A Multi device addresses a channel with a "/c" segment: Multi with channelNumber
                // 2 gives "VCA/c2/Data/DB/ObjectMeta?...", while Single ignores channelNumber.
                string channelPath = (channel == VCAPackage.ChannelType.Single) ? "" : $"/c{channelNumber}";
                // Both URIs carry the time window as Unix seconds. The credential route uses
                // ObjectMeta with Info=62, while the token route uses ObjMeta with the token as a
                // query parameter.
                string requestUri = $"VCA{channelPath}/Data/DB/ObjectMeta?StartTime={startTime.ToUnixTimeSeconds()}&EndTime={endTime.ToUnixTimeSeconds()}&Info=62";
                string requestTokenUri = $"VCA{channelPath}/Data/DB/ObjMeta?accessToken={accessToken}&StartTime={startTime.ToUnixTimeSeconds()}&EndTime={endTime.ToUnixTimeSeconds()}";
                string requestUriOrToken = string.IsNullOrEmpty(accessToken) ? requestUri : requestTokenUri;
                // Masks the token in log output. The empty check must come first, because
                // String.Replace throws on an empty search string.
                string loggedUri = string.IsNullOrEmpty(accessToken) ? requestUri : requestTokenUri.Replace(accessToken, "***");
                Trace.WriteLine($"Send {baseAddress}{loggedUri}");
                System.Net.Http.HttpResponseMessage response = httpClient.GetAsync(requestUriOrToken).Result;
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    result = response.Content.ReadAsStringAsync().Result;
                    // Logs at most the first 512 characters of the body plus "...", which keeps
                    // trace lines bounded.
                    Trace.WriteLine("[DriverCommand] GET: " + baseUrl + "/" + loggedUri + " = " + TruncateString(result, 512));
                }
                else
                {
                    Trace.WriteLine(string.Format("HttpStatusCode: {0}, Reason: {1}", response.StatusCode, response.ReasonPhrase));
                }
            }
            catch (Exception ex)
            {
                HttpExceptionHandler(ex, string.Empty);
            }
            finally
            {
                httpClient.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Turns a non-empty pairToken into an access token through LibvcaWrapper and then
        /// delegates. If generation throws, the error is logged and accessToken stays empty, so the
        /// request uses the credential-only ObjectMeta URI.
        /// </summary>
        public static string GetVCAObjectMeta(string baseUrl, string username, System.Security.SecureString password, DateTimeOffset startTime, DateTimeOffset endTime, string pairToken = "", VCAPackage.ChannelType channel = VCAPackage.ChannelType.Single, uint channelIndex = 0)
        {
            string accessToken = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(pairToken))
                {
                    // The using block disposes the wrapper as soon as the token has been
                    // generated.
                    using (LibvcaWrapper libvcaWrapper = new LibvcaWrapper())
                        accessToken = libvcaWrapper.GenAccessToken(pairToken, 0L);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("GenAccessToken Exception: {0}", ex.Message));
            }
            return GetVCAObjectMetaWithAccessToken(baseUrl, username, password, startTime, endTime, accessToken, channel, channelIndex);
        }

        /// <summary>
        /// Requests a token for the /Data/DB/ObjMeta resource. Returns the body as received, or an
        /// empty string on a non-200 status or exception. Only whether a token arrived is logged,
        /// never its text.
        /// </summary>
        public static string GetVCAPairToken(string baseUrl, string username, System.Security.SecureString password)
        {
            string result = "";
            Uri baseAddress = new Uri(baseUrl);
            System.Net.CredentialCache credentialCache = new System.Net.CredentialCache
            {
                { baseAddress, "Basic", new System.Net.NetworkCredential(username, password) },
                { baseAddress, "Digest", new System.Net.NetworkCredential(username, password) }
            };
            System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler
            {
                Credentials = credentialCache,
                SslProtocols = System.Security.Authentication.SslProtocols.Tls12
            })
            {
                BaseAddress = baseAddress
            };
            httpClient.DefaultRequestHeaders.Add("Cache-Control", "no-cache");
            try
            {
                string requestUri = $"VCA/Secure/Token?method=GET&resource=/Data/DB/ObjMeta&client=Milestone";
                Trace.WriteLine($"Send {baseAddress}{requestUri}");
                System.Net.Http.HttpResponseMessage response = httpClient.GetAsync(requestUri).Result;
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    result = response.Content.ReadAsStringAsync().Result;
                    Trace.WriteLine("[DriverCommand] GET: " + baseUrl + "/VCA/Secure/Token = " + (string.IsNullOrEmpty(result) ? "(empty)" : "(token received)"));
                }
                else
                {
                    Trace.WriteLine(string.Format("HttpStatusCode: {0}, Reason: {1}", response.StatusCode, response.ReasonPhrase));
                }
            }
            catch (Exception ex)
            {
                HttpExceptionHandler(ex, string.Empty);
            }
            finally
            {
                httpClient.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Type tests run from specific to general, ending in a generic fallback. Failures raised
        /// inside tasks and surfaced through .Result arrive wrapped as AggregateException. With
        /// info "GET: x" and an HttpRequestException "boom", it logs "GET: x HttpRequestException:
        /// boom"; empty info drops the leading space.
        /// </summary>
        private static void HttpExceptionHandler(Exception ex, string info)
        {
            string type;
            if (ex is System.Net.Http.HttpRequestException)
            {
                type = "HttpRequestException";
            }
            else if (ex is AggregateException)
            {
                type = "AggregateException";
            }
            else if (ex is System.Net.WebException)
            {
                type = "WebException";
            }
            else
            {
                type = "Exception";
            }
            Trace.WriteLine(info + (string.IsNullOrEmpty(info) ? "" : " ") + type + ": " + ex.Message);
        }
    }
}
