/*
 * Writes JSON to the root of a Firebase Realtime Database over its REST API and returns the
 * server's reply as text. No credentials are added to the request, and any failure is passed
 * through CommonMethod.LogException and the result is thrown.
 */
using PELBETOR.Gas;
using Roo;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace PELBETOR.Gas
{    
    public class Firebase
    {
        public static String WriteDataWithoutLogin(string urlDb, Firebase.v_WriteData vWrite, string json)
        {
            try
            {
                // Trimming trailing slashes keeps the path from becoming "//.json" when the base
                // URL ends in "/".
                WebRequest request = WebRequest.Create(urlDb.TrimEnd(new char[] { '/' }) + "/.json");
                // In Firebase REST terms, POST adds a child under a generated key, PATCH merges
                // the given children and DELETE removes the root.
                switch (vWrite)
                {
                    case Firebase.v_WriteData.Insert:
                        request.Method = "POST";
                        break;
                    case Firebase.v_WriteData.Update:
                        request.Method = "PATCH";
                        break;
                    case Firebase.v_WriteData.Delete:
                        request.Method = "DELETE";
                        break;
                }
                request.ContentType = "application/json";
                // ContentLength needs the byte count, not the character count: "é" is one
                // character but two UTF-8 bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                request.ContentLength = bytes.Length;
                using (Stream requestStream = request.GetRequestStream())
                    requestStream.Write(bytes, 0, bytes.Length);
                using (WebResponse response = request.GetResponse())
                    json = new StreamReader(response.GetResponseStream()).ReadToEnd();
                return json;
            }
            catch (Exception ex)
            {
                throw CommonMethod.LogException(ex, new System.Diagnostics.StackFrame().GetMethod());
            }
        }

        /// <summary>
        /// The values map to POST, PATCH and DELETE in WriteDataWithoutLogin.
        /// </summary>
        public enum v_WriteData
        {
            Insert = 0,
            Update = 1,
            Delete = 2,
        }
    }
}
