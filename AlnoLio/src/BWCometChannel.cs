/*
 * Keeps one long-lived web request open to the server and turns its response stream into incoming
 * messages. handleConnection builds an uncached request with session cookies and a raised
 * connection limit, blocks until the response arrives, picks the text encoding and then reads
 * until the stream ends. Raw mode splits text on zero bytes, while the compressed modes read
 * length-prefixed frames; each message goes to notifyDataAvailable. The channel always ends in
 * close with a reason, and cancel sets a flag and aborts the request so the resulting exception
 * ends as a normal close. write and cancel use the request created in handleConnection, so they
 * need it to have run first.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Text;

namespace AlnoLio {
    public class BWCometChannel : BWBaseChannel {

        /// <summary>
        /// Lower bound for the service point's connection limit, e.g. a limit of 2 becomes 5 while
        /// a limit of 8 is kept.
        /// </summary>
        private const int MIN_SP_CHANNELS = 5;
        /// <summary>
        /// Used to decode raw text when the response names no charset, and always to encode strings
        /// passed to write.
        /// </summary>
        public static Encoding DEF_ENC;
        static BWCometChannel() {
            DEF_ENC = Encoding.Default;
        }
        #region Private stuff

        /// <summary>
        /// Once set, read data is no longer reported and a failing read is not logged as a broken
        /// connection.
        /// </summary>
        private bool				_canceled = false;
        private WebRequest			_request;
        private WebResponse			_response;
        private Stream				_requestStream;
        private Stream				_responseStream;
        /// <summary>
        /// Reused for every raw read, so one Read call returns at most 4096 bytes.
        /// </summary>
        private byte[]				_rData = new byte[4096];

        #endregion

        #region Interface IBWChannel

        override public bool useCmdCycles() {
            return true;	// double channels
        }
        override public BWCmdUnit getCurrentUnit() {
            return null;	// no support
        }
        override public void pushRequest(BWCmdEntry ce)
        {
        }

        override public bool hasPendingRequests()
        {
            return false;
        }
        override public BWChannelType getType() {
            return BWChannelType.stream;
        }
        /// <summary>
        /// Aborting makes the blocking read in handleConnection throw; because _canceled is already
        /// set, that ends in close with connectionClosed.
        /// </summary>
        override public void cancel() {
            _canceled = true;
            _request.Abort();
        }

        override protected void handleConnection() {
            try {
                _request = WebRequest.Create( _uri);
                System.Net.Cache.HttpRequestCachePolicy noCache = new System.Net.Cache.HttpRequestCachePolicy( System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                _request.CachePolicy = noCache;

                // Cookie passing...
                if (_request is HttpWebRequest) {
                    BWNetUtils.applyCookies(_request, _ses);
                    ServicePoint sp = ((HttpWebRequest)_request).ServicePoint;
                    // Raising the limit lets this channel stay open without blocking other
                    // requests to the same host.
                    sp.ConnectionLimit = Math.Max(sp.ConnectionLimit, MIN_SP_CHANNELS);

                    // we avoid write during asynchronous connection establishment using this
                    // small pause until inline data channels for write are realized
                    Thread.Sleep(100);	
                }
                BWLog.logHttpRequest(_request);
                _response = _request.GetResponse();		// Blocking
                BWLog.logHttpResponse(_response);
                _responseStream = _response.GetResponseStream();
                Encoding enc = DEF_ENC;
                // The charset of the content type, when it names one (Content-Encoding names a
                // compression, not a charset).
                if (_response is HttpWebResponse && _response.ContentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase) >= 0) {
                    // Uses the charset the response declares instead of DEF_ENC.
                    enc = Encoding.GetEncoding(((HttpWebResponse)_response).CharacterSet);
                }
                // The server may stay silent for any length of time between messages, so reads
                // never time out.
                _responseStream.ReadTimeout = Timeout.Infinite;
                notifyResponsive();
                // All three compressed modes share the length-prefixed frame reader; any other
                // mode reads zero-separated text.
                switch (_cprMode) {
                case BWCompression.Mode.impl:
                case BWCompression.Mode.zip:
                case BWCompression.Mode.gzip:
                    readCompressed(enc);
                    break;
                default:
                    readRaw(enc);
                    break;
                }
            } catch (Exception e) {
                // A failure after cancel skips the log and the broken reason and falls through to
                // the normal close below.
                if (!_canceled) {
                    BWLog.error("Comet channel closed unexpectedly", e);
                    close(BWCometChannel.CloseReason.connectionBroken);
                    return;
                }
            }
            close(BWCometChannel.CloseReason.connectionClosed);
        }

        /// <summary>
        /// Example: reading "ab", zero, "c" reports "ab" and keeps "c"; a next read of "d", zero
        /// reports "cd". A zero right after another zero or at a buffer start reports any held text
        /// and is skipped.
        /// </summary>
        private void readRaw(Encoding enc) {
            int len = 0;
            StringBuilder contDat = new StringBuilder();
            do {
                // Reset for each read, so the time reported with a message covers the wait for the
                // read that completed it.
                DateTime tStart = DateTime.Now;	
                // Read blocks until data arrives and returns 0 at end of stream, which ends the loop.
                len = _responseStream.Read(_rData, 0, _rData.Length);		// blocking in client read channel
                if (len > 0) {
                    /* parse and notify incoming events */
                    byte sep = 0;
                    int start = 0;
                    int pos = 0;
                    while (pos < len) {
                        // Messages are separated by zero bytes; sep is always 0.
                        if (_rData[pos] == sep) {
                            if (pos == start) {
                                if (contDat.Length > 0) {
                                    if (!_canceled) {
                                        DateTime tStop = DateTime.Now;
                                        notifyDataAvailable( contDat.ToString(), (int)(tStop - tStart).TotalMilliseconds);
                                    }
                                    contDat.Length = 0;
                                }
                                start++;	/* there was an unwanted null which causes server to close stream */
                            } else {
                                // Bytes from start up to the zero, excluding it, are decoded; held
                                // text from earlier reads is put in front before reporting.
                                string s = enc.GetString( _rData, start, pos - start); 
                                start = pos + 1; 
                                if (contDat.Length > 0) {
                                    contDat.Append(s);
                                    s = contDat.ToString();	// Zusammenfügen
                                    contDat.Length = 0;
                                }
                                if (!_canceled) {
                                    DateTime tStop = DateTime.Now;
                                    notifyDataAvailable(s, (int)(tStop - tStart).TotalMilliseconds);
                                }
                            }
                        }
                        pos++;
                    } // while (pos < len)
                    // Bytes after the last zero form an incomplete message and wait for the next
                    // read.
                    if (start < len) {
                        /* last incomplete message goes back to cache */
                        string cs = enc.GetString( _rData, start, len - start);	
                        contDat.Append(cs);
                    }
                }
            } while (len > 0);
        }

        /// <summary>
        /// BinaryReader reads the 4-byte length little-endian and throws EndOfStreamException at
        /// the end of the stream, which handleConnection catches.
        /// </summary>
        private int readLen(BinaryReader b) {
            return b.ReadInt32();
        }

        private void readCompressed(Encoding enc) { 
            BinaryReader b = new BinaryReader(_responseStream);
            MemoryStream ms = new MemoryStream();
            do {
                int buflen = readLen(b);
                // A negative length ends reading normally, leading to a connectionClosed close.
                if (buflen < 0) return;
                // Example: a frame of 10 bytes read as 6 and then 4 leaves n at 4 after the first
                // pass and at 0 after the second, so all 10 are delivered together.
                int n = buflen;
                ms.SetLength(0);
                // ReadBytes may return fewer bytes than asked, so this loops until the whole frame
                // of buflen bytes is read; none at all means the stream ended inside the frame.
                do {
                    byte[] data = b.ReadBytes(n);
                    if (data.Length == 0) throw new EndOfStreamException();
                    if (data != null) {
                        ms.Write(data, 0, data.Length);
                        n -= data.Length;
                    }
                } while (n > 0);
                // The frame bytes are passed on as read, with a time of 0.
                if (!_canceled) notifyDataAvailable(ms.ToArray(), 0);
            } while (!_canceled);
        }

        public BWCometChannel write(string s) {
            byte[] data = DEF_ENC.GetBytes(s);
            return write(data);
        }

        /// <summary>
        /// The request stream is opened on the first write and reused for later writes until close.
        /// </summary>
        public BWCometChannel write(byte[] data) {
            if (_requestStream == null)
                _requestStream = _request.GetRequestStream();
            _requestStream.Write(data, 0, data.Length);
            return this;
        }

        public void flush() {
            if (_requestStream != null)
                _requestStream.Flush();
        }

        public enum CloseReason { timeout = 1, connectionClosed, connectionBroken}
        /// <summary>
        /// Listeners are notified before the streams close; each field is then set to null so a
        /// later close skips it.
        /// </summary>
        public void close(CloseReason r) {
            notifyClosed((int)r);
            if (_requestStream != null) {
                _requestStream.Close();
                _requestStream = null;
            }
            if (_responseStream != null) {
                _responseStream.Close();
                _responseStream = null;
            }
            if (_response != null) {
                _response.Close();
                _response = null;
            }
        }
        #endregion
    }
}
