namespace PELBETOR.Gas
{
    /// <summary>
    /// Thông tin cơ sở dữ liệu (InfoDbPg.json cạnh chương trình)
    /// </summary>
    public class InfoDbPg
    {
        public string VersionPg { get; set; }
        public string Mabvbh { get; set; }
        public string Tenbv { get; set; }
    }

    public static class CommonSystem
    {
        public static string mabvbh => PgApp.InfoDbPg?.Mabvbh ?? "";

        public static string tenbv => PgApp.InfoDbPg?.Tenbv ?? "";
    }
}
