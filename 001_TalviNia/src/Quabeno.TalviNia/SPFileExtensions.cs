namespace Quabeno.TalviNia
{
    using Microsoft.SharePoint;
    
    /// <summary>
    ///  The SPFile extension class.
    /// </summary>
    public static class SPFileExtensions
    {
        /// <summary>
        /// Generates a fancy string for file size display.
        /// </summary>
        /// <param name="file">The SPFile.</param>
        /// <returns>Generated fancy string for file size display.</returns>
        public static string GenerateFileSizeDisplayText(this SPFile file)
        {
            double size = file.Length;

            // 1073741824 is 1024^3. The comparisons are strict, so exactly 1024 bytes gives "< 1
            // KB" and 1536 gives "1.50 KB". The decimal separator follows the current culture.
            if (size > 1073741824)
            {
                return string.Format("{0:0.00}", size / 1073741824) + " GB";
            }
            else if (size > Constants.MegaByteInBytes)
            {
                return string.Format("{0:0.00}", size / Constants.MegaByteInBytes) + " MB";
            }
            else if (size > 1024)
            {
                return string.Format("{0:0.00}", size / 1024) + " KB";
            }

            return "< 1 KB";
        }

    }
}
