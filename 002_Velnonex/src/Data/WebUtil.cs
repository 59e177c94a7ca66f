/*
 * Starts an asynchronous web request and hands the result to a receiver. The request and receiver
 * travel together as the async state, and one shared static callback ends the request and forwards
 * the response.
 */
using System;
using System.Net;

namespace Velnonex.Data {
	public class WebUtil {
		private static AsyncCallback _callback = new AsyncCallback(CallBackRoot);
		public static IAsyncResult AsyncRequest(WebRequest req, IWebResponseReceiver receiver) {
			return req.BeginGetResponse(_callback, new Tag(req, receiver));
		}

		private class Tag {
			public IWebResponseReceiver _receiver;
			public WebRequest _request;
			public Tag(WebRequest req, IWebResponseReceiver rec) {
				_request = req;
				_receiver = rec;
			}
		}

		private static void CallBackRoot(IAsyncResult result) {
			Tag tag = (Tag)result.AsyncState;
			try {
				WebResponse res = tag._request.EndGetResponse(result);
				tag._receiver.OnResponse(res);
			} catch (Exception e) {
				WebException web = e as WebException;
				if (web != null)
					tag._receiver.OnResponse(web.Response);
			}
		}
	}
}
