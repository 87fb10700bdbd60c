using System;

namespace ProcedoCLI
{
    /// <summary>
    /// This serializable class 
    /// is what we use to save the html
    /// document we're working with.
    /// </summary>
    [Serializable]
    class HtmlData
    {
        /// <summary>
        /// Holds the raw page text that HTML.SaveToBinary writes and HTML.LoadDataFromBinary reads
        /// back.
        /// </summary>
        public string Data { get; set; }
    }
}
