/*
 * Names used by the Gas layer: folder kinds, script operations and log categories.
 * v_NameLog.LogInfo selects the folder that receives the application info reports.
 */
using PELBETOR.Gas;

namespace PELBETOR.Gas
{
    /// <summary>
    /// Thư mục GAS
    /// </summary>
    public enum v_GasFolder
    {
        HosAllReferencesDll,
        ApplicationExe,
        HosApplication
    }

    /// <summary>
    /// file Gasscript được lưu dưới Oid
    /// </summary>
    public enum v_Gasscript
    {
        Get_ApplicationExe_FilesByName,
        GetListFileInFolder,
        GetLinkByMethod,
        GetFileInFolder,
        GetAllFilesOnDrive,
        GetFileById,
        GetDescriptionFolder,
        SetDescriptionByAllFilesInFolder,
        GetListFolderInDrive,
        CreateTextFileInFolder,
        Runcode_doPost,
        UploadFileInFolder
    }

    public enum v_NameLog
    {
        LogRun,
        LogInfo,
        LogException
    }
}
