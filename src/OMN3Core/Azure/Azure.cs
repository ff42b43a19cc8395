/*
 * Talks to Azure Blob Storage over its REST interface with hand-built HTTP requests. Storage holds
 * one account's name, endpoint and base64 key. It signs PUT, DELETE and list requests with an
 * HMAC-SHA256 Shared Key header, and it turns the replies into Blob or EnumerationResults objects,
 * either from response headers and body or by deserializing the service's XML. AzureViewModel
 * keeps two static Storage instances and picks one by an isUserDataServer flag. It trims container
 * names to their first path segment and swallows exceptions, so callers see failure mostly as null
 * or false. Only Init assigns those two instances, so it must run before any other AzureViewModel
 * call can reach the service.
 */
using OMN3.Droid;
using OMN3.Util;
using OMN3Core.DataObject;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace OMN3Core.Azure
{


    public class AzureCredential
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Key { get; set; }

        public AzureCredential()
        {
        }
    }
    /// <summary>
    /// Client for one storage account. BlobEndPoint must end with a slash because resource paths
    /// are appended to it directly, and Key must be base64 because CreateAuthorizationHeader
    /// decodes it.
    /// </summary>
    internal class Storage
    {
        public Storage() {
            // Every request sends this value as x-ms-blob-type, including GET, DELETE and list
            // calls, and the signed requests include it among their canonicalized headers.
            BlobType = "BlockBlob";
            SharedKeyAuthorizationScheme = "SharedKey";

        }
        public string Account { get; set; }
        public string BlobType { get; set; }
        public string BlobEndPoint { get; set; }
        public string Key { get; set; }
        public string SharedKeyAuthorizationScheme { get; set; }

        /// <summary>
        /// Uploads blobContent as a whole blob at BlobEndPoint plus container/blob and returns true
        /// once the service answers with success. An HTTP error status arrives as WebException and
        /// yields false; a null array throws before any request is made.
        /// </summary>
        public async Task<bool> PutBlob(string containerName, string blobName, byte[] blobContent)
        {
            String method = "PUT";
            String resource = String.Format("{0}/{1}", containerName, blobName);

            String xmsVersion = "2009-09-19";
            // Computed once and used both in the signed string and in the x-ms-date header; the
            // two must match exactly or the service rejects the signature.
            String msDate = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
            int blobLength = blobContent.Length;


            // Canonicalized headers are the x-ms-* headers in alphabetical order, one name:value
            // per line, with the same values that are set on the request below.
            String canonicalizedHeaders = String.Format("x-ms-blob-type:{0}\nx-ms-date:{1}\nx-ms-version:{2}", BlobType, msDate, xmsVersion);
            // The resource is signed as /account/container/blob, so account acct, container docs
            // and blob a.txt give /acct/docs/a.txt.
            String canonicalizedResource = String.Format("/{0}/{1}", Account, resource);
            // Each newline closes one standard slot: verb, Content-Encoding, Content-Language,
            // Content-Length, Content-MD5, Content-Type, Date, If-Modified-Since, If-Match,
            // If-None-Match, If-Unmodified-Since and Range. Only the verb and the length are
            // filled. Date stays empty because x-ms-date is signed among the canonicalized headers
            // instead.
            String stringToSign = String.Format("{0}\n\n\n{1}\n\n\n\n\n\n\n\n\n{2}\n{3}", method,
                                                blobLength, canonicalizedHeaders, canonicalizedResource);

            String authorizationHeader = CreateAuthorizationHeader(stringToSign);


            // The request path is built from the same resource string that was signed above.
            Uri uri = new Uri(BlobEndPoint + resource);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Headers["x-ms-blob-type"] = BlobType;
            request.Headers["x-ms-date"] = msDate;
            request.Headers["x-ms-version"] = xmsVersion;
            request.Headers["Authorization"] = authorizationHeader;

            // Must equal the length embedded in the signature, or authentication fails.
            request.ContentLength = blobLength;

            try
            {
                using (Stream requestStream = await request.GetRequestStreamAsync())
                {
                    requestStream.Write(blobContent, 0, blobLength);
                }

                // Getting the response completes the PUT; GetResponseAsync throws WebException for
                // a non-success status, which the handler below maps to false.
                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    string temp = response.Headers["ETag"];
                }

                return true;
            }
            catch (WebException webEx)
            {
                // The service's error body is read and discarded, so callers only ever see false.
                if (webEx.Response != null)
                {
                    using (Stream s = webEx.Response.GetResponseStream())
                        using (StreamReader sr = new StreamReader(s))
                        {
                            String response = sr.ReadToEnd();
                            return false;
                        }
                }
                return false;
            }
        }

        /// <summary>
        /// Uses the same signing scheme as PutBlob, with verb DELETE and a signed length of 0. True
        /// means the service returned success. Request building sits inside the try here, but only
        /// WebException is handled.
        /// </summary>
        public async Task<bool> DeleteBlob(string containerName, string blobName)
        {
            try
            {
                String method = "DELETE";
                String resource = String.Format("{0}/{1}", containerName, blobName);

                String xmsVersion = "2009-09-19";
                String msDate = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
                int blobLength = 0;


                String canonicalizedHeaders = String.Format("x-ms-blob-type:{0}\nx-ms-date:{1}\nx-ms-version:{2}", BlobType, msDate, xmsVersion);
                String canonicalizedResource = String.Format("/{0}/{1}", Account, resource);
                String stringToSign = String.Format("{0}\n\n\n{1}\n\n\n\n\n\n\n\n\n{2}\n{3}", method,
                                                    blobLength, canonicalizedHeaders, canonicalizedResource);

                String authorizationHeader = CreateAuthorizationHeader(stringToSign);


                Uri uri = new Uri(BlobEndPoint + resource);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = method;
                request.Headers["x-ms-blob-type"] = BlobType;
                request.Headers["x-ms-date"] = msDate;
                request.Headers["x-ms-version"] = xmsVersion;
                request.Headers["Authorization"] = authorizationHeader;

                request.ContentLength = blobLength;

                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    string temp = response.Headers["ETag"];
                }

                return true;
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (Stream s = webEx.Response.GetResponseStream())
                        using (StreamReader sr = new StreamReader(s))
                        {
                            String response = sr.ReadToEnd();
                            return false;
                        }
                }
                return false;
            }
        }
        /// <summary>
        /// Downloads a blob's full content into memory, along with its Last-Modified and
        /// Content-Length headers, and returns null on WebException. Unlike PutBlob and ListBlobs,
        /// no signature is computed and no Authorization header is sent.
        /// </summary>
        public async Task<Blob> GetBlob(string containerName, string blobName)
        {

            Blob returnedBlob = new Blob();
            returnedBlob.Properties = new BlobProperties();


            String method = "GET";
            String resource = String.Format("{0}/{1}", containerName, blobName);

            String xmsVersion = "2009-09-19";
            String msDate = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
            int blobLength = 0;

            FileStream fileStream = null;

            Uri uri = new Uri(BlobEndPoint + resource);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Headers["x-ms-blob-type"] = BlobType;
            request.Headers["x-ms-date"] = msDate;
            request.Headers["x-ms-version"] = xmsVersion;

            request.ContentLength = blobLength;

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    string temp = response.Headers["Last-Modified"];
                    returnedBlob.Properties.LastModified = temp;
                    string tempLength = response.Headers["Content-Length"];
                    // Int64.Parse throws if the header is absent or not numeric. That exception is
                    // not a WebException, so it leaves this method, and AzureViewModel.GetBlob
                    // turns it into null.
                    returnedBlob.Properties.ContentLength = Int64.Parse(tempLength);

                    using (Stream stream = response.GetResponseStream())
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            byte[] buffer = new byte[4096];

                            int bytesRead;
                            long readSoFar = 0;
                            long total = returnedBlob.Properties.ContentLength;

                            // Copies chunks of up to 4096 bytes until Read returns 0, so the whole
                            // body is kept however it arrives. For example, a 10,000-byte body
                            // read with full buffers comes as 4096, 4096 and 1808 bytes, and then
                            // a 0 ends the loop.
                            do
                            {
                                bytesRead = stream.Read(buffer, 0, buffer.Length);
                                memoryStream.Write(buffer, 0, bytesRead);
                            }
                            while (bytesRead != 0);

                            byte[] content = memoryStream.ToArray();
                            returnedBlob.Content = content;

                            return returnedBlob;
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (Stream s = webEx.Response.GetResponseStream())
                        using (StreamReader sr = new StreamReader(s))
                        {
                            String response = sr.ReadToEnd();
                            return null;
                        }
                }
                return null;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Sends the same unsigned GET as GetBlob but takes only Last-Modified and Content-Length
        /// from the headers. The body is never read, so Content stays null.
        /// </summary>
        public async Task<Blob> GetBlobReference(string containerName, string blobName)
        {

            Blob returnedBlob = new Blob();
            returnedBlob.Properties = new BlobProperties();


            String method = "GET";
            String resource = String.Format("{0}/{1}", containerName, blobName);

            String xmsVersion = "2009-09-19";
            String msDate = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
            int blobLength = 0;


            Uri uri = new Uri(BlobEndPoint + resource);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Headers["x-ms-blob-type"] = BlobType;
            request.Headers["x-ms-date"] = msDate;
            request.Headers["x-ms-version"] = xmsVersion;

            request.ContentLength = blobLength;

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    string temp = response.Headers["Last-Modified"];
                    returnedBlob.Properties.LastModified = temp;
                    string tempLength = response.Headers["Content-Length"];
                    returnedBlob.Properties.ContentLength = Int64.Parse(tempLength);
                    return returnedBlob;
                }
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (Stream s = webEx.Response.GetResponseStream())
                        using (StreamReader sr = new StreamReader(s))
                        {
                            String response = sr.ReadToEnd();
                            return null;
                        }
                }
                return null;
            }
        }

        /// <summary>
        /// Lists the blobs in a container whose names start with prefix and deserializes the XML
        /// reply into EnumerationResults. Returns null when the request fails. An empty prefix
        /// still sends prefix= and signs prefix: with no value.
        /// </summary>
        public async Task<EnumerationResults> ListBlobs(string containerName, string prefix)
        {
            EnumerationResults returnValue = null;

            String method = "GET";
            string resource = "";
            if (prefix != "")
            {
                resource = String.Format("{0}?restype=container&comp=list&prefix={1}", containerName, prefix);
            }
            else
            {
                resource = String.Format("{0}?restype=container&comp=list&prefix={1}", containerName, prefix);
            }
            String xmsVersion = "2009-09-19";
            String msDate = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
            int blobLength = 0;


            String canonicalizedHeaders = String.Format("x-ms-blob-type:{0}\nx-ms-date:{1}\nx-ms-version:{2}", BlobType, msDate, xmsVersion);
            // The query parameters are signed here as separate lines sorted by name, which must
            // match the request sent below; altering the URL means checking the signature
            // as well.
            String canonicalizedResource = String.Format("/{0}/{1}\ncomp:list\nprefix:{2}\nrestype:container", Account, containerName, prefix);

            String stringToSign = String.Format("{0}\n\n\n{1}\n\n\n\n\n\n\n\n\n{2}\n{3}", method,
                                               blobLength, canonicalizedHeaders, canonicalizedResource);


            String authorizationHeader = CreateAuthorizationHeader(stringToSign);


            Uri uri = new Uri(BlobEndPoint + resource);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Headers["x-ms-blob-type"] = BlobType;
            request.Headers["x-ms-date"] = msDate;
            request.Headers["x-ms-version"] = xmsVersion;
            request.Headers["Authorization"] = authorizationHeader;

            request.ContentLength = blobLength;

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    string temp = response.Headers["ETag"];

                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(responseStream))
                        using (XmlReader xmlReader = XmlReader.Create(streamReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                        {
                            // The root must be EnumerationResults in no namespace, with Blob
                            // entries under Blobs, as the attributes on those classes declare.
                            // Otherwise Deserialize throws InvalidOperationException, which is not
                            // caught here but is caught by AzureViewModel.ListBlobs.
                            XmlSerializer ser = new XmlSerializer(typeof(EnumerationResults));
                            returnValue = (EnumerationResults)ser.Deserialize(xmlReader);

                            return returnValue;
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (Stream s = webEx.Response.GetResponseStream())
                        using (StreamReader sr = new StreamReader(s))
                        {
                            String response = sr.ReadToEnd();
                        }
                }

                // Still null here, because returnValue is assigned only after a successful
                // response.
                return returnValue;
            }
        }


        /// <summary>
        /// Signs the string with HMAC-SHA256, keyed by the base64-decoded account key, and formats
        /// the result as SharedKey account:signature. A Key that is not valid base64 makes
        /// Convert.FromBase64String throw FormatException.
        /// </summary>
        private String CreateAuthorizationHeader(String canonicalizedstring)
        {
            String authorizationHeader = string.Empty;
            using (HMACSHA256 hmacSha256 = new HMACSHA256(Convert.FromBase64String(Key)))
            {
                byte[] dataToMac = Encoding.UTF8.GetBytes(canonicalizedstring);
                authorizationHeader = Convert.ToBase64String(hmacSha256.ComputeHash(dataToMac));
            }

            String authorizationHeader1
               = String.Format(
                   CultureInfo.InvariantCulture,
                   "{0} {1}:{2}",
                   SharedKeyAuthorizationScheme,
                   Account,
                   authorizationHeader);

            return authorizationHeader1;
        }
    }


    /// <summary>
    /// Static facade over two Storage clients shared by all callers: cloudClientAccountUserData
    /// serves isUserDataServer true and cloudClientAccount serves false. Both fields are assigned
    /// only in Init.
    /// </summary>
    public class AzureViewModel
    {
        static Storage cloudClientAccountUserData;
        static Storage cloudClientAccount;

        /// <summary>
        /// Reads StaticSettings.Credentials into a local only while either client is unset. It
        /// assigns no field, so the clients still come only from Init.
        /// </summary>
        static async Task GetCredentials()
        {
            OMN3Core.DataObject.Credential Credential = null;
            if (cloudClientAccountUserData == null || cloudClientAccount == null)
            {
                Credential = OMN3.Util.StaticSettings.Credentials;
            }
        }

        static private void Init(string accountName, string accessKey, bool userDataServer)
        {
            try
            {
                if (userDataServer)
                {
                    if (cloudClientAccountUserData == null)
                    {
                        cloudClientAccountUserData = new Storage();
                        cloudClientAccountUserData.Account = accountName;
                        cloudClientAccountUserData.BlobEndPoint = "https://" + accountName + ".blob.core.windows.net/";
                        cloudClientAccountUserData.Key = accessKey;
                    }
                }
                else
                {
                    if (cloudClientAccount == null)
                    {
                        cloudClientAccount = new Storage();
                        cloudClientAccount.Account = accountName;
                        cloudClientAccount.BlobEndPoint = "https://" + accountName + ".blob.core.windows.net/";
                        cloudClientAccount.Key = accessKey;
                    }
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Returns blob names relative to the prefix. The list is created only on the first entry,
        /// so an empty listing, a failed request or an exception before the first entry gives null.
        /// </summary>
        static public async Task<List<string>> ListBlobs(string containerName, string prefix, bool isUserDataServer)
        {
            await GetCredentials();

            List<string> cloudBlobs = null;
            try
            {
                // Only the part before the first slash is used as the container, so docs/sub
                // becomes docs. The same trimming recurs in each method below.
                if (containerName.IndexOf("/") != -1)
                {
                    containerName = containerName.Substring(0, containerName.IndexOf("/"));
                }

                EnumerationResults result;

                if (isUserDataServer)
                {
                    result = await cloudClientAccountUserData.ListBlobs(containerName, prefix);
                }
                else
                {
                    result = await cloudClientAccount.ListBlobs(containerName, prefix);
                }

                if (result != null)
                {
                    foreach (var blob in result.Blobs)
                    {
                        if (cloudBlobs == null)
                        {
                            cloudBlobs = new List<string>();
                        }
                        if (string.IsNullOrEmpty(prefix))
                        {
                            // With no prefix, the name is the text after the last slash of the
                            // URL, so .../docs/a/b.txt gives b.txt.
                            cloudBlobs.Add(blob.Url.Substring(blob.Url.LastIndexOf("/") + 1));
                        }
                        else
                        {
                         
                            // With a prefix, the text after the last occurrence of the prefix,
                            // minus one separator character, is kept. For a URL ending in
                            // /docs/img/cat.png and prefix img, this is the index of img, plus 3,
                            // plus 1 to skip the slash, giving cat.png.
                            cloudBlobs.Add(blob.Url.Substring(blob.Url.LastIndexOf(prefix) + prefix.Length +1));
                        }
                    }
                }
            }
            catch (Exception) { }
            return cloudBlobs;
        }
        /// <summary>
        /// Returns the downloaded Blob with content and properties, or null when the client is
        /// unset, the request fails or the response headers cannot be parsed.
        /// </summary>
        static public async Task<Blob> GetBlob(string containerName, string blobName, bool isUserDataServer)
        {
            await GetCredentials();

            try
            {
                if (containerName.IndexOf("/") != -1)
                {
                    containerName = containerName.Substring(0, containerName.IndexOf("/"));
                }

                Blob bbb;
                if (isUserDataServer)
                {
                    bbb = await cloudClientAccountUserData.GetBlob(containerName, blobName);
                }
                else
                {
                    bbb = await cloudClientAccount.GetBlob(containerName, blobName);
                }
                return bbb;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// For the non-user-data client this fetches properties only. The user-data branch calls
        /// the full GetBlob, so its result carries Content as well. Any failure gives null.
        /// </summary>
        static public async Task<Blob> GetBlobReference(string containerName, string blobName, bool isUserDataServer)
        {
            await GetCredentials();

            try
            {
                if (containerName.IndexOf("/") != -1)
                {
                    containerName = containerName.Substring(0, containerName.IndexOf("/"));
                }
                Blob bbb;
                if (isUserDataServer)
                {
                    bbb = await cloudClientAccountUserData.GetBlob(containerName, blobName);
                }
                else
                {
                    bbb = await cloudClientAccount.GetBlobReference(containerName, blobName);
                }
                return bbb;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the blob's bytes or null. An empty blob gives an empty array rather than null,
        /// since MemoryStream.ToArray never returns null.
        /// </summary>
        static public async Task<Byte[]> DownloadBlob(string containerName, string blobName, bool isUserDataServer)
        {
            try
            {
                Blob returnedBlob;
                returnedBlob = await GetBlob(containerName, blobName, isUserDataServer);

                if (returnedBlob != null && returnedBlob.Content != null)
                {
                    return returnedBlob.Content;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Downloads the blob and writes it to outputFilePath when its size differs from fileSize
        /// or its Last-Modified time is later than dateTime. True means the blob was fetched,
        /// whether or not the file was written; false means the download, the date parse or the
        /// write failed.
        /// </summary>
        static public async Task<Boolean> DownloadControlFileBinaryIfNewer(string containerName, string blobName, string outputFilePath,
                                                                            DateTime dateTime, long fileSize, bool isUserDataServer)
        {
            try
            {
                Blob returnedBlob;
                returnedBlob = await GetBlob(containerName, blobName, isUserDataServer);
                if (returnedBlob == null)
                {
                    return false;
                }

                bool result = false;
                // A size mismatch alone forces the write; dates are compared only when the sizes
                // match, so fileSize 100 against ContentLength 120 writes without parsing the
                // date. Last-Modified is parsed with the current culture, and a dateTime of
                // Unspecified kind is treated as local time by ToUniversalTime.
                if (returnedBlob.Properties.ContentLength != fileSize)
                {
                    result = true;
                }
                else if (DateTime.Parse(returnedBlob.Properties.LastModified).ToUniversalTime() > dateTime.ToUniversalTime())
                {
                    result = true;
                }

                if (returnedBlob != null && returnedBlob.Content != null)
                {
                    if (result)
                    {
                        File.WriteAllBytes(outputFilePath, returnedBlob.Content);
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the whole file into memory and hands it to the byte-array overload. A missing or
        /// unreadable file returns false.
        /// </summary>
        static public async Task<Boolean> UploadBlob(string containerName, string blobName, string filePath, bool isUserDataServer)
        {
            bool uploaded = false;
            try
            {
                Byte[] data = null;
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // The int cast limits this path to lengths within Int32 range. The loop below
                    // copes with Read returning fewer bytes than asked.
                    data = new byte[fs.Length];
                    int numBytesToRead = (int)fs.Length;
                    int numBytesRead = 0;
                    while (numBytesToRead > 0)
                    {
                        // Read may return anything from 0 to numBytesToRead.
                        int n = fs.Read(data, numBytesRead, numBytesToRead);

                        // Break when the end of the file is reached.
                        if (n == 0)
                            break;

                        numBytesRead += n;
                        numBytesToRead -= n;
                    }
                    numBytesToRead = data.Length;
                }

                uploaded = await UploadBlob(containerName, blobName, data, isUserDataServer);
                return uploaded;
            }
            catch (Exception)
            {
            }
            return uploaded;
        }

        /// <summary>
        /// Uploads data to container/blob on the chosen client and returns false on any exception,
        /// including a client that is still null.
        /// </summary>
        static public async Task<Boolean> UploadBlob(string containerName, string blobName, Byte[] data, bool isUserDataServer)
        {
            await GetCredentials();

            bool uploaded = false;
            try
            {
                if (containerName.IndexOf("/") != -1)
                {
                    containerName = containerName.Substring(0, containerName.IndexOf("/"));
                }

                if (isUserDataServer)
                {
                    uploaded = await cloudClientAccountUserData.PutBlob(containerName, blobName, data);
                }
                else
                {
                    uploaded = await cloudClientAccount.PutBlob(containerName, blobName, data);
                }

                return uploaded;
            }
            catch (Exception)
            {
            }
            return uploaded;
        }

        /// <summary>
        /// Decides existence by downloading the whole blob, so a true answer costs a full transfer,
        /// and any failure, not just a missing blob, reads as false.
        /// </summary>
        static public async Task<bool> BlobExists(string containerName, string blobName, bool isUserDataServer)
        {
            try
            {
                Blob returnedBlob;
                returnedBlob = await GetBlob(containerName, blobName, isUserDataServer);
                if (returnedBlob != null && returnedBlob.Content != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Deletes the blob on the chosen client and reports the service's success as true.
        /// Exceptions inside are caught by the inner handler, which returns the still-false flag.
        /// </summary>
        static public async Task<Boolean> DeleteBlob(string containerName, string blobName, bool isUserDataServer)
        {
            await GetCredentials();

            bool deleted = false;
            try
            {
                try
                {
                    if (containerName.IndexOf("/") != -1)
                    {
                        containerName = containerName.Substring(0, containerName.IndexOf("/"));
                    }

                    if (isUserDataServer)
                    {
                        deleted = await cloudClientAccountUserData.DeleteBlob(containerName, blobName);
                    }
                    else
                    {
                        deleted = await cloudClientAccount.DeleteBlob(containerName, blobName);
                    }

                    return deleted;
                }
                catch (Exception)
                {
                    return deleted;
                }
            }
            catch (Exception)
            {

            }
            return deleted;
        }
    }

    /// <summary>
    /// Target of XmlSerializer in Storage.ListBlobs: a root element EnumerationResults in no
    /// namespace, a Blobs list of Blob elements and a ContainerName attribute.
    /// </summary>
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class EnumerationResults
    {
        [XmlArrayItemAttribute("Blob", IsNullable = false)]
        public Blob[] Blobs { get; set; }
        public object NextMarker { get; set; }
        [XmlAttributeAttribute()]
        public string ContainerName { get; set; }
    }

    /// <summary>
    /// Used both as a listing entry, where Name, Url and Properties come from XML, and as a
    /// download result, where Storage fills Properties from response headers and Content from the
    /// body.
    /// </summary>
    [XmlTypeAttribute(AnonymousType = true)]
    public class Blob
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public BlobProperties Properties { get; set; }
        public byte[] Content { get; set; }
    }

    [XmlTypeAttribute(AnonymousType = true)]
    public class BlobProperties
    {
        /// <summary>
        /// The hyphenated element names match the service's XML. LastModified stays a string and is
        /// parsed later by DownloadControlFileBinaryIfNewer.
        /// </summary>
        [XmlElement("Last-Modified")]
        public string LastModified { get; set; }
        public string Etag { get; set; }
        [XmlElement("Content-Length")]
        public long ContentLength { get; set; }
        [XmlElement("Content-Type")]
        public string ContentType { get; set; }
        [XmlElement("Content-Encoding")]
        public object ContentEncoding { get; set; }
        [XmlElement("Content-Language")]
        public object ContentLanguage { get; set; }
        [XmlElement("Content-MD5")]
        public string ContentMD5 { get; set; }
        [XmlElement("Cache-Control")]
        public object CacheControl { get; set; }
        public string BlobType { get; set; }
        public string LeaseStatus { get; set; }
    }
    /// <summary>
    /// Returns one fixed service address; nothing is read from settings.
    /// </summary>
    public static class MobileServiceUrl
    {
        public static string GetServiceURL()
        {
            string url = "https://mobileservice.example/";
            return url;
        }
    }
}
