using DirectShowLib;

namespace CameraShooting.DataModel
{
    /// <summary>
    /// 摄像头控制属性的默认值
    /// </summary>
    public class CameraDefault
    {
        public int Value { get; set; }
        public CameraControlFlags Flag { get; set; }
    }
}
