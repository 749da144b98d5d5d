/*
 * Keeps a long-poll connection to an XML-RPC server. handleConnection posts a longPollRequest and
 * blocks until the server answers, times out or fails, then posts the next one, until cancel sets
 * the terminate flag. initRequest builds each POST, and handleResponse decodes a reply and passes
 * its value to notifyDataAvailable. The outcome of each round is kept in _resStat and reported to
 * the server with the following request. _req, _reqTime, _currentUnit and _pendingRequests are
 * overwritten on every round, so only the request in flight is tracked.
 */
using CookComputing.XmlRpc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Threading;

namespace AlnoLio {

	public class BWLongPollChannel : BWBaseChannel {
		/// <summary>
		/// Outcome of the previous poll. The next request sends it as a number in the
		/// prev-response-status header and as its name in the command arguments; after a timeout,
		/// for example, the header is 1 and the argument is Timeout.
		/// </summary>
		private enum ResStat {
			Success = 0,
			Timeout = 1,
			RpcFault = 2,
			Closed = 3,
			Unknown = 255
		}

		private int _timeout;
		private WebRequest _req;
		private DateTime _reqTime;

		bool _terminate = false;
		List<BWCmdEntry> _pendingRequests = new List<BWCmdEntry>();

		XmlRpcRequestSerializer _reqser = new XmlRpcRequestSerializer();
		XmlRpcResponseDeserializer _rsdes = new XmlRpcResponseDeserializer();

		ManualResetEvent _responseProcessed = new ManualResetEvent(false);
		ResStat _resStat = ResStat.Success;
		BWCmdUnit _currentUnit = null;

		public BWLongPollChannel(int timeout) {
			_timeout = timeout;
		}

		protected override void handleConnection() {
			BWLog.dbgFileLog("handleConnection() start...");
			notifyResponsive();
			do {
				try {
					_req = WebRequest.Create(_uri);
					initRequest(_req, true);
					// Taken after initRequest has already written the request body, so the latency
					// passed on in handleResponse leaves out serialization and upload.
					_reqTime = DateTime.Now;
					BWLog.logHttpRequest(_req);
					using (WebResponse webRes = _req.GetResponse()) {
						BWLog.logHttpResponse(webRes);
						// Check header status code. Especially HTTP code: 502 = Proxy Error, 504 = Time out 
						if (webRes is HttpWebResponse) {
							HttpStatusCode code = ((HttpWebResponse)webRes).StatusCode;
							if (code != HttpStatusCode.OK) {
								// A non-OK status is only logged; _resStat keeps its previous
								// value and the loop polls again.
								BWLog.error("Bad LongPoll status code: " + ((HttpWebResponse)webRes).StatusCode);
							} else {
								handleResponse(webRes);
							}
						} else {
							// Other WebRequest - eg. File request
							handleResponse(webRes);
						}
					}
				} catch (WebException ex) {
					BWLog.error("LongPoll exception", ex);
					switch (ex.Status) {
						case WebExceptionStatus.ConnectionClosed: {
								_resStat = ResStat.Closed;
							}
							break;
						case WebExceptionStatus.ProtocolError: {
								if (ex.Response is HttpWebResponse) {
									HttpWebResponse webRes = ex.Response as HttpWebResponse;
									// http504
									if (webRes.StatusCode == HttpStatusCode.GatewayTimeout) {
										// can be set for gateway timeout http 504 to allow client application to exit 
										if (BWConfig.Com.getValue(false, "xmlrpc", "exitOn504")) {
											// Returning here skips the final notifyClosed(Ok).
											// Without exitOn504 the else branch reports
											// CommUnrecoverableError, but the loop still goes on
											// polling.
											notifyClosed((int)webRes.StatusCode); //can be CommTerminationType.CommUnrecoverableError=-504); 
											return;
										} else {
											notifyClosed(CommTerminationType.CommUnrecoverableError);
										}
									}
								}
							}
							break;

						case WebExceptionStatus.Timeout: {
								_resStat = ResStat.Timeout;
							}
							break;
						default: {
								// e.g. ConnectFailure, NameResolutionFailure, ProxyNameResolutionFailure, ReceiveFailure, RequestCanceled, PipelineFailure, SendFailure	
								_resStat = ResStat.Unknown;
							}
							break;
					}
				} catch (XmlRpcFaultException ex) {
					BWLog.error("LongPoll exception", ex);
					// Only -771 closes the channel and ends the polling; other fault codes are logged
					// and polling continues with _resStat unchanged.
					switch (ex.FaultCode) {
						case BWController.COMM_LOST:          //Communication Lost Shuting down client application
							notifyClosed(ex.FaultCode);
							return;
					}
				} catch (XmlRpcException ex) {
					BWLog.error("LongPoll exception", ex);
				} catch (ProtocolViolationException ex) {
					BWLog.error("LongPoll exception", ex);
					_resStat = ResStat.Unknown;
				} catch (Exception ex) {
					BWLog.error("LongPoll exception", ex);
					_resStat = ResStat.Unknown;
				}

			} while (!_terminate);
			BWLog.dbgFileLog("handleConnection() end.");

			// Reached only after cancel has set _terminate; the return paths above report their
			// own close code instead.
			notifyClosed(CommTerminationType.Ok);
		}

		public override BWCmdUnit getCurrentUnit() {
			return _currentUnit;
		}

		public override void pushRequest(BWCmdEntry ce) {
			_pendingRequests.Add(ce);
		}

		public override bool hasPendingRequests() {
			return _pendingRequests.Count > 0;
		}
		////////////////////////////////////////////////////////////////////////////////////////
		// Private utilities
		private void initRequest(WebRequest req, Boolean xmlrpc) {
			BWLog.dbgFileLog("initRequest() start...");
			if (_req is HttpWebRequest) {
				HttpWebRequest h_req = req as HttpWebRequest;
				h_req.Timeout = _timeout;
				h_req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
				h_req.Headers.Add("prev-response-status", ((int)_resStat).ToString());

				BWNetUtils.applyCookies(req, _ses);
			}

			if (xmlrpc) {
				req.Method = "POST";
				// Each new poll discards queued entries and starts a new command unit with a fresh
				// Guid, which also goes out in the Request-ID header.
				_pendingRequests.Clear();
				_currentUnit = new BWCmdUnit(BWCmdEntry.createCmd(this, BWLog.MTH_COMET), Guid.NewGuid());
				XmlRpcRequest xreq;
				if (BWSubsys.USE_GUI_STATE) xreq = new XmlRpcRequest("bws.execStateCmd", new Object[] { _ses.SessionID, _ses.createGuiStateTag(), "longPollRequest", new Object[] { _resStat.ToString() } });
				else xreq = new XmlRpcRequest("bws.execCmd", new Object[] { _ses.SessionID, "longPollRequest", new Object[] { _resStat.ToString() } });

				// Set unique Request-ID as header, before writing starts
				if (_req is HttpWebRequest) {
					HttpWebRequest h_req = req as HttpWebRequest;
					h_req.Headers.Add("Request-ID", _currentUnit.Id.ToString());
					h_req.ContentType = "text/xml";
				}
				// Disposing the stream completes the body; the later GetResponse call in
				// handleConnection then waits for the server's answer.
				using (Stream out_strm = req.GetRequestStream()) {
					_reqser.SerializeRequest(out_strm, xreq);
				}
			}
			BWLog.dbgFileLog("initRequest() end.");
		}

		private void handleResponse(WebResponse res) {
			// A reply with no declared length (ContentLength 0, or -1 when unknown) is ignored and
			// leaves _resStat as it was.
			if (res.ContentLength > 0) {
				DateTime tLocal = DateTime.Now;
				// Response from the server is a good acknowledgement sent to the next target
				_pendingRequests.Clear();
				using (Stream in_strm = res.GetResponseStream()) {
					try {
						XmlRpcResponse xres = _rsdes.DeserializeResponse(in_strm, typeof(object));
						// The second argument is the round trip in milliseconds: a request sent at
						// time t whose reply is handled 2.5 s later gives 2500.
						notifyDataAvailable(xres.retVal, (int)((tLocal - _reqTime).TotalMilliseconds));
						_resStat = ResStat.Success;
					} catch (XmlRpcInvalidXmlRpcException ex) {
						_resStat = ResStat.RpcFault;
						// Logs only what the deserializer left unread in the stream.
						using (StreamReader strmRdr = new StreamReader(in_strm)) {
							BWLog.error("Invalid XmlRpcResponse format\n[" + strmRdr.ReadToEnd() + "]", ex);
						}
					}
				}
			}
		}

		public override Boolean useCmdCycles() {
			return false;
		}

		public override BWChannelType getType() {
			return BWChannelType.longpoll;
		}

		public override void cancel() {
			// Aborting the in-flight request makes a blocked GetResponse throw a WebException. The
			// loop catches it, then sees _terminate and exits.
			_terminate = true;
			if (_req != null) {
				_req.Abort();
			}
		}
	}
}
