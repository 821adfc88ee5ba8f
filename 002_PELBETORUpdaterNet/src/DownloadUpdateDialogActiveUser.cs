/*
 * A modal window that, once shown, downloads the zip from _downloadURL, starts ZipExtractor on it
 * and closes. AutoUpdater.DownloadUpdate reads the result: DialogResult is OK only when a file
 * path came back.
 */
using System;
using System.Windows.Forms;

namespace PELBETOR.UpdaterNet
{
    /// <summary>
    /// Hộp thoại tải và cài đặt bản cập nhật
    /// </summary>
    public class DownloadUpdateDialogActiveUser : Form
    {
        public string _downloadURL;

        public DownloadUpdateDialogActiveUser()
        {
            Text = "Đang tải bản cập nhật...";
            Width = 360;
            Height = 80;
            StartPosition = FormStartPosition.CenterScreen;
            Shown += DownloadUpdateDialogActiveUser_Shown;
        }

        private void DownloadUpdateDialogActiveUser_Shown(object sender, EventArgs e)
        {
            Application.DoEvents();
            string fileZip = ClsCustom.DownloadFile(_downloadURL);
            if ((fileZip ?? "") != "")
            {
                ClsCustom.RunZipExtractor(fileZip);
                // On a modal form, setting DialogResult already ends the dialog. The Close call
                // that follows covers the failure path as well.
                DialogResult = DialogResult.OK;
            }
            Close();
        }
    }
}
