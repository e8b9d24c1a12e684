/*
 * Declares the window states; Empty is listed first, so it is the default value (0).
 */
namespace CameraShooting
{
    /// <summary>
    /// 主窗口的状态：空闲、预览、录像
    /// </summary>
    public enum State
    {
        Empty,
        Preview,
        Video
    }
}
