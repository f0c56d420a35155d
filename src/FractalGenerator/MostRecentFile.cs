namespace FractalGenerator
{
    /// <summary>
    /// One entry of MostRecentFiles.
    /// </summary>
    public class MostRecentFile
    {
        private string fileName;

        public MostRecentFile(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// Bestandsnaam (met pad!)
        /// </summary>
        public string FileName
        {
            get { return fileName; }
        }
    }
}
