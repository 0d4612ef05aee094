// Plain stand-in for the Unity engine's WWW and WWWForm: a real multipart form and a real HTTP
// POST through .NET's HttpClient, which honours .NET's proxy settings (http_proxy,
// HttpClient.DefaultProxy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in for Unity's WWWForm, built on MultipartFormDataContent.
    /// </summary>
    public class WWWForm
    {
        internal readonly MultipartFormDataContent content = new MultipartFormDataContent();

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                result.Add("Content-Type", content.Headers.ContentType.ToString());
                return result;
            }
        }

        public byte[] data { get { return content.ReadAsByteArrayAsync().Result; } }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = "file.dat", string mimeType = "application/octet-stream")
        {
            ByteArrayContent part = new ByteArrayContent(contents);
            part.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            content.Add(part, fieldName, fileName);
        }
    }

    /// <summary>
    /// Stand-in for Unity's WWW: the POST is done before the constructor returns, as there is no
    /// frame loop; error is null on a 2xx answer.
    /// </summary>
    public class WWW
    {
        public string error { get; private set; }

        public string text { get; private set; }

        public WWW(string url, WWWForm form)
        {
            Post(url, form.content);
        }

        public WWW(string url, byte[] postData, Hashtable headers)
        {
            ByteArrayContent body = new ByteArrayContent(postData);
            foreach (DictionaryEntry header in headers)
            {
                body.Headers.TryAddWithoutValidation((string)header.Key, (string)header.Value);
            }
            Post(url, body);
        }

        private void Post(string url, HttpContent body)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = client.PostAsync(url, body).Result;
                    text = response.Content.ReadAsStringAsync().Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (AggregateException e)
                {
                    error = e.GetBaseException().Message;
                }
            }
        }
    }
}
