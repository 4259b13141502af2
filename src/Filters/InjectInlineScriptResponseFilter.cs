/*
 * Rewrites an HTML response as it streams through CefSharp so that a script tag loading the given
 * file is placed at the start of the head, or inside a new head element after the opening html or
 * doctype tag when no literal "<head>" is found. Each Filter call decodes the incoming chunk as
 * UTF-8, injects at most once per instance, and encodes the result into the output buffer. Bytes
 * that do not fit are kept in _overflow and written first on the next call. While tracing is
 * enabled, incoming and outgoing text is collected and logged once the filter reports Done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using CefSharp;

using com.sap.nw.nwbc.browser.chromium.util;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.trace.ambit;

namespace com.sap.nw.nwbc.browser.chromium.Filters
{
    public class InjectInlineScriptResponseFilter : IResponseFilter, IDisposable
    {
        #region Fields
        private readonly string _scriptToInject;

        private const string Doctype = "<!DOCTYPE";
        private const string Html = "<html";
        private const string Head = "<head>";

        /// <summary>
        /// Set after the first non-empty chunk is edited, so later chunks pass through unchanged
        /// even if they contain the same tags.
        /// </summary>
        private bool _injectionDone;

        private static readonly Encoding Encoding = Encoding.UTF8;

        /// <summary>
        /// Keeps the bytes of a character that is split across two chunks until the next chunk.
        /// </summary>
        private readonly Decoder _decoder = Encoding.GetDecoder();

        /// <summary>
        /// Filled only while tracing is enabled; both builders are logged once Filter returns Done.
        /// </summary>
        private readonly StringBuilder _sbDataIn;
        private readonly StringBuilder _sbDataOut;

        /// <summary>
        /// Encoded output bytes that did not fit into dataOut on an earlier call; they must go out
        /// before any new data to keep the byte order.
        /// </summary>
        private readonly List<byte> _overflow = new List<byte>();
        #endregion Fields

        #region Construction
        public InjectInlineScriptResponseFilter(string jsFileName, string nonceValue)
        {
            _sbDataIn = new StringBuilder();
            _sbDataOut = new StringBuilder();

            // Example: nonceValue "abc" and jsFileName "x.js" give <script nonce="abc" src="x.js"
            // type="text/javascript"></script>; without a nonce the tag starts "<script src=".
            string nonce = " ";
            if (nonceValue.IsSet())
                nonce = " nonce=\"" + nonceValue + "\" ";

            _scriptToInject = "<script" + nonce + "src=\"" + jsFileName + "\" type=\"text/javascript\"></script>";
        }
        #endregion Construction

        bool IResponseFilter.InitFilter()
        {
            return true;
        }

        FilterStatus IResponseFilter.Filter(Stream dataIn, out long dataInRead, Stream dataOut, out long dataOutWritten)
        {
            // The whole input is reported as consumed because it is copied in full below; output
            // that has no room is held back in _overflow instead.
            dataInRead = dataIn?.Length ?? 0;
            dataOutWritten = 0;

            // Pending bytes are written first; if they still fill the buffer, WriteString sees
            // zero capacity and appends the new bytes after them in _overflow, so order is
            // preserved.
            if (_overflow.Count > 0)
            {
                WriteOverflow(dataOut, ref dataOutWritten);
            }

            var memoryStreamIn = new MemoryStream();
            dataIn?.CopyTo(memoryStreamIn);

            var dataInBuffer = memoryStreamIn.ToArray();
            // The shared decoder holds back a trailing partial UTF-8 sequence, so a character
            // split between chunks comes out whole on the following call.
            var chars = new char[_decoder.GetCharCount(dataInBuffer, 0, dataInBuffer.Length)];
            _decoder.GetChars(dataInBuffer, 0, dataInBuffer.Length, chars, 0);
            var rs = new string(chars);
            if (Settings.TraceResponseFilter)
            {
                _sbDataIn.Append(rs);
            }

            if (rs.IsSet() && !_injectionDone)
            {
                // The tags are found whatever their case.
                if (rs.IndexOf(Head, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    var idx = rs.IndexOf(Head, StringComparison.InvariantCultureIgnoreCase);
                    // Example: "<HEAD><title>" becomes "<HEAD>" + script tag + "<title>", keeping
                    // the original tag's case.
                    rs = rs.Insert(idx + Head.Length, _scriptToInject);
                }
                else
                {
                    var htmlStartIdx = -1;
                    var insertPos = -1;

                    if (rs.IndexOf(Html, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        htmlStartIdx = rs.IndexOf(Html, StringComparison.InvariantCultureIgnoreCase);
                        // Example: for "<html lang=\"en\">", insertPos is the index of its closing
                        // '>', so the new head element goes directly after the opening tag.
                        insertPos = rs.IndexOf(">", htmlStartIdx, StringComparison.InvariantCultureIgnoreCase);
                    }
                    else if (rs.IndexOf(Doctype, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        htmlStartIdx = rs.IndexOf(Doctype, StringComparison.InvariantCultureIgnoreCase);
                        insertPos = rs.IndexOf(">", htmlStartIdx, StringComparison.InvariantCultureIgnoreCase);
                    }

                    var addHeadAndScript = Head + _scriptToInject + "</head>";
                    rs = rs.Insert(insertPos + 1, addHeadAndScript);
                }

                _injectionDone = true;
            }

            WriteString(rs, dataOut, ref dataOutWritten);

            // NeedMoreData makes the host call Filter again with a fresh output buffer, which
            // drains _overflow before Done is returned.
            if (_overflow.Count > 0)
            {
                return FilterStatus.NeedMoreData;
            }

            if (Settings.TraceResponseFilter)
            {
                Log<Ambits.Chrome>.Verbose("Response Data coming from Server: \n\r\n\r" + Convert.ToString(_sbDataIn));
                Log<Ambits.Chrome>.Verbose("\n\r\n\rResponse Data used in client: \n\r\n\r" + Convert.ToString(_sbDataOut));
            }

            return FilterStatus.Done;
        }

        private void WriteOverflow(Stream dataOut, ref long dataOutWritten)
        {
            // The output stream's Length is taken as the buffer's total capacity.
            long remainingDataOutCapacity = dataOut.Length - dataOutWritten;
            long bytesToWrite = Math.Min(_overflow.Count, remainingDataOutCapacity);

            if (bytesToWrite > 0)
            {
                TraceDataOut(_overflow.ToArray(), 0, (int)bytesToWrite);

                dataOut.Write(_overflow.ToArray(), 0, (int)bytesToWrite);
                dataOutWritten += bytesToWrite;
            }

            // On a partial write only the written prefix is removed, leaving the rest for the next
            // call.
            if (bytesToWrite < _overflow.Count)
            {
                _overflow.RemoveRange(0, (int)bytesToWrite);
            }
            else
            {
                _overflow.Clear();
            }
        }

        private void WriteString(string str, Stream dataOut, ref long dataOutWritten)
        {
            byte[] bytesFromString = Encoding.GetBytes(str);

            long remainingDataOutCapacity = dataOut.Length - dataOutWritten;
            long bytesToWrite = Math.Min(bytesFromString.Length, remainingDataOutCapacity);

            if (bytesToWrite > 0)
            {
                TraceDataOut(bytesFromString, 0, (int)bytesToWrite);

                dataOut.Write(bytesFromString, 0, (int)bytesToWrite);
                dataOutWritten += bytesToWrite;
            }

            if (bytesToWrite < bytesFromString.Length)
            {
                // Example: 4100 encoded bytes with 4096 free bytes write 4096 now and keep the
                // last 4 in _overflow.
                _overflow.AddRange(bytesFromString.Skip((int)Math.Max(bytesToWrite, 0)));
            }
        }

        private void TraceDataOut(byte[] bytes, int startIdx, int length)
        {
            if (Settings.TraceResponseFilter)
            {
                // Only bytes actually written are traced, so held-back bytes are recorded when
                // they are later written.
                for (int i = startIdx; i < startIdx + length; i++)
                {
                    _sbDataOut.Append(Convert.ToChar(bytes[i]));
                }
            }
        }

        #region IDisposable
        public void Dispose()
        {
        }
        #endregion IDisposable
    }
}
