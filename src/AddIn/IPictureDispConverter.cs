namespace Lorvolin.CA.OutlookIntegration2003.AddIn
{
    /// <summary>
    /// Convert IPictureDisp
    /// </summary>
    public class IPictureDispConverter : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Initializes a new instance of the IPictureDispConverter class
        /// </summary>
        public IPictureDispConverter()
            : base(null)
        {
        }

        /// <summary>
        /// Convert Image to IPictureDisp
        /// </summary>
        /// <param name="image">Image to convert</param>
        /// <returns>IPictureDisp object if convert successfully</returns>
        public static stdole.IPictureDisp GetIPictureDispFromPicture(System.Drawing.Image image)
        {
            // Returns null for a null image or any conversion failure, so callers must tolerate a
            // null picture.
            try
            {
                if (image != null)
                {
                    object obj = System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
                    if (obj != null)
                    {
                        // The object returned by AxHost is cast to the stdole picture type
                        // expected by Office command bar buttons.
                        return (stdole.IPictureDisp)obj;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Lorvolin.LoggerIF.ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message, ex);
            }

            return null;
        }
    }
}
