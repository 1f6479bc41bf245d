using System;
using System.Drawing;
using System.IO;
#pragma warning disable 1591

namespace Dalvatro.SYSADEX.Util
{
    public static class ImageUtils
    {
        /// <summary>
        /// Retorna true caso a stream aoImageStream representa uma imagem válida e false caso contrário.
        /// </summary>
        /// <param name="aoImageStream">Stream.</param>
        /// <returns>bool.</returns>
        public static bool IsValidImage(Stream aoImageStream)
        {
            try
            {
                // Opens the image without embedded colour management or data validation; the
                // stream is read and its position is not restored. Any exception, even from a null
                // stream, gives false.
                using (Image.FromStream(aoImageStream, false, false)) { }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
