using DirectShowLib;

namespace CameraShooting.DataModel
{
    /// <summary>
    /// 视频属性的默认值
    /// </summary>
    public class VedioDefault
    {
        public int Value { get; set; }
        public VideoProcAmpFlags Flag { get; set; }
    }
}
