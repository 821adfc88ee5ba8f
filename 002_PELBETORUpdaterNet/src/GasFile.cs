namespace PELBETOR.UpdaterNet
{
    /// <summary>
    /// Thông tin file trên Gas
    /// </summary>
    public class GasFile
    {
        public string name { get; set; }
        public string md5Checksum { get; set; }
        public string downloadUrl { get; set; }
    }
}
