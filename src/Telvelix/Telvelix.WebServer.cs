using System;
using UnityEngine;
using Telvelix.Data;

namespace Telvelix
{
    /// <summary> Class cấu hình Web Server </summary>
    [Serializable]
    public class TelvelixWebServer
    {
        /// <summary> Địa chỉ chính máy chủ web [Default: http://game-server.example] </summary>
        [SerializeField, Inspector("Server")] string m_Host = "http://game-server.example";
        /// <summary> Thư mục API </summary>
        [SerializeField, Inspector("Server")] string m_ApiPath = "api";

        /// <summary> Địa chỉ chính máy chủ web [Default: http://game-server.example] </summary>
        public string Host { get { return m_Host; } set { m_Host = value; } }
        /// <summary> Thư mục API </summary>
        public string ApiPath { get { return m_ApiPath; } set { m_ApiPath = value; } }

        /// <summary>
        /// Device fields are built once, on the first request, and reused; they are not rebuilt if
        /// the device or app values change later.
        /// </summary>
        TelvelixMap<string, string> defParams;

        /// <summary> Tạo mới một TelvelixWebRequest [Dạng rút gọn - tự động POST dữ liệu chuẩn: Token - Imei - Package]</summary>
        public TelvelixWebRequest CreateRequest(string path)
        {
            // Host is joined here; a path that already starts with http, as CreateRequestApi
            // passes, is taken whole by JoinUrl, so Host is not joined twice.
            path = TelvelixPath.JoinUrl(Host, path);
            if (defParams == null)
            {
                defParams = new TelvelixMap<string, string>();
                defParams.Add(new KeyValue<string, string>("imei", SystemInfo.deviceUniqueIdentifier));
                defParams.Add(new KeyValue<string, string>("product", SystemInfo.deviceModel));
                defParams.Add(new KeyValue<string, string>("clientOSName", SystemInfo.operatingSystem));
                defParams.Add(new KeyValue<string, string>("package", Application.bundleIdentifier));
                defParams.Add(new KeyValue<string, string>("versionName", Application.version));
                defParams.Add(new KeyValue<string, string>("keyhash", string.Empty));
            }
            TelvelixWebRequest wr = new TelvelixWebRequest(path);
            // Read on every call, so the token follows login changes; with no user, an empty token
            // is sent.
            wr.addParam("token", BaseUser.CurrentUser != null ? BaseUser.CurrentUser.Token : string.Empty);
            Local l = TelvelixResource.Managers.Local;
            // Language and country are read per request, so a locale change shows up on the next
            // call.
            wr.addParam("lang", l.LanguageCode);
            wr.addParam("country", l.CountryName);
            // The default fields go after token, lang and country, and WWWForm keeps both copies
            // if a name repeats.
            wr.addParam(defParams);
            return wr;
        }

        /// <summary> Tạo mới một TelvelixWebRequest [Dạng rút gọn - tự động POST dữ liệu chuẩn: Token - Imei - Package] - Tự động tính đúng đường dẫn truy cập API Server </summary>
        public TelvelixWebRequest CreateRequestApi(string path) { return CreateRequest(TelvelixPath.JoinUrl(Host, ApiPath, path)); }

        /// <summary> Trigger each App setting changed </summary>
        public void OnAppSettingChanged(JSONObject joAppSetting)
        {
            // Only the "server" section is read; other settings are ignored.
            JSONObject joServer = joAppSetting.GetJSONObject("server");
            if (joServer != null)
            {
                // A missing key keeps the current value, so a partial config changes only what it
                // names.
                Host = joServer.GetString("host", Host);
                ApiPath = joServer.GetString("api", ApiPath);
            }
        }
    }
}
