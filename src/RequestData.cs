/*
 * Base for web-service requests. Subclasses fill a key-value map. Text or Data then adds the token
 * fields through PrepareData, followed by the client platform, a UTC timestamp and a signature.
 * The signature is a Base64 SHA-1 hash of every current entry followed by the client key, so every
 * field must be set before it is computed. Text yields a URL-encoded query string, with lists and
 * dictionaries sent as JSON. Data yields the same pairs unencoded as a string map.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;
using HTTP;


public abstract class RequestData {
    private Dictionary<string, object> mData = new Dictionary<string, object>();
    
    /// <summary>
    /// Reading a missing key returns null instead of throwing, and writing adds or replaces the
    /// entry.
    /// </summary>
    protected object this[string key] {
        get {
            if(mData.ContainsKey(key)) { 
                return mData[key];
            }
            
            return null;
        }
        
        set {
            if(mData.ContainsKey(key)) {
                mData[key] = value;
            } else {
                mData.Add(key, value);
            }
        }
    }
    
    protected abstract void PrepareData();
    
    public string Text {
        get {
            PrepareData();
            this["client_platform"] = 	        "android";
            // The whole-second UTC timestamp is set before signing, so it is covered by the
            // signature.
            this["timestamp"] = 	        DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
            this["signature"] = 	        GenerateSignature();
            
            string text = string.Empty;
            
            foreach(string key in mData.Keys) {
                text += "&" + key + "=";
                
                if(mData[key] is IList || mData[key] is IDictionary) {
                    text += URL.Encode(Json.Serialize(mData[key]));
                } else {
                    text += URL.Encode(mData[key].ToString());
                }
            }
            
            // The map always holds at least the three fields just added, so the string is never
            // empty here. For example, level=3 and package=A become level=3&package=A once the
            // leading ampersand is dropped.
            text = text.Substring(1);
            return text;
        }
    }
    
    public Dictionary<string, string> Data {
        get {
            PrepareData();
            this["client_platform"] = 	        "android";
            this["timestamp"] = 	        DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
            this["signature"] = 	        GenerateSignature();
            
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            
            foreach(string key in mData.Keys) {
                if(mData[key] is IList || mData[key] is IDictionary) {
                    string serializedValue = Json.Serialize(mData[key]);
                    dictionary.Add(key, serializedValue);
                } else {
                    string value = mData[key].ToString();
                    dictionary.Add(key, value);
                }
            }
            
            return dictionary;
        }
    }
    
    private string GenerateSignature() {
        
        string text = string.Empty;
        foreach(string key in mData.Keys) {
            // Each entry is written as key=value followed by a semicolon and space, in the map's
            // enumeration order, a list or dictionary as the JSON that is sent. The client key comes last.
            text += key + "=" + (mData[key] is IList || mData[key] is IDictionary ? Json.Serialize(mData[key]) : mData[key]) + "; ";
        }
        
        text += "key=" + WebServiceManager.Instance.ClientKey;
        
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        SHA1 sha1 = new SHA1CryptoServiceProvider();
        byte[] hash = sha1.ComputeHash(bytes);
        string base64 = Convert.ToBase64String(hash);
        return base64;
    }
}
