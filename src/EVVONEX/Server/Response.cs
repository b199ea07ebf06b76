/*
 * Turns raw request output (text, headers and an error string) into a classified Response. The
 * constructor sets the error type, parses an HTTP status code from the error text or JSON from the
 * body, and lowercases header names. The Verify and TryGet methods then let callers check the
 * result and pull typed values from the JSON object, reporting problems through optional error
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EVVONEX.Session;
using UnityEngine;
using MiniJSON;

namespace EVVONEX.Server
{
    public class Response
    {
        /// <summary>
        /// Stays None only when headers arrived, there is no error string, the request was not
        /// cancelled, and the body has no "error" key.
        /// </summary>
        public ErrorType Error;
        public string ErrorMessage;
        public int ErrorResponseCode;
        public string Text;
        public object Data;
        public string ErrorHash;
        public Dictionary<string, object> JSONObject;
        public Request Request;

        public enum ErrorType
        {
            None,
            Connection,
            Cancelled,
            Transport,
            Server
        }
        
        public Response(Request req, string responseText, Dictionary<string, string> responseHeaders, string error)
        {
            ErrorMessage = error;
            Request = req;
            Text = responseText;
            // A response without headers counts as a connection failure even when an error string
            // is present.
            if (responseHeaders == null || responseHeaders.Count == 0)
            {
                Error = ErrorType.Connection;
            }
            else
            {
                if (String.IsNullOrEmpty(error))
                {
                    if (req.Cancelled)
                    {
                        Error = ErrorType.Cancelled;
                    }
                }
                else
                {
                    // The error text is lowercased only for keyword matching. ErrorMessage keeps
                    // the original text.
                    error = error.ToLower();
                    
                    // Messages about host resolution, connecting to a host, hostnames or being
                    // offline count as connection errors. Any other error text counts as a
                    // transport error.
                    if (error.Contains("resolve host") || error.Contains("connect to host") || error.Contains("hostname") || error.Contains("offline") || error.Contains("resolving"))
                    {
                        Error = ErrorType.Connection;
                    }
                    else
                    {
                        Error = ErrorType.Transport;
                    }
                }
            }

            ResponseHeaders = new Dictionary<string, string>();
            if (responseHeaders != null)
            {
                foreach (KeyValuePair<string, string> kvp in responseHeaders)
                {
                    // Keys are stored lowercased, and GetResponseHeader lowercases its key too, so
                    // header lookups ignore case.
                    ResponseHeaders[kvp.Key.ToLower()] = kvp.Value;
                }
            }

            // Any exception in this block is swallowed, leaving the fields as they stood when it
            // was thrown.
            try
            {
                if (IsError)
                {
                    // Takes a leading three-digit code that starts with 3, 4 or 5. For example,
                    // "503 Service Unavailable" gives 503. Text without such a prefix leaves
                    // ErrorResponseCode at 0.
                    Match m = Regex.Match(ErrorMessage, "^([345][0-9][0-9])");
                    if (m.Success)
                    {
                        int.TryParse(m.Captures[0].Value, out ErrorResponseCode);
                    }
                }
                else if (Text != null && Text.Length > 0)
                {
                    Data = Json.Deserialize(Text);
                    // JSONObject is set only when the top-level JSON value is an object. Arrays
                    // and scalars stay available only through Data.
                    JSONObject = Data as Dictionary<string, object>;
                    if ((JSONObject != null) && JSONObject.ContainsKey("error"))
                    {
						ErrorMessage = JSONObject["error"].ToString();
                        // A successful transport that carries an "error" key becomes a Server
                        // error. Because the code is parsed only in the error branch above,
                        // ErrorResponseCode stays 0 here.
                        Error = ErrorType.Server;
                        
                        if (JSONObject.ContainsKey("error_hash"))
                        {
                            ErrorHash = JSONObject["error_hash"].ToString();
                        }

                        Debug.Log("Server error: " + ErrorMessage + "  Error hash: " + ErrorHash);
                    }
                }
            }
            catch {}
        }
        
        public bool IsError
        {
            get { return Error != ErrorType.None; }
        }

        public Dictionary<string, string> ResponseHeaders
        {
            get;
            private set;
        }

        public override string ToString()
        {
            if (IsError)
            {
                if (Request != null)
                    return string.Format("[Response]: '{0}'  {1} Error: {2}", Request.URL, Error, ErrorMessage);
                else
                    return string.Format("[Response]: {0} Error: {1}", Error, ErrorMessage);
            }
            return string.Format("[Response]: {0}", Text);
        }

        public string GetResponseHeader(string key, string default_ = null)
        {
            string value;
            if (!ResponseHeaders.TryGetValue(key.ToLower(), out value))
            {
                value = default_;
            }
            return value;
        }

        #region Verify Methods

        // Verify Methods

        public bool VerifyNoError(string methodName, Action<Error> onError = null)
        {
            // Hands callers an Error built from this response and returns false, so the caller can
            // stop early.
            if (IsError)
            {
                Error err = new Error(this, methodName);
                if (onError != null)
                {
                    onError(err);
                }
                return false;
            }

            return true;
        }

        public bool VerifyNoError(string methodName, Action<string> onError)
        {
            if (IsError)
            {
                Error err = new Error(this, methodName);
                if (onError != null)
                {
                    // Passing an Error to an Action<string> relies on Error converting implicitly
                    // to string.
                    onError(err);
                }
                return false;
            }

            return true;
        }

        public bool VerifyJsonObject(string methodName, Action<Error> onError = null)
        {
            // Fails both for bodies that are not JSON objects and for any error response, since
            // errors skip JSON parsing.
            if (JSONObject == null)
            {
                Error err = new Error("response not valid JSON object.", methodName);
                Debug.Log(err.ToString());

                if (onError != null)
                {
                    onError(err);
                }

                return false;
            }

            return true;
        }

        public bool VerifyJsonObject(string methodName, Action<string> onError)
        {
            if (JSONObject == null)
            {
                Error err = new Error("response not valid JSON object.", methodName);
                if (onError != null)
                {
                    onError(err);
                }
                return false;
            }

            return true;
        }

        static string BuildTryGetErrorMessage<T>(object item, string objName, string objDesc)
        {
            // For example, a missing "user" key described as "profile" gives "response missing
            // profile ('user')". A value of the wrong type names both the expected type and the
            // actual type.
            return item != null ?
                string.Format("response {0} ('{1}') is not a {2} it is {3}", objDesc, objName, typeof(T), item.GetType()) :
                string.Format("response missing {0} ('{1}')", objDesc, objName);
        }

        public bool TryGetObject<T>(string methodName, Action<Error> onError, ref T obj, string objName, string objDesc, bool logAsError = true) where T : class
        {
            // Without a JSON object this returns false without calling onError.
            if (JSONObject == null)
            {
                return false;
            }

            object objInResponse;
            // The as-cast assigns obj even when it fails, so on a type mismatch obj is left null.
            if (JSONObject.TryGetValue(objName, out objInResponse) && ((obj = objInResponse as T) != null))
            {
                return true;
            }
            
            string errMsg = BuildTryGetErrorMessage<T>(objInResponse, objName, objDesc);
            Error err = new Error(errMsg, methodName);

            if (onError != null)
            {
                onError(err);
            }

            return false;
        }

        public bool TryGetValue<T>(string methodName, Action<Error> onError, ref T obj, string objName, string objDesc, bool logAsError = true) where T : struct
        {
            if (JSONObject == null)
            {
                return false;
            }

            object objInResponse;
            // The is-test requires the exact boxed type, so a JSON number parsed as a different
            // numeric type fails here rather than being converted.
            if (!JSONObject.TryGetValue(objName, out objInResponse) || objInResponse is T == false)
            {
                string errMsg = BuildTryGetErrorMessage<T>(objInResponse, objName, objDesc);
                Error err = new Error(errMsg, methodName);

                if (onError != null)
                {
                    onError(err);
                }

                return false;
            }

            obj = (T)objInResponse;
            return true;
        }

        /// <summary>
        /// A quiet lookup: a missing key, a wrong type or no JSON object all return false, leave
        /// obj untouched, and report nothing.
        /// </summary>
        public bool TryGetValueOpt<T>(ref T obj, string objName) where T : struct
        {
            object tmpObj = null;
            if ((JSONObject != null) && JSONObject.TryGetValue(objName, out tmpObj) && tmpObj is T)
            {
                obj = (T)tmpObj;
                return true;
            }

            return false;
        }

        #endregion
    }
}
