namespace CameraShooting.DataModel
{
    /// <summary>
    /// 分辨率
    /// </summary>
    public class Resolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
