/*
 * A small window that, once shown, reads each listed update file from its large object in the
 * "App" database and writes it under PgApp.DirTempDownloaded. It then zips the written files and
 * hands the zip to ZipExtractor. The window closes itself when this is done. IsWaitingExist
 * becomes true only after the extractor has been started. The subclass builds its list from
 * PgApp.GetPgApp().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PELBETOR.UpdaterNet;
using CmdOver = PELBETOR.ClsPostgres.CmdOver;

namespace PELBETOR.Gas
{
    /// <summary>
    /// Hộp thoại tải các file cần cập nhật từ PostgreSQL và cài đặt bằng ZipExtractor
    /// </summary>
    public class DownloadUpdateDialogActiveUserByPgAppByJson : Form
    {
        private readonly EPgAppUpdate pgAppUpdate;

        public bool IsWaitingExist { get; private set; }

        public DownloadUpdateDialogActiveUserByPgAppByJson(EPgAppUpdate _pgAppUpdate)
        {
            // A null argument falls back to an empty update object, so the Shown handler never
            // dereferences null.
            pgAppUpdate = _pgAppUpdate ?? new EPgAppUpdate();
            Text = "Đang tải bản cập nhật...";
            Width = 360;
            Height = 80;
            StartPosition = FormStartPosition.CenterScreen;
            // The work runs in Shown rather than in the constructor, so the window is already
            // visible. DoEvents lets it paint before the blocking download loop starts.
            Shown += DownloadUpdateDialog_Shown;
        }

        private void DownloadUpdateDialog_Shown(object sender, EventArgs e)
        {
            try
            {
                Application.DoEvents();
                var lstDownloaded = new List<string>();
                pgAppUpdate.DsUpdate.ForEach(x =>
                {
                    // Each row gets a fresh CmdOver and its own connection. A null noid is passed
                    // as 0.
                    var bytes = CmdOver.App.GetLargeObject(Convert.ToInt32(x.noid ?? 0));
                    // Rows whose large object comes back null are skipped, so the zip holds only
                    // the files that were actually written.
                    if (bytes != null)
                        lstDownloaded.Add(CommonMethod.WriteBytesByTemp(bytes, Path.Combine(PgApp.DirTempDownloaded, x.name)));
                });
                var fileZip = ClsCustom.ZipFilesAfterDownload(lstDownloaded);
                if (CommonMethod.IsNotEmptyOnGas(fileZip))
                {
                    ClsCustom.RunZipExtractor(fileZip);
                    IsWaitingExist = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure while downloading, zipping or starting the extractor is logged. The
                // dialog still closes, and IsWaitingExist stays false unless it was set before the
                // failure.
                CommonMethod.LogException(ex, new System.Diagnostics.StackFrame().GetMethod());
            }
            Close();
        }
    }

    public class DownloadUpdateDialogActiveUserByPgApp : DownloadUpdateDialogActiveUserByPgAppByJson
    {
        public DownloadUpdateDialogActiveUserByPgApp() : base(new EPgAppUpdate(PgApp.GetPgApp()))
        {
        }
    }
}
