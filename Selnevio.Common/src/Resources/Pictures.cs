/*
 * Loads the embedded Icon.ico resource as a new Icon on every read of the property.
 */
using System.Drawing;

namespace Selnevio.Common.Resources
{
    /// <summary>
    /// 图片资源（图标为空白占位图）
    /// </summary>
    public static class Pictures
    {
        public static Icon Icon => new Icon(typeof(Pictures).Assembly.GetManifestResourceStream("Selnevio.Common.Resources.Icon.ico"));
    }
}
