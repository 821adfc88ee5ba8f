/*
 * Lists the module program kinds; Utils.GetV_KindExeByNamespaceMainExe matches the last part of
 * the Main namespace against these names, and falls back to None when nothing matches.
 */
namespace Roo.Exe
{
    /// <summary>
    /// Loại chương trình module (theo CommonMethod.dicModule)
    /// </summary>
    public enum EKindExe
    {
        None = 0,
        Admin,
        Medicine,
        SecondStore,
        Register,
        Prescription,
        Printer,
        Reports,
        Treatment,
        Fees,
        Diagnose,
        Laboratory,
        Equipment,
        HRM,
        Nutrition,
        Surgery,
        Guidelines,
        Services
    }
}
