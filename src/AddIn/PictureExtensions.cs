namespace Lorvolin.CA.OutlookIntegration2003.AddIn
{
    /// <summary>
    /// Extension form of IPictureDispConverter.GetIPictureDispFromPicture, used as
    /// <c>Resources.contact_bmp.GetIPictureDispFromPicture()</c>.
    /// </summary>
    public static class PictureExtensions
    {
        /// <summary>
        /// Converts an image to the picture type of Office command bar buttons.
        /// </summary>
        /// <param name="image">Image to convert</param>
        /// <returns>The picture, or null for a null image or a failed conversion</returns>
        public static stdole.IPictureDisp GetIPictureDispFromPicture(this System.Drawing.Image image)
        {
            return IPictureDispConverter.GetIPictureDispFromPicture(image);
        }
    }
}
