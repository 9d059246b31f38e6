/*
 * Sends one recording to the configured server and turns every outcome into a Result instead of
 * throwing. The async HttpClient calls are awaited by blocking on Result. A body that parses as
 * the JSON Result is returned as sent, whatever the HTTP status; one that does not parse becomes
 * an error Result with the status code and reason.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;

namespace Alvefen.MferViewer.ServerAPIs
{
    /// <summary>
    /// The server's answer, sent as JSON: {"error": false, "message": "..."}.
    /// </summary>
    [DataContract]
    class Result
    {
        [DataMember(Name = "error")]
        internal bool IsError { get; set; }
        [DataMember]
        internal string message { get; set; }
    }

    static class ServerAPI
    {
        /// <summary>
        /// Posts the recording's .mwf with the login and patient data as a multipart form to the
        /// server's URL. The password goes as stored, the SHA-256 that DlgSettings keeps.
        /// </summary>
        internal static Result SendData(Conf2 conf, Inf inf, string mwfPath)
        {
            try
            {
                using (var client = new HttpClient())
                using (var form = new MultipartFormDataContent())
                {
                    // Missing login and patient fields go as empty strings, so every form field is
                    // always sent.
                    form.Add(new StringContent(conf.Server.LoginID ?? ""), "id");
                    form.Add(new StringContent(conf.Server.LoginP ?? ""), "pass");
                    form.Add(new StringContent(inf.PatientID ?? ""), "patient_id");
                    form.Add(new StringContent(inf.PatientName ?? ""), "patient_name");
                    // The start time goes as local date-time text with no time zone.
                    form.Add(new StringContent(inf.StartDate.ToString("yyyy-MM-ddTHH:mm:ss")), "start_date");
                    form.Add(new ByteArrayContent(File.ReadAllBytes(mwfPath)), "file", Path.GetFileName(mwfPath));
                    using (var res = client.PostAsync(conf.Server.URL, form).Result)
                    {
                        var body = res.Content.ReadAsStreamAsync().Result;
                        try
                        {
                            return (Result)new DataContractJsonSerializer(typeof(Result)).ReadObject(body);
                        }
                        catch (SerializationException)
                        {
                            return new Result { IsError = true, message = string.Format("サーバエラー: {0} {1}", (int)res.StatusCode, res.ReasonPhrase) };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failure to read the file, connect or post ends up here; GetBaseException unwraps
                // the AggregateException that Result raises, so the message shows the underlying
                // cause.
                return new Result { IsError = true, message = "サーバに接続できません: " + e.GetBaseException().Message };
            }
        }
    }
}
