/*
 * Builds one HTTP request and runs it as a Unity coroutine, handing the outcome to a callback as a
 * Response. Callers chain AddField/AddFields or SetJsonBody plus AddHeader, then iterate Start; a
 * request carries form fields or a raw body, not both, as each setter throws if the other is
 * already set. Start picks PUT for a body, POST for a form and GET otherwise, polls the transfer
 * each frame, and rereads CurrentState, which Cancel and Abort can change from outside between
 * frames.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;
using System.Runtime.InteropServices;
using UnityEngine.Networking;
using UnityEngine.Serialization;

namespace EVVONEX.Server
{
	public class Request
	{
		public enum State
		{
			Pending,
			Started,
			Completed,
			Cancelled,
			Aborted
		}

		/// <summary>
		/// Goes from Pending to Started in Start, then to Completed when the transfer finishes, or
		/// to Cancelled or Aborted through Cancel or Abort.
		/// </summary>
		public State CurrentState { get; private set; }
		public bool Cancelled { get { return this.CurrentState == State.Cancelled; } }
		public bool Running { get { return this.CurrentState == State.Started; } }
		public string URL {	get { return _url; } }

		public TimeSpan Delay;

		private Dictionary<string, string> _headers;
		
		private WWWForm _form;
		private byte[] _body;
		
		private string _url;


		public Request(string url_, bool gzip_ = true)
		{
			_url = url_;
			CurrentState = State.Pending;
		}


		public Request AddField(string key_, string value_)
		{
			if (_body != null){
				throw new InvalidOperationException("Cannot AddField to form when body is set.");
			}

			// A null or empty key or value is dropped without error and creates no form, so a
			// request whose fields are all empty still goes out as a GET.
			if (string.IsNullOrEmpty(value_) || string.IsNullOrEmpty(key_))
				return this;

			_form = _form ?? new WWWForm ();
			_form.AddField (key_, value_);
			return this;
		}

		public Request AddFields(string key, params string[] values) {
			if (_body != null){
				throw new InvalidOperationException("Cannot AddField to form when body is set.");
			}
			
			foreach (string value in values) {
				AddField(key, value);
			}
			
			return this;
		}

		public Request AddFields(string key, IEnumerable<string> values) {
			if (_body != null){
				throw new InvalidOperationException("Cannot AddField to form when body is set.");
			}
			
			foreach (string value in values) {
				AddField(key, value);
			}
			
			return this;
		}

		// Add body as JSON encoded UTF8
		public Request SetJsonBody(object body_) {
			if (_form != null){
				throw new InvalidOperationException("Cannot SetJsonBody while using form fields.");
			}
			// Marks the body as JSON; Start sends any body with PUT, not POST.
			AddHeader("Content-Type", "application/json");
			string body = Json.Serialize (body_, false);
			_body = System.Text.Encoding.UTF8.GetBytes (body);
			return this;
		}

		public Request AddHeader(string key, string value) {
			_headers = _headers ?? new Dictionary<string, string> ();
			_headers[key] = value;
			return this;
		}

#region Start
		public IEnumerator Start(Action <Response> callback_)
		{
			if (this.Running)
			{
				// Only a request currently in Started is rejected; a Completed, Cancelled or
				// Aborted one can be started again.
				throw new InvalidOperationException(string.Format("Request ({0}) is already running.", _url)); 
			}
			// Set unconditionally, so a Cancel or Abort made before Start is overwritten; only
			// those made during the delay or the transfer reach the checks below.
			this.CurrentState = State.Started;

			if(this.Delay > TimeSpan.Zero)
			{
				yield return new WaitForSeconds((float) this.Delay.TotalSeconds);
			}

			// A Cancelled request still reports an error Response to the callback; an Aborted one
			// ends without calling it.
			if (CurrentState == State.Aborted || CurrentState == State.Cancelled)
			{
				if (callback_ != null && CurrentState == State.Cancelled)
				{
					callback_ (new Response (this, null, null, "Cannot connect to host. Request was cancelled."));
				}
				yield break;
			}
			
			// start request
			UnityWebRequest webReq;
			if (_body != null) {
				webReq = UnityWebRequest.Put(_url, _body);
			} else if (_form != null) {
				webReq = UnityWebRequest.Post(_url, _form);
			} else {
				// GET
				webReq = UnityWebRequest.Get(_url);
			}
			webReq.chunkedTransfer = false;

			// Added before the headers are copied, which also makes _headers non-null for
			// AddHeadersToWebRequest.
			AddHeader("Accept-Encoding", "identity");
			
			// Add headers
			AddHeadersToWebRequest(webReq);
			
			UnityWebRequestAsyncOperation asyncOp = webReq.SendWebRequest();
			
			// wait until done
			while (CurrentState != State.Aborted && CurrentState != State.Cancelled) 
			{
				// Checked once per frame; a Cancel or Abort between frames ends the wait, and the
				// transfer is then aborted below.
				if( asyncOp.isDone == true )
				{
					this.CurrentState = State.Completed;
					break;
				}

				yield return null;
			}   
			if (CurrentState == State.Aborted || CurrentState == State.Cancelled)
			{
				System.Console.WriteLine("About to Dispose.  " + _url );
				webReq.Abort();
			}

			// finish request
			if (callback_ != null && CurrentState != State.Aborted) 
			{
				Response res;

				// Cancelled?
				if (CurrentState == State.Cancelled) {
					res = new Response (this, null, null, "Cannot connect to host. Request was cancelled.");
				// Success?
				} else if (string.IsNullOrEmpty(webReq.error)) {
					res = new Response (this, webReq.downloadHandler.text, webReq.GetResponseHeaders(), null);
				// In the error case, GetResponseHeaders returns null.
				} else {
					res = new Response (this, null, webReq.GetResponseHeaders(), webReq.error);
				}

				// catch 'gone' for versioning errors
				if(webReq.responseCode == (int)HttpStatusCode.Gone)
				{
					// A 410 Gone status is forced to a server error with that code, whatever the
					// branch above chose.
					res.Error = Response.ErrorType.Server;
					res.ErrorResponseCode = (int)HttpStatusCode.Gone;
				}

				callback_ (res);
			}

			webReq.Dispose();
		}
#endregion

		private void AddHeadersToWebRequest(UnityWebRequest webReq)
		{
			foreach (var pair in _headers) {
				webReq.SetRequestHeader(pair.Key, pair.Value);
			}
		}
		
		public void Abort()
		{
			if (CurrentState != State.Completed)
			{
				CurrentState = State.Aborted;
			}
		}

		public void Cancel()
		{
			if (CurrentState != State.Completed)
			{
				CurrentState = State.Cancelled;
			}
		}
		
		public override string ToString ()
		{
			return string.Format ("Request: {0}, {1}", _url, this.CurrentState.ToString());
		}
	}
}
