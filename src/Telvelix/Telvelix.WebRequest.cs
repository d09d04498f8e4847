using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Telvelix
{
    /// <summary> Class tạo nhanh một request đến Web Server (không nên sử dụng trực tiếp thông qua class này) </summary>
    public class TelvelixWebRequest
    {
        #region -- Bind Data --

        /// <summary> HTTP[S] URL đầy đủ để gởi yêu cầu đến web server </summary>
        string m_Url;

        /// <summary> Form data mở rộng </summary>
        WWWForm m_Params = new WWWForm();

        /// <summary> Danh sách header extend thêm vào request </summary>
        TelvelixMap<string, string> m_Header = new TelvelixMap<string, string>();

        #endregion -- Data --

        #region -- Initial & Helper --

        /// <summary> Contructor </summary>
        public TelvelixWebRequest(string url) { m_Url = url.Trim(); }

        /// <summary> Thêm giá trị vào form </summary>
        public TelvelixWebRequest addParam(string name, byte[] value) { m_Params.AddBinaryData(name, value); return this; }
        /// <summary> Thêm danh sách giá trị vào form </summary>
        public TelvelixWebRequest addParam(TelvelixMap<string, string> param) { for (int i = 0; i < param.Count; i++) { KeyValue<string, string> kv = param.GetKeyValueAt(i); m_Params.AddField(kv.Key, kv.StringValue); } return this; }
        /// <summary> Thêm giá trị vào form </summary>
        public TelvelixWebRequest addParam(string name, string value) { m_Params.AddField(name, string.IsNullOrEmpty(value) ? String.Empty : value); return this; }

        /// <summary> Thêm giá trị vào Header </summary>
        public TelvelixWebRequest addHeader(string name, string value) { m_Header.Add(name, string.IsNullOrEmpty(value) ? String.Empty : value); return this; }

        /// <summary> Khởi tạo hàm request bằng phương thức GET </summary>
        public UnityWebRequest Get()
        {
            // GET sends only the URL and the headers; anything added with addParam is not sent.
            TelvelixLog.Write("TelvelixWeb GET " + m_Url, TelvelixLog.TelvelixLogType.Info);
            UnityWebRequest wr = UnityWebRequest.Get(m_Url);
            // GET sets headers from kv.Value while POST uses kv.StringValue.
            for (int i = 0; i < m_Header.Count; i++) { KeyValue<string, string> kv = m_Header.GetKeyValueAt(i); wr.SetRequestHeader(kv.Key, kv.Value); }
            return wr;
        }

        /// <summary> Khởi tạo hàm request bằng phương thức POST </summary>
        public UnityWebRequest Post()
        {
            TelvelixLog.Write("TelvelixWeb POST " + m_Url, TelvelixLog.TelvelixLogType.Info);
            // Every field and binary value added through addParam goes into the form body.
            UnityWebRequest wr = UnityWebRequest.Post(m_Url, m_Params);
            for (int i = 0; i < m_Header.Count; i++) { KeyValue<string, string> kv = m_Header.GetKeyValueAt(i); wr.SetRequestHeader(kv.Key, kv.StringValue); }
            return wr;
        }

        /// <summary>
        /// Runs on the TelvelixApp instance, so the request dies if that object is destroyed, and
        /// the callback is then never called.
        /// </summary>
        IEnumerator requestCoroutine(bool isPost, float delaySeconds, Callback callback)
        {
            // A delay of zero or less starts the request on the same frame.
            if (delaySeconds > 0) yield return new WaitForSeconds(delaySeconds);
            // The request is disposed after the callback returns, so the callback must read the
            // response before it returns and must not keep wr.
            using (UnityWebRequest wr = isPost ? Post() : Get())
            {
                // Resumes when the request finishes, whether it succeeds or fails; errors are
                // passed to the callback through wr.error and never thrown.
                yield return wr.Send();
                TelvelixLog.Write("TelvelixWeb '" + wr.method + " " + wr.url + "'\nResponse: " + wr.responseCode + " - " + wr.error, TelvelixLog.TelvelixLogType.Info);
                // The callback gets this builder too, so a retry can reuse the same URL, fields
                // and headers.
                callback(this, wr);
            }
        }

        /// <summary> Gởi Request bằng phương thức GET </summary>
        public void Get(float delaySeconds, Callback callback) { if (TelvelixApp.Instance) TelvelixApp.Instance.StartCoroutine(requestCoroutine(false, delaySeconds, callback)); }

        /// <summary> Gởi Request bằng phương thức POST </summary>
        public void Post(float delaySeconds, Callback callback) { if (TelvelixApp.Instance) TelvelixApp.Instance.StartCoroutine(requestCoroutine(true, delaySeconds, callback)); }

        #endregion -- End --

        /// <summary> Call back dùng cho sự kiện Ajax </summary>
        /// <param name="wr"> TelvelixWebRequest - Request </param>
        /// <param name="response"> UnityWebRequest - Response </param>
        public delegate void Callback(TelvelixWebRequest wr, UnityWebRequest response);
    }
}
