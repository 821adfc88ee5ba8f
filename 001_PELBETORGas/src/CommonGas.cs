/*
 * Calls the Gas web app by adding "?method=" and the enum value's name to the base url. One call
 * fetches a file's JSON description from a named folder and deserializes it. The other posts a
 * JSON object that makes the web app create a text file.
 */
using System.Collections.Generic;
using EGasFile = PELBETOR.UpdaterNet.GasFile;

namespace PELBETOR.Gas
{
    /// <summary>
    /// Gọi các phương thức của Gas web app
    /// </summary>
    public static class CommonGas
    {
        public static string FindUrl(v_Gasscript vGasscript)
        {
            // For example, CreateTextFileInFolder gives the base url followed by
            // "?method=CreateTextFileInFolder".
            return CommonVar.Url + "?method=" + vGasscript;
        }

        public static EGasFile GetFileInFolder(string name, v_GasFolder vGasFolder)
        {
            string jsonOfT = CommonMethod.DownloadString(FindUrl(v_Gasscript.GetFileInFolder) + "&folder=" + vGasFolder + "&name=" + name);
            // A null or empty reply returns null without trying to deserialize it.
            if ((jsonOfT ?? "") == "")
                return null;
            return CommonMethod.DeserializeJson<EGasFile>(jsonOfT);
        }

        public static string CreateTextFileInFolder(string path, string name, string description, string content)
        {
            var data = new Dictionary<string, string>()
            {
                { "path", path },
                { "name", name },
                { "description", description },
                { "content", content }
            };
            // The four fields are posted as one JSON object, and the web app's reply text is
            // returned unchanged.
            return CommonMethod.DownloadStringByJsonPost(FindUrl(v_Gasscript.CreateTextFileInFolder), CommonMethod.SerializeJson(data));
        }
    }
}
