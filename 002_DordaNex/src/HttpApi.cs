using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;
using System.Web;
using System.Threading;

namespace DordaNex
{
    /// <summary>
    /// Class to implement http interactions to a Obnenex device
    /// </summary>
    public class HttpApi
    {
        /// <summary>
        /// Matches "&lt;" followed by the delimiter anywhere in a line, ignoring case. Nothing has
        /// to follow the name, so "&lt;ItemList" also starts a block for delimiter "Item".
        /// </summary>
        const string UNFORMATTED_BEGIN_PATTERN = @"(<{0})";
        /// <summary>
        /// The end pattern matches either a closing tag or a self-closing element, so a block ends
        /// at "&lt;/Name&gt;" or at "&lt;Name attr="x"/&gt;". With delimiter "Item" it becomes
        /// "(&lt;/Item&gt;)|((&lt;Item)([\w\d\s=\-:.""]+)(/&gt;))". The delimiter is inserted as
        /// regex text, so any regex metacharacters in it keep their regex meaning.
        /// </summary>
        const string UNFORMATTED_END_PATTERN = @"(</{0}>)|((<{0})([\w\d\s=\-:.""]+)(/>))";
        
        /// <summary>
        /// In milliseconds, 30 seconds.
        /// </summary>
        const int HTTP_TIMEOUT = 30000;

        SendOrPostCallback onGetPostHTTPVarsCompletedDelegate;
        public event EventHandler<HTTPVarsEventArgs> GetPostHTTPVarsAsyncCompleted;
        /// <summary>
        /// Delegate definition to provide asynchronous get operations.
        /// </summary>
        private delegate void GetHTTPVarsHandler(string varName, string uriFormatter, IHttpRequestParameters requestParams, AsyncOperation asyncOp, bool useCapabilities);
        private delegate void PostHTTPVarsHandler(string varName, string uriFormatter, string PostContent, IHttpRequestParameters requestParams, AsyncOperation asyncOp, bool filePost);

        /// <summary>
        /// Dictionary of active asynchronous operations. The keys are asynchronous operation
        /// tokens - unique values for each task -  and the values are AsyncOperation instances.
        /// An application may have more than one asynchoronous task operating at any one time.
        /// A task, and its associated AsyncOperation, can be cancelled through the CancelAsync method.
        /// </summary>
        HybridDictionary m_userStateToLifetime = new HybridDictionary();

        /// <summary>
        /// Logger interface for the system
        /// </summary>
        IArcsLogging m_log;

        /// <summary>
        /// Default construtor for the class
        /// </summary>
        public HttpApi()
            : this(null)
        {
        }

        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="log">Logger for the system</param>
        public HttpApi(IArcsLogging log)
        {
            m_log = log;
            // Created once and reused for every completion post.
            onGetPostHTTPVarsCompletedDelegate = new SendOrPostCallback(GetHTTPVarsCompletedCallback);
        }

        /// <summary>
        /// The certificate check is registered once for the process, not again by each request.
        /// </summary>
        static HttpApi()
        {
            // The callback is process-wide and added with +=, so it also applies to HTTPS requests
            // made outside this class. The static constructor runs once, so it is added only once.
            ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
        }

        public static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            // Accepts a server certificate only when name, chain and availability checks all
            // passed.
            return policyErrors == SslPolicyErrors.None;
        }


        #region Public methods

        /// <summary>
        /// Does an http GET request to a certain URI and returns the response as a list of lines.
        /// </summary>
        /// <param name="uri">Full http uri for requested service</param>
        /// <param name="username">Username for the HTTP connection</param>
        /// <param name="password">Password for the HTTP connection</param>
        /// <param name="Code">Return code of the HTTP request</param>
        /// <returns>Response of the http server on the GET request</returns>
        public List<string> ExecuteHTTPGetRequest(Uri uri, string username, string password, ref HttpStatusCode Code)
        {
            List<string> response = new List<string>();

            HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
            WebResponse webResponse = null;
            StreamReader reader = null;

            // Once authentication succeeds, later requests to the same URI send credentials
            // without waiting for a challenge.
            request.PreAuthenticate = true;
            // At most one redirect is followed automatically.
            request.MaximumAutomaticRedirections = 1;
            request.AllowAutoRedirect = true;
            // The connection is closed after each request instead of being reused.
            request.KeepAlive = false;
            request.Timeout = HTTP_TIMEOUT;
            request.Credentials = CredentialCacheProvider.CreateCredentialCache(uri, username, password);
            request.Method = "GET";
            try
            {
                webResponse = request.GetResponse();
                using (reader = new StreamReader(webResponse.GetResponseStream()))
                {
                    // ReadLine drops the line terminators. Every line, including blank ones, is
                    // kept for the caller.
                    while (!reader.EndOfStream)
                    {
                        response.Add(reader.ReadLine());
                    }
                    reader.Close();
                }
                HttpWebResponse httpResponse = (HttpWebResponse)webResponse;
                Code = httpResponse.StatusCode;
            }
            catch (Exception ex)
            {
                // The status code is copied only for an exception whose type is exactly
                // WebException and that carries a response. In every other case Code keeps the
                // value the caller passed in.
                if (ex.GetType() == typeof(WebException))
                {
                    WebException we = (WebException)ex;
                    WebResponse webResp = we.Response;
                    if (webResp != null)
                    {
                        // Assumes the error response is an HttpWebResponse, which holds for http
                        // and https URIs.
                        HttpWebResponse responseHttp = (HttpWebResponse)webResp;
                        Code = responseHttp.StatusCode;
                    }
                }
                throw ex;
            }
            finally
            {
                // The response is closed on both the success and the exception path.
                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }
            return response;
        }
        /// <summary>
        /// Returns a dictionary of key-value pairs from the Obnenex toolplus tcctrl.cgi response.
        /// </summary>
        /// <param name="varName">Name of the comma separated list of variables to retrieve from the device</param>
        /// <param name="uriFormatter">URI pattern for the given http request</param>
        /// <param name="requestParams">HTTP parameters given in an object for the HTTP request</param>
        /// <param name="Error">The code returned by the http transaction</param>
        /// <returns></returns>
        public Dictionary<string, string> GetHTTPVars(string varName, string uriFormatter, IHttpRequestParameters requestParams, ref HttpStatusCode Error, bool getCapabilities = false)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            
            Uri uri = new Uri(String.Format(uriFormatter, requestParams.IPAddress, varName));
            List<string> response = ExecuteHTTPGetRequest(uri, requestParams.UserName, requestParams.Password, ref Error);
            if (getCapabilities)
            {
                // Capabilities lines are split at the first space, config lines at the first '='.
                // With a space split, "key  val" yields the value " val".
                response.ForEach(delegate(string x)
                {
                    string line = x.Trim();
                    if (!line.Equals(""))
                    {
                        KeyValuePair<string, string> keyValue = MakeKeyPairVars(line, ' ');
                        // Dictionary.Add throws on a duplicate key, so a response that repeats a
                        // name fails the whole call.
                        keyValues.Add(keyValue.Key, keyValue.Value);
                    }
                });
            }
            else
            {
                response.ForEach(delegate(string x)
                {
                    string line = x.Trim();
                    if (!line.Equals(""))
                    {
                        KeyValuePair<string, string> keyValue = MakeKeyPairVars(line, '=');
                        keyValues.Add(keyValue.Key, keyValue.Value);
                    }
                });
            }
            return keyValues;
        }


        /// <summary>
        ///     Gets http variables from Obnenex devices in an asynchronous way
        /// </summary>
        /// <param name="varName">Name of the comma separated list of variables to retrieve from the device</param>
        /// <param name="uriFormatter">URI pattern for the given http request</param>
        /// <param name="requestParams">Object containing the http Request parameters</param>
        /// <param name="taskID">Object uniquely identifing this task</param>
        /// <param name="useCapabilities">Signals it should use the Capabilities or Config CGI</param>
        public void GetHTTPVarsAsync(string varName, string uriFormatter, IHttpRequestParameters requestParams, object taskID, bool useCapabilities = false)
        {
            // Delegate.BeginInvoke runs the worker on a thread-pool thread and is supported only
            // on .NET Framework. CreateAsyncOperation is evaluated first, so a duplicate taskID
            // throws before anything is queued.
            GetHTTPVarsHandler workerDelegate = new GetHTTPVarsHandler(GetHTTPVarsWorker);
            // The delegate is passed as the state so the completion callback can call EndInvoke on
            // it.
            workerDelegate.BeginInvoke(varName, uriFormatter, requestParams, CreateAsyncOperation(taskID), useCapabilities,
                                    new AsyncCallback(GetHTTPVarsAsyncCallback), workerDelegate);
        }

        public string GetHTTPVar(string varName, string uriFormatter, string PostName, IHttpRequestParameters requestParams, ref HttpStatusCode StatusCode)
        {
            Dictionary<string, string> httpVars = GetHTTPVars(varName, uriFormatter, requestParams, ref StatusCode);
            // Parsing uses '=' lines. Null means the response had no key exactly equal to varName.
            if (httpVars.ContainsKey(varName))
            {
                return httpVars[varName];
            }
            return null;
        }

        public string GetHTTPPageXMLPart(string uri, string username, string password, string delimiter)
        {
            string page = string.Empty;
            string line = string.Empty;
            StringBuilder foundXmlContent = new StringBuilder();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            Uri uriX = new Uri(uri);

            request.PreAuthenticate = true;
            request.KeepAlive = false;
            request.Timeout = HTTP_TIMEOUT;
            request.MaximumAutomaticRedirections = 1;
            request.AllowAutoRedirect = true;
            request.Credentials = CredentialCacheProvider.CreateCredentialCache(uriX, username, password);
            request.Method = "GET";
            // This request is outside any try block, so a WebException reaches the caller directly
            // and no status code is reported.
            WebResponse response = request.GetResponse();

            string unformatedBeginPattern = String.Format(UNFORMATTED_BEGIN_PATTERN, delimiter);
            Regex beginRegex = new Regex(unformatedBeginPattern, RegexOptions.IgnoreCase);
            string unformatedEndPattern = String.Format(UNFORMATTED_END_PATTERN, delimiter);
            Regex endRegex = new Regex(unformatedEndPattern, RegexOptions.IgnoreCase);
            StreamReader sreader = new StreamReader(response.GetResponseStream());
            // line starts as an empty string, which never matches, so the first ReadLine always
            // runs. If no line matches, line ends as null and Append(null) adds nothing, so the
            // method returns an empty string.
            while (line != null && !DoesLineMatch(line, beginRegex))
            {
                line = sreader.ReadLine();
            }
            foundXmlContent.Append(line);
            // When the start line also matches the end pattern, as with a one-line or self-closing
            // element, this loop is skipped and only that line is returned. Lines are joined
            // without newlines.
            while (line != null && !DoesLineMatch(line, endRegex))
            {
                // If no end tag follows, reading goes on to the end of the stream and the trailing
                // null append adds nothing.
                line = sreader.ReadLine();
                foundXmlContent.Append(line);
            }
 
            page = foundXmlContent.ToString();
            sreader.Close();
            response.Close();

            return page;
        }

        /// <summary>
        /// Does an http POST request to a certain URI and returns the response as a list of lines.
        /// </summary>
        /// <param name="uri">Full http uri for requested service</param>
        /// <param name="username">Username for the HTTP connection</param>
        /// <param name="password">Password for the HTTP connection</param>
        /// <param name="Code">Returns the HTTP return code of the posting operation</param>
        /// <returns>Response of the http server on the POST request</returns>
        public List<string> ExecuteHTTPPostRequest(Uri uri, string PostContent, string username, string password, ref HttpStatusCode Code)
        {
            List<string> response = new List<string>();

            HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
            WebResponse webResponse = null;
            StreamReader reader = null;

            request.PreAuthenticate = true;
            request.KeepAlive = false;
            request.Timeout = HTTP_TIMEOUT;
            request.MaximumAutomaticRedirections = 1;
            request.AllowAutoRedirect = true;
            request.Credentials = CredentialCacheProvider.CreateCredentialCache(uri, username, password);
            request.Method = "POST";
            try
            {
                // ASCIIEncoding turns non-ASCII characters into '?', so PostContent must already
                // be URL-encoded.
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] postdata = encoding.GetBytes(PostContent);
                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must equal the number of bytes written to the request stream.
                request.ContentLength = postdata.Length;
                using (Stream newStream = request.GetRequestStream())
                {
                    newStream.Write(postdata, 0, postdata.Length);
                    newStream.Close();
                }

                webResponse = request.GetResponse();
                using (reader = new StreamReader(webResponse.GetResponseStream()))
                {
                    while (!reader.EndOfStream)
                    {
                        response.Add(reader.ReadLine());
                    }
                    reader.Close();
                }
                HttpWebResponse httpResponse = (HttpWebResponse)webResponse;
                Code = httpResponse.StatusCode;
            }
            catch (WebException wex)
            {
                if (wex.GetType() == typeof(WebException))
                {
                    WebResponse webResp = wex.Response;
                    if (webResp != null)
                    {
                        HttpWebResponse responseHttp = (HttpWebResponse)webResp;
                        Code = responseHttp.StatusCode;
                    }
                }
                 
                throw wex;
            }
            finally
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }
            return response;
        }

        /// <summary>
        /// Does an http POST request to a certain URI to upload an OEM Firmare and returns the response as a list of lines.
        /// </summary>
        /// <param name="uri">Full http uri for requested service</param>
        /// <param name="FileToPost">File containing the firmware to upload</param>
        /// <param name="username">Username for the HTTP connection</param>
        /// <param name="password">Password for the HTTP connection</param>
        /// <param name="Code">Returns the HTTP return code of the posting operation</param>
        /// <returns>Response of the http server on the POST request</returns>
        public List<string> ExecuteHTTPPostRequestOEMFirmware(Uri uri, string FileToPost, string username, string password, ref HttpStatusCode Code)
        {
            List<string> response = new List<string>();

            HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
            WebResponse webResponse = null;
            StreamReader reader = null;

            // The boundary is a dash prefix plus the current ticks in hex. It must not appear
            // inside the uploaded file bytes.
            var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");

            request.PreAuthenticate = true;
            // No ContentLength is set, so the whole body is buffered in memory and its length is
            // computed before sending.
            request.AllowWriteStreamBuffering = true;
            request.KeepAlive = false;
            // 300000 ms, much longer than HTTP_TIMEOUT, to allow for a large upload.
            request.Timeout = 300000; //5 Minutes of time
            request.MaximumAutomaticRedirections = 1;
            request.AllowAutoRedirect = true;
            request.Credentials = CredentialCacheProvider.CreateCredentialCache(uri, username, password);

            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Method = "POST";
            try
            {
                // A missing file throws here before any request is sent. It is not a WebException,
                // so it is not caught below.
                using (FileStream fileStream = new FileStream(FileToPost, FileMode.Open, FileAccess.Read))
                {
                    using(Stream requestStream = request.GetRequestStream())
                    {
                        var length = fileStream.Length;

                        // Body order: file part header, file bytes, CRLF, second form field, then
                        // the closing "--boundary--" line.
                        var headerBytes = this.BuildFirstPartFile(boundary);
                        requestStream.Write(headerBytes, 0, headerBytes.Length);


                        var buffer = new byte[2048];
                        int bytesRead;

                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            requestStream.Write(buffer, 0, bytesRead);
                        }
                        // The CRLF ends the file data before the next boundary line starts.
                        var boundaryBytes2 = System.Text.Encoding.UTF8.GetBytes("\r\n");


                        requestStream.Write(boundaryBytes2, 0, boundaryBytes2.Length);

                        var secondPartBytes = this.BuildSecondPartFile(boundary);
                        requestStream.Write(secondPartBytes, 0, secondPartBytes.Length);

                        // The trailing "--" after the boundary marks the end of the multipart
                        // body.
                        var trailer = System.Text.Encoding.UTF8.GetBytes(string.Format("--{0}--\r\n", boundary));
                        requestStream.Write(trailer, 0, trailer.Length);
                        requestStream.Close();
                    }
                    
                }
                // The request is sent only after the request stream is closed.
                webResponse = request.GetResponse();

                using (reader = new StreamReader(webResponse.GetResponseStream()))
                {
                    while (!reader.EndOfStream)
                    {
                        response.Add(reader.ReadLine());
                    }
                    reader.Close();
                }
                HttpWebResponse httpResponse = (HttpWebResponse)webResponse;
                Code = httpResponse.StatusCode;
            }
            catch (WebException wex)
            {
                if (wex.GetType() == typeof(WebException))
                {
                    WebResponse webResp = wex.Response;
                    if (webResp != null)
                    {
                        HttpWebResponse responseHttp = (HttpWebResponse)webResp;
                        Code = responseHttp.StatusCode;
                    }
                }

                throw wex;
            }
            finally
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }
            return response;
        }

        /// <summary>
        /// Used to build the first part of the file pass as an http POST operation.
        /// This part is necessary for converting the boundary for the file into the stream needed to pass to the 3545 device.
        /// </summary>
        /// <param name="boundary">The boundary that defines the file name</param>
        /// <returns></returns>
        public byte[] BuildFirstPartFile(string boundary)
        {
            // The file part is named "filename" and always carries the file name
            // "uImage_userland", whatever FileToPost is called.
            string formItem = string.Format("--{0}\r\n", boundary) + "Content-Disposition: form-data; name=\"filename\"; filename=\"uImage_userland\"\r\n" +
                "Content-Type: application/octet-stream\r\n\r\n";
            return System.Text.Encoding.UTF8.GetBytes(formItem);
        }

        /// <summary>
        /// Used to build the second part of the file pass as an http POST operation.
        /// This part is necessary for converting the boundary for the file into the stream needed to pass to the 3545 device.
        /// </summary>
        /// <param name="boundary">The boundary that defines the file name</param>
        /// <returns></returns>
        public byte[] BuildSecondPartFile(string boundary)
        {
            // A second form field "upgradefw" with the value "3" follows the file part.
            string secondPart = string.Format("--{0}\r\n", boundary) + "Content-Disposition: form-data; name=\"upgradefw\"\r\n\r\n3\r\n";
            return System.Text.Encoding.UTF8.GetBytes(secondPart);
        }

        /// <summary>
        /// Returns a dictionary of key-value pairs from the Obnenex toolplus tcctrl.cgi response.
        /// </summary>
        /// <param name="varName">Name of the comma separated list of variables to retrieve from the device</param>
        /// <param name="uriFormatter">URI pattern for the given http request</param>
        /// <param name="PostContent">String containing the content to post in the Http request</param>
        /// <param name="requestParams">HTTP parameters given in an object for the HTTP request</param>
        /// <param name="Error">Contains the return code for the http transaction</param>
        /// <param name="usePostContentAsOEMFirmware">Flag indicating that the post will be a file.</param>
        /// <returns></returns>
        public Dictionary<string, string> PostHTTPVars(string varName, string uriFormatter, string PostContent, IHttpRequestParameters requestParams, ref HttpStatusCode Error, bool usePostContentAsOEMFirmware = false)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            Uri uri = new Uri(String.Format(uriFormatter, requestParams.IPAddress, varName));
            List<string> response;
            if (usePostContentAsOEMFirmware)
            {
                // In firmware mode PostContent holds a local file path, not form data.
                response = ExecuteHTTPPostRequestOEMFirmware(uri, PostContent, requestParams.UserName, requestParams.Password, ref Error);
            }
            else
            {
                response = ExecuteHTTPPostRequest(uri, PostContent, requestParams.UserName, requestParams.Password, ref Error);
            }
            response.ForEach(delegate(string x)
            {
                string line = x.Trim();
                if (!line.Equals(""))
                {
                    // POST responses are always parsed as '=' pairs.
                    KeyValuePair<string, string> keyValue = MakeKeyPairVars(line, '=');
                    keyValues.Add(keyValue.Key, keyValue.Value);
                }
            });
            return keyValues;
        }
        /// <summary>
        /// Posts to  Obnenex devices in an asynchronous way
        /// </summary>
        /// <param name="varName">Name of the comma separated list of variables to retrieve from the device</param>
        /// <param name="uriFormatter">URI pattern for the given http request</param>
        /// <param name="PostContent">String containing the content to post in the Http request</param>
        /// <param name="requestParams">Object containing the http Request parameters</param>
        /// <param name="taskID">Object uniquely identifing this task.</param>
        /// <param name="OEMFirmwarePost">Flag signaling that a file will be posted in this call.</param>
        public void PostHTTPVarsAsync(string varName, string uriFormatter, string PostContent, IHttpRequestParameters requestParams, object taskID, bool OEMFirmwarePost = false)
        {
            PostHTTPVarsHandler workerDelegate = new PostHTTPVarsHandler(PostHTTPVarsWorker);
            workerDelegate.BeginInvoke(varName, uriFormatter, PostContent, requestParams, CreateAsyncOperation(taskID), OEMFirmwarePost,
                                    new AsyncCallback(PostHTTPVarsAsyncCallback), workerDelegate);
        }
        public string PostHTTPVar(string varName, string uriFormatter, string PostContent, IHttpRequestParameters requestParams, ref HttpStatusCode StatusCode)
        {
            Dictionary<string, string> httpVars = PostHTTPVars(varName, uriFormatter, PostContent, requestParams, ref StatusCode);
            if (httpVars.ContainsKey(varName))
            {
                return httpVars[varName];
            }
            return null;
        }
        /// <summary>
        /// Method to cancel an asynchronous operation.
        /// </summary>
        /// <param name="taskID">Object uniquely identifing this task</param>
        public void CancelAsync(object taskID)
        {
            // Removing the entry is what marks the task as cancelled, because TaskCanceled treats
            // a missing entry as cancelled. An unknown taskID does nothing. A request already in
            // progress is not aborted.
            lock (m_userStateToLifetime.SyncRoot)
            {
                AsyncOperation asyncOp = m_userStateToLifetime[taskID] as AsyncOperation;
                if (asyncOp != null)
                {
                    m_userStateToLifetime.Remove(taskID);
                }
            }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Method to antomatically transform a string into a key pair based on the spliter character
        /// </summary>
        /// <param name="from">Input string to be converted to a key pair.</param>
        /// <param name="splitChar">Spliter character for the string</param>
        /// <returns>Resulting key pair containing keys and values</returns>
        public static KeyValuePair<string, string> MakeKeyPairVars(string from, char splitChar = '=')
        {
            char[] spliter = { splitChar };

            // The limit of 2 means only the first separator splits, so "a=b=c" gives key "a" and
            // value "b=c".
            string[] keyValueArr = from.Split(spliter,2);
            // A line without the separator throws, and the caller's whole parse fails.
            if (keyValueArr.Length != 2)
            {
                StringBuilder message = new StringBuilder("");
                message.Append("Input string ");
                message.Append(from);
                message.Append(" is not a \"");
                message.Append(splitChar);
                message.Append("\" separated key value pair.");
                throw new System.ArgumentException(message.ToString());
            }
            StringBuilder valueCleaner = new StringBuilder();
            // Control characters, including tab and carriage return, are removed from the value
            // only; the key is kept as is. "n=x\ty" gives ("n", "xy").
            for (int i = 0; i < keyValueArr[1].Length; i++)
            {
                if (!Char.IsControl(keyValueArr[1][i]))
                {
                    valueCleaner.Append(keyValueArr[1][i]);
                }
            }
             return new KeyValuePair<string, string>(keyValueArr[0], valueCleaner.ToString());
        }
        /// <summary>
        /// This is the call back that is called whenever the async get operation is comleted.
        /// </summary>
        /// <param name="asyncRes"></param>
        void GetHTTPVarsAsyncCallback(IAsyncResult asyncRes)
        {
            // EndInvoke must be paired with BeginInvoke. Any exception that escapes the worker is
            // rethrown here, on the thread-pool thread.
            GetHTTPVarsHandler caller = (GetHTTPVarsHandler)asyncRes.AsyncState;
            caller.EndInvoke(asyncRes);
        }

        /// <summary>
        /// This is the call back that is called whenever the async POST operation is comleted.
        /// </summary>
        /// <param name="asyncRes"></param>
        void PostHTTPVarsAsyncCallback(IAsyncResult asyncRes)
        {
            PostHTTPVarsHandler caller = (PostHTTPVarsHandler)asyncRes.AsyncState;
            caller.EndInvoke(asyncRes);
        }

        /// <summary>
        /// Determines whether a single line matches a given regex which may look at multiple lines.
        /// </summary>
        /// <param name="line">Line in given file processed</param>
        /// <param name="expression">Regex expression used to determin block boundaries.</param>
        /// <returns>True if line matches the expression otherwise false.</returns>
        bool DoesLineMatch(string line, Regex expression)
        {
            return expression.Match(line).Success;
        }

        /// <summary>
        /// Create an asynchronous operation and add it to the list of tokens (taskIDs) to cancel
        /// should the developer need to do so.
        /// </summary>
        /// <param name="taskID">Object uniquely identifing this task.</param>
        /// <returns></returns>
        AsyncOperation CreateAsyncOperation(object taskID)
        {
            // Creating the operation captures the caller's SynchronizationContext, so the
            // completion event runs there, for example on a UI thread. A null taskID cannot be
            // used as a HybridDictionary key.
            AsyncOperation newTask = AsyncOperationManager.CreateOperation(taskID);
            lock (m_userStateToLifetime.SyncRoot)
            {
                // A duplicate ID is rejected before any work is queued, so the caller gets the
                // exception synchronously.
                if (m_userStateToLifetime.Contains(taskID))
                {
                    throw new ArgumentException("Task ID parameter must be unique", "taskId");
                }
                else
                {
                    m_userStateToLifetime[taskID] = newTask;
                }
            }
            return newTask;
        }

        /// <summary>
        /// Determine whether a task has been cancelled
        /// </summary>
        /// <param name="taskID">Object uniquely identifing this task.</param>
        /// <returns></returns>
        bool TaskCanceled(object taskID)
        {
            bool canceled;
            lock (m_userStateToLifetime.SyncRoot)
            {
                // Also returns true for an ID that was never registered or whose operation has
                // already completed.
                canceled = (m_userStateToLifetime[taskID] == null);
            }
            return canceled;
        }

        /// <summary>
        /// Method that does the actual work. This method contains the main implementation of 
        /// the component's task.
        /// 
        /// Note that this routine does not hold a lock over the entire computation, but
        /// holds the lock only when checking the state of the taskID parameter and
        /// when removing that taskID from the dictionary of outstanding tasks
        /// that can be cancelled.
        /// </summary>
        /// <param name="varName">Name of the variable to retrieve</param>
        /// <param name="uriFormatter">URI pattern for the given http request</param>
        /// <param name="requestParams">Request parameters given as a structure.</param>
        /// <param name="asyncOp">Asynchronous operation.</param>
        /// <param name="useCapabilities">Should it use the Capabilities or Config CGI</param>
        void GetHTTPVarsWorker(string varName, string uriFormatter, IHttpRequestParameters requestParams, AsyncOperation asyncOp, bool useCapabilities)
        {
            Dictionary<string, string> httpVars = new Dictionary<string, string>();
            Exception exception = null;
            HttpStatusCode Code = 0;
            // Cancellation is checked only before the request starts. The check is repeated at
            // completion, so a cancel that arrives during the request is still reported. When the
            // request is skipped or fails, httpVars stays an empty dictionary and Code stays 0.
            if (!TaskCanceled(asyncOp.UserSuppliedState))
            {
                try
                {
                    httpVars = GetHTTPVars(varName, uriFormatter, requestParams, ref Code, useCapabilities);
                }
                catch (Exception e)
                {
                    exception = e;
                }
            }
         CompleteGetPostHTTPVars(httpVars, exception, TaskCanceled(asyncOp.UserSuppliedState), asyncOp, Code);
        }

        /// <summary>
        ///  Method that does the actual work. This method contains the main 
        ///  implementation of the component's task.
        ///  
        ///  Note that this routine does not hold a lock over the entire computation, 
        ///  but holds the lock only when checking the state of the taskID parameter 
        ///  and when removing that taskID from the dictionary of outstanding tasks
        ///  that can be cancelled.
        /// </summary>
        /// <param name="varName">Name of the variable to retrieve</param>
        /// <param name="uriFormatter">URI pattern for the given http request</param>
        /// <param name="PostContent">String containing the content of teh request</param>
        /// <param name="requestParams">Request parameters given as a structure.</param>
        /// <param name="asyncOp">Asynchronous Operation.</param>
        /// <param name="OEMFirmwarePost">Flag to signal that a file will be being uploaded.</param>
        void PostHTTPVarsWorker(string varName, string uriFormatter, string PostContent, IHttpRequestParameters requestParams, AsyncOperation asyncOp, bool OEMFirmwarePost)
        {
            Dictionary<string, string> httpVars = new Dictionary<string, string>();
            Exception exception = null;
            HttpStatusCode Code = 0;
            if (!TaskCanceled(asyncOp.UserSuppliedState))
            {
                try
                {
                    httpVars = PostHTTPVars(varName, uriFormatter, PostContent, requestParams, ref Code, OEMFirmwarePost);
                }
                catch (Exception e)
                {
                    exception = e;
                }
            }
            CompleteGetPostHTTPVars(httpVars, exception, TaskCanceled(asyncOp.UserSuppliedState), asyncOp, Code);


        }

        /// <summary>
        /// This is the method that the underlying, free-threaded operation invokes. In this
        /// case it simply forwards the notification to the event listener's thread context
        /// by calling the AsyncOperation.Post method. 
        /// </summary>
        /// <param name="httpVars">Variables retrieved from the host</param>
        /// <param name="exception">Exception returned by the do finction.</param>
        /// <param name="canceled">Flag to signal if the task was cancelled.</param>
        /// <param name="asyncOp">Asynchronous operation.</param>
        /// <param name="Code">HTTP return code of the operation.</param>
        void CompleteGetPostHTTPVars(Dictionary<string, string> httpVars, Exception exception, bool canceled, AsyncOperation asyncOp, HttpStatusCode Code)
        {
            // A cancelled task's entry was already removed by CancelAsync. Otherwise removing it
            // here lets the same taskID be used again.
            if (!canceled)
            {
                lock (m_userStateToLifetime.SyncRoot)
                {
                    m_userStateToLifetime.Remove(asyncOp.UserSuppliedState);
                }
            }
            // PostOperationCompleted ends the AsyncOperation and raises the event on the context
            // captured when the operation was created. It is called exactly once per operation,
            // including cancelled and failed ones.
            asyncOp.PostOperationCompleted(onGetPostHTTPVarsCompletedDelegate,
                                                    new HTTPVarsEventArgs(httpVars, asyncOp.UserSuppliedState, exception, Code));

        }

        /// <summary>
        /// End of the asynchronous call process.
        /// If there are registered delegates to callback when the operation was completede it will call them here
        /// </summary>
        /// <param name="operationState">Operation state to be passed back to see status on the operation.</param>
        void GetHTTPVarsCompletedCallback(object operationState)
        {
            // The handler is shared by GET and POST completions. The null check skips raising the
            // event when nothing is subscribed.
            if (GetPostHTTPVarsAsyncCompleted != null)
            {
                GetPostHTTPVarsAsyncCompleted(this, operationState as HTTPVarsEventArgs);
            }
        }
        #endregion
    }
}
