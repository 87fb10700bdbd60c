using System;

namespace ProcedoCLI
{
    /// <summary>
    /// Node is a serializable class that 
    /// represents an HTML node.
    /// </summary>
    [Serializable]
    class Node
    {
        /// <summary>
        /// Name holds the element's original tag name, and Data holds its outer HTML markup.
        /// </summary>
        public string Name { get; set; }
        public string Data { get; set; }
    }
}
