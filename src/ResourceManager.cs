/*
 * Lists and downloads resource files kept in an S3 bucket under a folder for the current game
 * version and Android, signing each request with an HMAC-SHA1 Authorization header. Each public
 * call starts a coroutine. The coroutines behind GetAllFiles, GetInfo and Download first run
 * GetBucket when the cached listing is incomplete. GetBucket pages through the listing XML, which
 * DeserializeBucketXml flattens, and fills the shared bucket list; it sets bucketInitialized only
 * after reading the last page, and gettingBucket stops two listings from overlapping. Results go
 * back through delegates, and a failed download delivers a null byte array.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// There is one shared instance, and the cached listing and both flags live on it, so every caller
/// sees the same listing.
/// </summary>
public class ResourceManager : SingletonMonoBehaviour<ResourceManager>
{
    private const string BASE_URL = "s3.amazonaws.com";
    /// <summary>
    /// Debug.isDebugBuild picks the bucket on each request: development builds use the dev bucket
    /// and release builds the production one, for both listing and download.
    /// </summary>
    private const string BUCKET_NAME_DEV = "match3-resources-dev";
    private const string BUCKET_NAME_PROD = "match3-resources";
    private const string PREFIX_GAME = "dragonkingdoms";
    private const string PREFIX_EDITOR = "editor";
    private const string PREFIX_IOS = "ios";
    private const string PREFIX_ANDROID = "android";

    /// <summary>
    /// The access key goes in plain text inside the Authorization header; the secret key below only
    /// keys the HMAC and is never sent.
    /// </summary>
    private const string ACCESS_KEY = "YOUR_AWS_ACCESS_KEY";
    private const string SECRET_KEY = "YOUR_AWS_SECRET_KEY";

    private const float REQUEST_TIMEOUT = 0f;

    /// <summary>
    /// True only after a listing has read its last page with no request error or non-200 reply;
    /// while it is false, each lookup coroutine runs a listing before it reads the cache.
    /// </summary>
    private bool bucketInitialized = false;
    /// <summary>
    /// Set while GetBucket is paging, so a second listing started meanwhile waits for the first
    /// instead of clearing the list under it.
    /// </summary>
    private bool gettingBucket = false;
    /// <summary>
    /// Holds every non-folder key found under the version and platform prefix, in listing order,
    /// with its last-modified time.
    /// </summary>
    private List<BucketObject> bucket = new List<BucketObject>();

    /// <summary>
    /// Initialization override
    /// </summary>
    protected override void Init() {}

    #region Public Interface

    /// <summary>
    /// Forces a fresh listing that clears the cache at its start; a lookup made meanwhile starts
    /// its own GetBucket, which waits for this one to end.
    /// </summary>
    public void Refresh()
    {
        StartCoroutine(GetBucket());
    }

    public delegate void GetAllFilesDelegate(string[] keys);
    /// <summary>
    /// The delegate gets keys with the version and platform prefix and its slash removed, and an
    /// empty array rather than null when nothing was listed.
    /// </summary>
    public void GetAllFiles(GetAllFilesDelegate onGetAllFiles)
    {
        StartCoroutine(GetAllKeys(onGetAllFiles));
    }

    public delegate void GetInfoDelegate(bool exists, DateTime lastModified);
    /// <summary>
    /// Matches by file name at the end of a key and reports false with DateTime.MinValue when no
    /// key matches.
    /// </summary>
    public void GetInfo(string key, GetInfoDelegate onInfo)
    {
        StartCoroutine(GetObjectInfo(key, onInfo));
    }
    
    public delegate void GetDownloadProgressDelegate(float progress);
    public delegate void GetDownloadCompleteDelegate(byte[] bytes);
    /// <summary>
    /// Progress is reported once per frame while the request runs; onComplete receives null on a
    /// request error or a non-200 reply.
    /// </summary>
    public void Download(string key, GetDownloadProgressDelegate onProgress, GetDownloadCompleteDelegate onComplete)
    {
        StartCoroutine(GetObject(key, onProgress, onComplete));
    }
    #endregion

    #region Coroutines

    private class BucketObject
    {
        public string key;
        public DateTime lastModified;
    }

    /// <summary>
    /// Requests pages of the bucket listing until one says it is not truncated, adding each page's
    /// file keys to the shared list.
    /// </summary>
    private IEnumerator GetBucket()
    {
        // A caller that arrives during another listing waits for it to end and returns without
        // listing again, so bucketInitialized is whatever that run left.
        if (gettingBucket)
        {
            while (gettingBucket) yield return new WaitForEndOfFrame();
            yield break;
        }

        gettingBucket = true;
        // Reset before the first request so no lookup treats a list that is being refilled as
        // complete.
        bucketInitialized = false;
        bucket.Clear();

        string marker = String.Empty;
        // The flag is cleared however the listing ends, an exception included, so waiters go on.
        try
        {
            while (true)
            {
                // build URL
                string url = "http://" + (Debug.isDebugBuild ? BUCKET_NAME_DEV : BUCKET_NAME_PROD) + ".s3.amazonaws.com/?prefix=" + PREFIX_GAME + "/" + GameInfo.Version + "/";

                // No slash follows the platform name, so the listing prefix also matches any key
                // that merely starts with it.
                url += PREFIX_ANDROID;

                if(!string.IsNullOrEmpty(marker))
                {
                    // Each later page is requested with marker set to the last key of the previous
                    // page; the first request has no marker.
                    url += "&marker=" + marker;
                }

                // get authorization info
                string dateString = GenerateDateString(System.DateTime.Now);
                // Only the bucket root path is signed; the query string with prefix and marker is
                // left out of the signed string.
                string authorization = GenerateAuthorization("GET", dateString, Debug.isDebugBuild ? BUCKET_NAME_DEV : BUCKET_NAME_PROD);

                HTTP.Request request = new HTTP.Request("GET", url);
                request.headers.Add("Date", dateString);
                request.headers.Add("Authorization", authorization);
                request.timeout = REQUEST_TIMEOUT;
                request.Send();

                while(!request.isDone)
                {
                    // Polls once per frame until the request finishes.
                    yield return new WaitForEndOfFrame();
                }

                if(request.exception != null)
                {
                    if(Debug.isDebugBuild) Debug.LogException(request.exception);
                    // An error ends the listing with bucketInitialized still false and keeps
                    // whatever earlier pages added, so the next lookup lists again.
                    break;
                }

                if(request.response.status != 200)
                {
                    if(Debug.isDebugBuild) Debug.Log("GetBucket Error " + request.response.status + ": " + request.response.Text);
                    break;
                }

                // parse XML
                string xml = request.response.Text;
                if(Debug.isDebugBuild) Debug.Log("GetBucket Response: " + request.response.Text);

                Dictionary<string, object> info;
                List<Dictionary<string, string>> contents;
                // info receives top-level fields such as IsTruncated, and contents gets one
                // dictionary for each Contents entry.
                DeserializeBucketXml(xml, out info, out contents);
            
                foreach(Dictionary<string, string> content in contents)
                {
                    // Keys ending in a slash are folder entries and are not cached.
                    if(content["Key"].EndsWith("/"))
                    {
                        continue;
                    }

                    BucketObject resourceItem = new BucketObject();
                    resourceItem.key = content["Key"];
                    // DateTime.Parse reads the listing's ISO-8601 time, and a time ending in Z
                    // comes back converted to local time.
                    resourceItem.lastModified = DateTime.Parse(content["LastModified"]);
                    bucket.Add(resourceItem);
                }


                // check if there are more to come
                string truncated = info["IsTruncated"] as string;
                // Any value other than the exact lowercase text "true" ends the paging and marks
                // the cache complete.
                if(truncated != "true")
                {
                    bucketInitialized = true;
                    break;
                }

                // The listing gives no next marker: the next page starts after its last key.
                marker = contents[contents.Count - 1]["Key"];
            }
        }
        finally
        {
            gettingBucket = false;
        }
    }

    /// <summary>
    /// Builds the relative file list from the cached bucket, running a listing first when the cache
    /// is incomplete.
    /// </summary>
    private IEnumerator GetAllKeys(GetAllFilesDelegate onGetAllFiles)
    {
        if(!bucketInitialized)
        {
            // Waits for that listing to end; if it fails, the keys it gathered before failing are
            // still returned.
            yield return StartCoroutine(GetBucket());
        }

        // remove the prefix
        string prefix = PREFIX_GAME + "/" + GameInfo.Version + "/";

        prefix += PREFIX_ANDROID;

        BetterList<string> keys = new BetterList<string>();
        foreach(BucketObject bucketObject in bucket)
        {
            // The prefix characters and the slash after them are cut, so a key of prefix +
            // "/ui/a.png" becomes "ui/a.png".
            string key = bucketObject.key.Substring(prefix.Length+1);
            keys.Add(key);
        }

        if(onGetAllFiles != null)
        {
            onGetAllFiles(keys.size > 0 ? keys.ToArray() : new string[]{});
        }
    }

    /// <summary>
    /// Looks the file up by name in the cached listing; no request is made for the object itself.
    /// </summary>
    private IEnumerator GetObjectInfo(string filename, GetInfoDelegate onInfo)
    {
        if(!bucketInitialized)
        {
            yield return StartCoroutine(GetBucket());
        }

        foreach(BucketObject bucketObject in bucket)
        {
            // Matching is on "/" plus the name, so "a.png" also matches a key in a subfolder
            // ending in "/sub/a.png"; the first match in listing order wins.
            if(bucketObject.key.EndsWith("/" + filename))
            {
                if(onInfo != null) onInfo(true, bucketObject.lastModified);
                yield break;
            }
        }

        if(onInfo != null) onInfo(false, DateTime.MinValue);
    }

    /// <summary>
    /// Fetches one object by its key relative to the version and platform folder, signing the
    /// object's full path.
    /// </summary>
    private IEnumerator GetObject(string key, GetDownloadProgressDelegate onProgress, GetDownloadCompleteDelegate onComplete)
    {
        if(!bucketInitialized)
        {
            yield return StartCoroutine(GetBucket());
        }


        // build URL
        string prefix = PREFIX_GAME + "/" + GameInfo.Version + "/";

        prefix += PREFIX_ANDROID;

        // The URL path and the signed path below must agree: both are the prefix, a slash, then
        // the key.
        string url = "http://" + (Debug.isDebugBuild ? BUCKET_NAME_DEV : BUCKET_NAME_PROD) + ".s3.amazonaws.com/" + prefix + "/" + key;

        // get authorization info
        string dateString = GenerateDateString(System.DateTime.Now);
        string authorization = GenerateAuthorization("GET", dateString, Debug.isDebugBuild ? BUCKET_NAME_DEV : BUCKET_NAME_PROD, prefix + "/" + key);

        HTTP.Request request = new HTTP.Request("GET", url);
        request.headers.Add("Date", dateString);
        request.headers.Add("Authorization", authorization);
        request.timeout = REQUEST_TIMEOUT;
        request.Send();

        while(!request.isDone)
        {
            // Progress is reported before each wait, so no progress call is made after the request
            // is done.
            if(onProgress != null) onProgress(request.Progress);

            yield return new WaitForEndOfFrame();
        }

        if(request.exception != null)
        {
            if(Debug.isDebugBuild) Debug.LogException(request.exception);
            // Callers tell a failure from a success by the null array.
            if(onComplete != null) onComplete(null);
            yield break;
        }

        if(request.response.status != 200)
        {
            if(Debug.isDebugBuild) Debug.Log("GetObject Error " + request.response.status + ": " + request.response.Text);
            if(onComplete != null) onComplete(null);
            yield break;
        }

        byte[] bytes = request.response.Bytes;

        if(Debug.isDebugBuild) Debug.Log("GetObject Success: " + bytes.Length + " bytes");

        if(onComplete != null) onComplete(bytes);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Formats the time in UTC with the RFC 1123 pattern ("r") for the Date header; the same string
    /// goes into the signature, so both must come from one call.
    /// </summary>
    private static string GenerateDateString(DateTime date)
    {
        return date.ToUniversalTime().ToString("r");
    }

    /// <summary>
    /// Builds the Authorization header of the S3 HMAC-SHA1 signing scheme from the method, the
    /// optional content MD5 and type, the date and the bucket-relative path.
    /// </summary>
    private static string GenerateAuthorization(string method, string dateString, string bucketName, string path="", string contentMD5="", string contentType="")
    {
        UTF8Encoding encoding = new UTF8Encoding();
        // Fields are joined with "\n" and empty ones stay as empty lines; for the listing this is
        // "GET", "", "", the date, then "/" + bucket + "/".
        string signString = method + "\n" + contentMD5 + "\n" + contentType + "\n" + dateString + "\n/" + bucketName + "/" + path;

        byte[] signBytes = encoding.GetBytes(signString);
        byte[] keyBytes = encoding.GetBytes(SECRET_KEY);

        HMACSHA1 secret = new HMACSHA1(keyBytes);

        byte[] hash = secret.ComputeHash(signBytes);
        
        string hashBase64 = Convert.ToBase64String(hash);
        
        // The header is "AWS", the access key, a colon, then the Base64 of the 20-byte SHA-1 HMAC.
        string authorization = "AWS " + ACCESS_KEY + ":" + hashBase64;
        
        return authorization;
    }

    /// <summary>
    /// Flattens the listing XML: text outside Contents goes into info under its element name, and
    /// each Contents element becomes one dictionary mapping its child element names to their text.
    /// </summary>
    private void DeserializeBucketXml(string xml, out Dictionary<string, object> info, out List<Dictionary<string, string>> contents)
    {
        info = new Dictionary<string, object>();
        contents = new List<Dictionary<string, string>>();
        
        bool isContents = false;
        string element = string.Empty;
        
        using (StringReader stringReader = new StringReader(xml))
        {
            using (XmlReader xmlReader = new XmlTextReader(stringReader))
            {
                // Skips everything before the ListBucketResult root element.
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "ListBucketResult")
                        {
                            break;
                        }
                    }
                }
                
                // Reads until the root's end tag and acts only on element starts, element ends and
                // text nodes.
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.EndElement)
                    {
                        if (xmlReader.Name == "ListBucketResult")
                        {
                            break;
                        }
                    }
                    
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "Contents")
                        {
                            contents.Add(new Dictionary<string, string>());
                            isContents = true;
                        }
                        else
                        {
                            // Remembers the most recently opened element name and stores the next
                            // text node under it, so nested elements inside Contents end up flat
                            // under their own names.
                            element = xmlReader.Name;
                        }
                    }
                    else if (xmlReader.NodeType == XmlNodeType.EndElement)
                    {
                        if (xmlReader.Name == "Contents")
                        {
                            isContents = false;
                        }
                    }
                    else if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        string value = xmlReader.Value;
                        
                        if (isContents)
                        {
                            Dictionary<string,string> content = contents[contents.Count-1];
                            // Each name may appear only once per Contents entry, because Add
                            // throws on a repeated key.
                            content.Add(element, value);
                        }
                        else
                        {
                            // Text outside Contents, such as IsTruncated, goes to info.
                            info.Add(element, value);
                        }
                    }
                }
            }
        }
    }

    #endregion
}
