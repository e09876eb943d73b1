/*
 * Extends WebClient to send JSON REST requests and multipart uploads. Each call runs on a
 * background task that blocks on the begin and end calls and returns the response stream paired
 * with its character encoding. Requests use Basic authentication from UserName and Password until
 * a response carries cookies; from then on they send those cookies instead. Setting either
 * credential drops the cookies. An error becomes FailedWithErrorMessages when its body yields
 * messages, NotAuthenticated for 401 or 403, and InfrastructureFailed otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace dotNETApiForJiraLib.Atlassian
{
    internal class Client : WebClient
    {
        public enum Method
        {
            DELETE,
            GET,
            POST,
            PUT
        }

        /// <summary>
        /// objCookieData must be exactly a CookieData. Because that type is private, the value can
        /// only have come from some Client's AuthenticatedData, which lets a new client reuse a
        /// session.
        /// </summary>
        public Client(object objCookieData) : base()
        {
            if ((objCookieData == null) || (typeof(CookieData) != objCookieData.GetType()))
            {
                throw new ArgumentException("objCookieData");
            }
            _cookieData = (CookieData)objCookieData;
        }

        public Client()
        {
        }

        /// <summary>
        /// Typed as object so that CookieData stays hidden. It reads null until a response with
        /// cookies arrives, and the setter accepts only a non-null CookieData.
        /// </summary>
        public object AuthenticatedData
        {
            get { return _cookieData; }
            set
            {
                if ((value == null) || (typeof(CookieData) != value.GetType()))
                {
                    throw new ArgumentException("AuthenticatedData");
                }
                _cookieData = (CookieData)value;
            }
        }

        /// <summary>
        /// Write-only, and blank values throw. Clearing _cookieData sends the next request back to
        /// Basic authentication with the new value. Password works the same way.
        /// </summary>
        public string UserName
        {
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("UserName");
                }
                _userName = value;
                _cookieData = null;
            }
        }

        public string Password
        {
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Password");
                }
                _password = value;
                _cookieData = null;
            }
        }

        private const string cContentTypeHeaderKey = "Content-Type";
        private const string cApplicationJsonContentType = "application/json";

        /// <summary>
        /// Keeps only the name and value of each response cookie, so Start has to re-add them for
        /// each request URL. A null response gives an empty set, which GetReadStream discards.
        /// </summary>
        private class CookieData
        {
            private List<KeyValuePair<string, string>> _values = new List<KeyValuePair<string, string>>();

            public CookieData(HttpWebResponse resp)
            {
                if (resp != null)
                {
                    foreach (System.Net.Cookie c in resp.Cookies)
                    {
                        _values.Add(new KeyValuePair<string, string>(c.Name, c.Value));
                    }
                }
            }

            public IEnumerable<KeyValuePair<string, string>> Values
            {
                get { return _values; }
            }
        }

        private CookieData _cookieData = null;
        private String _userName = String.Empty;
        private String _password = String.Empty;

        /// <summary>
        /// requestBody must be non-null and is sent as UTF-8. An empty string still makes Start
        /// open the request stream and write zero bytes, because Start checks only for null. Errors
        /// surface when the returned task is waited on.
        /// </summary>
        public System.Threading.Tasks.Task<KeyValuePair<Encoding, Stream>> Execute(Method method, Uri url, String requestBody)
        {
            if (url == null)
            {
                throw new ArgumentException("url");
            }
            if (requestBody == null)
            {
                throw new ArgumentException("requestBody");
            }
            return System.Threading.Tasks.Task<KeyValuePair<Encoding, Stream>>
                                .Factory
                                .StartNew(() =>
                                {
                                    return GetReadStream(method, url, Encoding.UTF8, requestBody);
                                });
        }

        /// <summary>
        /// Passing null for both the encoding and the body makes Start skip both write branches.
        /// </summary>
        public System.Threading.Tasks.Task<KeyValuePair<Encoding, Stream>> Execute(Method method, Uri url)
        {
            if (url == null)
            {
                throw new ArgumentException("url");
            }
            return System.Threading.Tasks.Task<KeyValuePair<Encoding, Stream>>
                                .Factory
                                .StartNew(() =>
                                {
                                    return GetReadStream(method, url, null, null);
                                });
        }

        /// <summary>
        /// All arguments are checked before the task starts, so bad input throws at once. Inside
        /// the task, the boundary chosen by CreateUploadBodyContent goes into Content-Type through
        /// opts, replacing the JSON default. requestBody stays null, so only Start's stream branch
        /// writes the body.
        /// </summary>
        public System.Threading.Tasks.Task<KeyValuePair<Encoding, Stream>> ExecuteUpload(Method method, Uri url,
                                                                                         Stream content,
                                                                                         string mimeType,
                                                                                         string fileName)
        {
            if (url == null)
            {
                throw new ArgumentException("url");
            }
            if (content == null)
            {
                throw new ArgumentException("content");
            }
            if (String.IsNullOrWhiteSpace(mimeType))
            {
                throw new ArgumentException("mimeType");
            }
            if (String.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("fileName");
            }
            return System.Threading.Tasks.Task<KeyValuePair<Encoding, Stream>>
                                .Factory
                                .StartNew(() =>
                                {
                                    string boundary;
                                    var streamForUpload = CreateUploadBodyContent(content, mimeType, fileName, out boundary);
                                    var opts = new Options();
                                    opts.Headers.Add(cContentTypeHeaderKey,
                                                     String.Format("multipart/form-data; boundary={0}",
                                                                   boundary));
                                    opts.Headers.Add("X-Atlassian-Token", "nocheck");
                                    return GetReadStream(method, url, null, null, streamForUpload, opts);
                                });
        }

        private KeyValuePair<Encoding, Stream> GetReadStream(Method method, Uri url, Encoding requestEncoding,
                                                             String requestBody, Stream streamBody = null,
                                                             Options opts = null)
        {
            try
            {
                WebRequest req = Start(method, url, requestEncoding, requestBody, streamBody, opts);
                // The callback does nothing. WaitOne is what blocks until the response is ready,
                // and EndGetResponse then returns it, or throws WebException for error statuses.
                var result = req.BeginGetResponse(EmptyAsyncCallback, null);
                result.AsyncWaitHandle.WaitOne();
                var resp = req.EndGetResponse(result);
                HttpWebResponse httpResp = resp as HttpWebResponse;

                if (httpResp != null && httpResp.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new NotAuthenticated();
                }

                // UTF-8 is used unless the response names a character set that GetEncoding knows.
                // An unknown name is ignored.
                Encoding en = Encoding.UTF8;
                if (httpResp != null && !String.IsNullOrWhiteSpace(httpResp.CharacterSet))
                {
                    try
                    {
                        en = System.Text.Encoding.GetEncoding(httpResp.CharacterSet);
                        // ReSharper disable EmptyGeneralCatchClause
                    }
                    catch
// ReSharper restore EmptyGeneralCatchClause
                    {
                    }
                }

                // Cookies are captured only while none are stored, so the first response with at
                // least one cookie fixes the session. Responses without cookies leave Basic
                // authentication in use.
                if (_cookieData == null)
                {
                    CookieData cookie = new CookieData(httpResp);
                    if (cookie.Values.Count() > 0)
                    {
                        _cookieData = cookie;
                    }
                }
                return new KeyValuePair<Encoding, Stream>(en, resp.GetResponseStream());
            }
            catch (WebException webex)
            {
                // Tried in order: read the body as JSON error data, map 401 or 403 to
                // NotAuthenticated, then wrap any other 4xx body as a single message. Everything
                // else, including 5xx and errors with no response, ends as InfrastructureFailed.
                var webResp = webex.Response as System.Net.HttpWebResponse;
                byte[] respBody = null;
                if (webResp != null)
                {
                    FailedWithErrorMessages ferror = null;
                    try
                    {
                        // The body is copied into memory once so that it can be read twice: as
                        // bytes in respBody for the fallback below, and, after rewinding, as a
                        // stream for the JSON parse.
                        var buffer = new MemoryStream();
                        webResp.GetResponseStream().CopyTo(buffer);
                        buffer.Position = 0;
                        respBody = new byte[buffer.Length];
                        buffer.Read(respBody, 0, respBody.Length);
                        buffer.Position = 0;

                        ferror = CreateFailedWithErrorMessagesExceptionFrom(webResp, buffer);
                        // A parse that finds no messages and no errors counts as no result, the
                        // same as a parse that throws, so the checks below still run.
                        if (ferror.Errors.Count() == 0 && ferror.Messages.Count() == 0)
                        {
                            ferror = null;
                        }
                        // ReSharper disable EmptyGeneralCatchClause
                    }
                    catch
// ReSharper restore EmptyGeneralCatchClause
                    {
                        ferror = null;
                    }
                    if (ferror != null)
                    {
                        throw ferror;
                    }
                }

                if (webResp != null)
                {
                    // This runs after the JSON attempt, so a 403 whose body yields messages is
                    // thrown as FailedWithErrorMessages, not NotAuthenticated.
                    if (webResp.StatusCode == System.Net.HttpStatusCode.Unauthorized ||
                        webResp.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        throw new NotAuthenticated();
                    }
                }

                // For example, a 404 with a plain text body reaches this point and is thrown with
                // that whole text as its single message. A 500 skips this and becomes
                // InfrastructureFailed.
                if (webResp != null && respBody != null &&
                    (int)webResp.StatusCode >= 400 && (int)webResp.StatusCode < 500)
                {
                    FailedWithErrorMessages fwem = null;
                    try
                    {
                        fwem = CreateFailedWithErrorMessagesExceptionFrom(webResp, respBody);
                        // ReSharper disable EmptyGeneralCatchClause
                    }
                    catch
// ReSharper restore EmptyGeneralCatchClause
                    {
                        fwem = null;
                    }
                    if (fwem != null)
                    {
                        throw fwem;
                    }
                }

                throw new InfrastructureFailed(webex);
            }
        }

        private void EmptyAsyncCallback(IAsyncResult result)
        {
        }


        private WebRequest Start(Method method, Uri url, Encoding requestEncoding, String requestBody,
                                 Stream streamBody = null,
                                 Options options = null)
        {
            WebRequest req = GetWebRequest(url);

            switch (method)
            {
                case Method.DELETE: req.Method = "DELETE"; break;
                case Method.GET: req.Method = "GET"; break;
                case Method.POST: req.Method = "POST"; break;
                case Method.PUT: req.Method = "PUT"; break;
                default: throw new ApplicationException("unmapped Method enumeration value");
            }

            var reqHttp = req as HttpWebRequest;
            // Stored cookies replace the Basic header entirely. They go into a fresh container
            // bound to this request's URL.
            if (_cookieData != null)
            {
                if (reqHttp != null)
                {
                    reqHttp.CookieContainer = new CookieContainer();
                    foreach (var cdElt in _cookieData.Values)
                    {
                        reqHttp.CookieContainer.Add(url, new System.Net.Cookie(cdElt.Key, cdElt.Value));
                    }
                }
            }
            else
            {
                req.Headers.Add("Authorization", String.Format("Basic {0}", FormBasicAuthHeaderValue()));
            }

            if (reqHttp != null)
            {
                // Content-Type and Accept are set through their properties. The loop below skips
                // both keys because HttpWebRequest rejects them in Headers.Add.
                if (options != null && options.Headers.ContainsKey(cContentTypeHeaderKey))
                {
                    reqHttp.ContentType = options.Headers[cContentTypeHeaderKey];
                }
                else
                {
                    reqHttp.ContentType = cApplicationJsonContentType;
                }

                reqHttp.Accept = cApplicationJsonContentType;

                if (options != null)
                {
                    foreach (var hkv in options.Headers)
                    {
                        if (hkv.Key != cContentTypeHeaderKey &&
                            hkv.Key != "Accept")
                        {
                            reqHttp.Headers.Add(hkv.Key, hkv.Value);
                        }
                    }
                }
            }

            // A string body is written only when an encoding is also given, and is sent before the
            // response is requested. The stream branch below runs only when requestBody is null,
            // so a string body wins if both are passed.
            if (reqHttp != null && requestEncoding != null && requestBody != null)
            {
                var result = reqHttp.BeginGetRequestStream(EmptyAsyncCallback, null);
                result.AsyncWaitHandle.WaitOne();
                var streamResult = reqHttp.EndGetRequestStream(result);
                byte[] buffer = requestEncoding.GetBytes(requestBody);
                streamResult.Write(buffer, 0, buffer.Length);
                streamResult.Close();
            }
            if (reqHttp != null && requestBody == null && streamBody != null)
            {
                var result = reqHttp.BeginGetRequestStream(EmptyAsyncCallback, null);
                result.AsyncWaitHandle.WaitOne();
                var streamResult = reqHttp.EndGetRequestStream(result);
                streamBody.CopyTo(streamResult);
                streamResult.Close();
            }

            return req;
        }

        /// <summary>
        /// Builds a one-part multipart/form-data body in memory: the boundary, a
        /// Content-Disposition with field name file and the file name, the Content-Type, a blank
        /// line, the bytes from the stream's current position to its end, and the closing boundary.
        /// The buffer is rewound so that Start copies it from the beginning.
        /// </summary>
        private Stream CreateUploadBodyContent(Stream stream, string mimeType, string fileName, out string boundary)
        {
            boundary = String.Format("---------------------------{0}", Guid.NewGuid());
            // Boundary lines inside the body carry two leading dashes that the header value does
            // not have.
            string strBondaryInContent = "--" + boundary;

            Encoding en = Encoding.UTF8;
            string endl = "\r\n";

            var buffer = new MemoryStream();
            WriteToStream(buffer, en, strBondaryInContent);
            WriteToStream(buffer, en, endl);
            WriteToStream(buffer, en, String.Format("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"",
                                                    fileName));
            WriteToStream(buffer, en, endl);
            WriteToStream(buffer, en, String.Format("Content-Type: {0}", mimeType));
            WriteToStream(buffer, en, endl);
            WriteToStream(buffer, en, endl);

            stream.CopyTo(buffer);

            WriteToStream(buffer, en, endl);
            WriteToStream(buffer, en, strBondaryInContent);
            WriteToStream(buffer, en, "--");
            WriteToStream(buffer, en, endl);

            buffer.Position = 0;
            return buffer;
        }

        private void WriteToStream(Stream stream, Encoding en, string content)
        {
            byte[] buffer = en.GetBytes(content);
            stream.Write(buffer, 0, buffer.Length);
        }

        private string FormBasicAuthHeaderValue()
        {
            string cred = String.Format("{0}:{1}", _userName, _password);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(cred));
        }

        /// <summary>
        /// Parses the body as JSON through JsonStreamToXml. Nodes under data/errorMessages and
        /// data/message become messages, and each child of data/errors becomes an error named by
        /// its element. An unknown charset throws here, which the caller treats as no result.
        /// </summary>
        private FailedWithErrorMessages CreateFailedWithErrorMessagesExceptionFrom(HttpWebResponse httpResp, Stream streamResp)
        {
            FailedWithErrorMessages result = new FailedWithErrorMessages();
            Encoding en = Encoding.UTF8;
            if (httpResp != null && !String.IsNullOrWhiteSpace(httpResp.CharacterSet))
            {
                en = System.Text.Encoding.GetEncoding(httpResp.CharacterSet);
            }
            XmlDocument doc = JsonStreamToXml.ConvertToXmlDocument(en, streamResp);
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("data/errorMessages"))
            {
                result.AddMessage(node.InnerText);
            }
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("data/message"))
            {
                result.AddMessage(node.InnerText);
            }
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("data/errors/*"))
            {
                result.AddError(node.Name, node.InnerText);
            }
            return result;
        }

        /// <summary>
        /// Wraps the whole body text as one message without parsing it.
        /// </summary>
        private FailedWithErrorMessages CreateFailedWithErrorMessagesExceptionFrom(HttpWebResponse httpResp, byte[] body)
        {
            FailedWithErrorMessages result = new FailedWithErrorMessages();
            Encoding en = Encoding.UTF8;
            if (httpResp != null && !String.IsNullOrWhiteSpace(httpResp.CharacterSet))
            {
                en = System.Text.Encoding.GetEncoding(httpResp.CharacterSet);
            }
            result.AddMessage(en.GetString(body));
            return result;
        }

        private class Options
        {
            private Dictionary<string, string> _headers = new Dictionary<string, string>();

            public Dictionary<string, string> Headers
            {
                get { return _headers; }
            }
        }
    }
}
