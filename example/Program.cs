/*
 * Starts a module program: it runs two cleanup calls and checks for an update, which may end
 * startup; otherwise it reports app info, builds the main form and runs it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PELBETOR.Gas;
using PELBETOR.UpdaterNet;

namespace PELBETOR.Example
{
    // Phần khởi động của một chương trình module
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            CommonMethod.CleanOldVersion();
            CommonMethod.CleanLog();
            // If an update exists and the download dialog returns true, Main returns before any
            // form is created.
            var pgAppUpdate = PgApp.IsUpdateValiableOnPgAppByJson();
            if (pgAppUpdate.Isupdate && PgApp.ShowDialogDownloadByJson(pgAppUpdate))
                return;
            PgApp.SendApplicationInfo();

            Form mainForm = new Form { Text = PgApp.TenBV() };
            StartUpdaterNet(args, mainForm);
            Application.Run(mainForm);
        }

        // Cần PELBETOR.UpdaterNet.dll: chỉ gọi sau phần PostgreSQL, phần có thể lấy lại dll đó
        static void StartUpdaterNet(string[] args, Form mainForm)
        {
            // An exact "activeuser" argument starts at once; otherwise the custom start waits for
            // the form's Load event.
            if (args.Contains("activeuser"))
                ClsCustom.StartActiveUser(CommonSystem.mabvbh);
            else
                mainForm.Load += (s, e) => ClsCustom.StartCustom(CommonSystem.mabvbh, false, mainForm, 2, true);
        }
    }
}
