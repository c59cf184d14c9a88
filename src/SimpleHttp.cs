/*
 * Sends one HTTP or HTTPS request through the default web proxy and returns the body decoded with
 * the caller-named encoding. Any failure, including a bad encoding name, comes back as the
 * exception message.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace NorleLio.NET.CleanToolWin.NorlelioPHP
{
    public static class SimpleHttp
    {
        // 按指定方法请求http/https地址（走系统代理），返回按指定编码解出的正文；失败时返回错误信息而不抛出
        public static string OpenReadWithHttpsByInnerAgent(string url, string postData, string encoding, string method)
        {
            try
            {
                Encoding enc = Encoding.GetEncoding(encoding);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                // A body is written only for non-empty postData; it is encoded with the same
                // encoding and sent as a form.
                if (!string.IsNullOrEmpty(postData))
                {
                    byte[] body = enc.GetBytes(postData);
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), enc))
                    return reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                // An error message and a response body are both plain strings, so callers cannot
                // tell them apart by type.
                return ex.Message;
            }
        }
    }
}
