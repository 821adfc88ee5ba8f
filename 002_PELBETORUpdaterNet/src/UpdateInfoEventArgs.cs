using System;

namespace PELBETOR.UpdaterNet
{
    /// <summary>
    /// Thông tin phiên bản cập nhật
    /// </summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        public Version CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public string ChangelogURL { get; set; }
        public string DownloadURL { get; set; }
        public string DownloadedFile { get; set; }
        public bool Mandatory { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public bool IsDownloaded { get; set; }
    }

    /// <summary>
    /// Nội dung trả về từ url kiểm tra cập nhật, cần chuyển thành UpdateInfo
    /// </summary>
    public class ParseUpdateInfoEventArgs : EventArgs
    {
        public ParseUpdateInfoEventArgs(string remoteData)
        {
            RemoteData = remoteData;
        }

        public string RemoteData { get; }
        public UpdateInfoEventArgs UpdateInfo { get; set; }
    }
}
