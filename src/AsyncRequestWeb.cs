/*
 * Fetches one URL synchronously on top of the asynchronous HttpWebRequest API. The constructor
 * starts the request, then blocks on a ManualResetEvent until a callback signals success, failure
 * or timeout. RespCallback obtains the response and starts a chain of ReadCallBack calls, which
 * copy the body into a memory stream in 2048-byte pieces. The shared RequestState carries the
 * request, response and buffers between threads, and _Error carries an exception back to the
 * waiting constructor. WebStream then hands out the stored body and decompresses gzip or deflate
 * content when it is read.
 */
namespace BlogReader
{
	using System;
	using System.Net;
	using System.Text;
	using System.IO;
	using System.Threading;
	using System.Xml.XPath;
	using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
	using ICSharpCode.SharpZipLib.GZip;
	//状态监视器
	public class AsyncRequestWeb
	{
		// State object for reading client data asynchronously 
		public class RequestState
		{   
			/// <summary>
			/// The receive buffer is reused by every BeginRead; only the byte count returned by
			/// EndRead is valid in it.
			/// </summary>
			public byte[] BufferRead;
			public HttpWebRequest webRequest;
			public HttpWebResponse webResponse;
			public Stream streamResponse;
			/// <summary>
			/// Collects the whole response body, which the constructor keeps as _WebStream.
			/// </summary>
			public Stream streamRequest = new MemoryStream();
	       
			public RequestState()
			{
				BufferRead = new byte[BUFFER_SIZE];
				webRequest = null;
				streamResponse = null;
			}
		} 
		private const int BUFFER_SIZE = 2048;
		private const int _DefaultTimeout = 60*1000;
		/// <summary>
		/// Starts unsignaled and is never reset, so each instance serves exactly one request.
		/// </summary>
		private ManualResetEvent _ManualResetEvent = new ManualResetEvent(false);
		private Stream _WebStream;
		private RequestState requestState = null;
		private Exception _Error = null;
		
		/// <summary>
		/// Becomes false only when the response status description is "Not Modified".
		/// </summary>
		public bool IsModified = true;

		private string encoding = "";

		public AsyncRequestWeb(string url,DateTime lastModified)
		{
			try
			{
				HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
				if (AppSetting.Proxy.Address!=null)
					webRequest.Proxy = new WebProxy(AppSetting.Proxy.Address,AppSetting.Proxy.Port);
				webRequest.Timeout = _DefaultTimeout;
				// Sends If-Modified-Since so an unchanged feed can answer 304.
				webRequest.IfModifiedSince = lastModified;
				// A 3xx reply is returned as the response itself instead of being followed.
				webRequest.AllowAutoRedirect = false;
				// Asks for compressed content; WebStream undoes the compression using
				// ContentEncoding.
				webRequest.Headers.Add("Accept-Encoding","gzip, deflate");
				if (webRequest.Proxy == null)
				{
					webRequest.KeepAlive = false;
					webRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();
					webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
				}
				requestState = new RequestState();
				requestState.webRequest = webRequest;
				IAsyncResult result  = webRequest.BeginGetResponse(new AsyncCallback(RespCallback),requestState);
				// After 60 seconds without a response, TimeoutCallback runs once with timedOut
				// true; the registration fires only once.
				ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle,new WaitOrTimerCallback(TimeoutCallback),webRequest,_DefaultTimeout,true);
				// Has no limit of its own; a callback or the timeout registration must set the
				// event.
				_ManualResetEvent.WaitOne();
				// No response: the request failed or timed out.
				if (requestState.webResponse == null) throw _Error != null ? _Error : new WebException("操作已超时。", WebExceptionStatus.Timeout);
				// Compares the description text, so a 304 response stored by RespCallback's error
				// path also clears IsModified.
				if (requestState.webResponse.StatusDescription.Equals("Not Modified")) IsModified = false;
				encoding = requestState.webResponse.ContentEncoding;
				requestState.webResponse.Close();
				// The position of this stream is at its end after writing; WebStream rewinds it.
				_WebStream = requestState.streamRequest;
			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				// Always closes the response stream and aborts the request. streamRequest is left
				// open, so _WebStream stays readable.
				FinalizeWebRequest(requestState);
			}
		}

		/// <summary>
		/// Is static and tolerates null and repeated calls, because the constructor, the timeout
		/// and both callbacks all call it.
		/// </summary>
		private static void FinalizeWebRequest(RequestState requestState)
		{         
			if (requestState == null)
				return;
			if (requestState.streamResponse != null)
				requestState.streamResponse.Close();
			if (requestState.webResponse != null)
			{
				requestState.webResponse.Close();
				requestState.webResponse = null;
			}
			if (requestState.webRequest != null)
			{
				if (requestState.webRequest.Credentials !=null)requestState.webRequest.Credentials = null;
				requestState.webRequest.Abort();
			}
		}

		public Stream WebStream
		{
			get
			{
				if (_WebStream.CanSeek) _WebStream.Seek(0, SeekOrigin.Begin);

				Stream stmTemp = null;
				Stream strmSource = _WebStream; 
				//GZip
				bool first = true;
				
				// Encoding names are compared case-sensitively; any other value, including empty,
				// returns the raw body.
				if (encoding.Equals("deflate")) 
					stmTemp = new InflaterInputStream(strmSource);
				else if (encoding.Equals("gzip")) 
					stmTemp = new GZipInputStream(strmSource);

				if (stmTemp == null)
					return _WebStream;

				MemoryStream outStream = null;
				// Runs at most twice. For deflate, a failed first pass rewinds the source and
				// retries with an inflater built with nowrap true, since deflate bodies may come
				// with or without the zlib header. Each pass starts a new outStream, which
				// discards partial output.
				while (true) 
				{
					outStream = new MemoryStream();
					try {

						int size = 4096;
						byte[] buffer = new byte[4096];
						while (true) 
						{
							size = stmTemp.Read(buffer, 0, size);
							if (size > 0) 
								outStream.Write(buffer, 0, size);
							else
								break;
						};
						break;
					} catch (ICSharpCode.SharpZipLib.SharpZipBaseException) {
						if (first && encoding.Equals("deflate")) {
							strmSource.Seek(0,System.IO.SeekOrigin.Begin);
							stmTemp = new InflaterInputStream(strmSource, new ICSharpCode.SharpZipLib.Zip.Compression.Inflater(true));
							first = false;
						} else
							throw;
					} 
				}           

				outStream.Seek(0, System.IO.SeekOrigin.Begin);
				return outStream;
			}
		}

		/// <summary>
		/// A response that completes in time calls this with timedOut false, which does nothing. On
		/// a timeout, the request is aborted and the constructor is released; it then throws a
		/// timeout WebException because no response was stored.
		/// </summary>
		private void TimeoutCallback(object state, bool timedOut)
		{
			if (timedOut)
			{
				FinalizeWebRequest(requestState);
				_ManualResetEvent.Set();
			}
		}
		
		/// <summary>
		/// Runs when the response headers arrive. On success it only starts the read chain;
		/// ReadCallBack sets the event later.
		/// </summary>
		private void RespCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				// State of request is asynchronous.
				RequestState myRequestState = (RequestState)asynchronousResult.AsyncState;
				HttpWebRequest myHttpWebRequest = myRequestState.webRequest;                

				myRequestState.webResponse = (HttpWebResponse)myHttpWebRequest.EndGetResponse(asynchronousResult);

				Stream responseStream = myRequestState.webResponse.GetResponseStream();            
				myRequestState.streamResponse = responseStream;
				responseStream.BeginRead(myRequestState.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), myRequestState);
			}
			catch (Exception e)
			{   
				_Error = e;
				FinalizeWebRequest(requestState);
				// A 304 can come as an error that carries the Not Modified response.
				WebException we = e as WebException;
				// EndGetResponse throws WebException for a 304. Keeping that response lets the
				// constructor report Not Modified instead of throwing.
				if (we != null && we.Response is HttpWebResponse && ((HttpWebResponse)we.Response).StatusCode == HttpStatusCode.NotModified)
					requestState.webResponse = (HttpWebResponse)we.Response;
				// Signal waiting thread
				_ManualResetEvent.Set();
			}
		}
		
		/// <summary>
		/// Each completed read appends its bytes and issues the next BeginRead. A read of zero
		/// bytes marks the end of the body and releases the constructor.
		/// </summary>
		private void ReadCallBack(IAsyncResult asyncResult)
		{
			try
			{
				RequestState myRequestState = (RequestState)asyncResult.AsyncState;
				Stream responseStream = myRequestState.streamResponse;
				int read = responseStream.EndRead( asyncResult );
				// Store the data read and continue reading.
				if(read > 0)
				{
					myRequestState.streamRequest.Write(myRequestState.BufferRead,0,read);
					responseStream.BeginRead(myRequestState.BufferRead,0,BUFFER_SIZE,new AsyncCallback(ReadCallBack),myRequestState);
					return;
				}
				else
				{  
					responseStream.Close();                    
					// Signal waiting thread
					_ManualResetEvent.Set();
				}

			}
			catch (Exception e)
			{   
				_Error = e;
				FinalizeWebRequest(requestState);
				_ManualResetEvent.Set();
			}
		}
	}
}
