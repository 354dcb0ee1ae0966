namespace HTMLayout {
    /// <summary>
    ///  Provides the HTMLayout.NET Element exception.
    /// </summary>
    /// <remarks>
    ///  All Element member functions throw an ElementException if the method
    ///  fails.  Call the method from within a try/catch block to check for
    ///  exceptions.
    /// </remarks>
    /// <example><code>
    ///  HTMLayout.Element root;
    ///  HTMLayout.Window window;
    ///  window.LoadHtml(@"!DOCTYPE HTML>
    ///      <HTML>
    ///      <BODY>
    ///        <DIV id='myDiv'>Example Text</DIV> 
    ///      </BODY>
    ///      </HTML>");
    ///  root = window.GetRootElement();
    ///  try {
    ///      root.FindFirst("#myDiv");
    ///      System.Windows.Forms.MessageBox.Show("It Exists!");
    ///  }
    ///  catch (HTMLayout.ElementException e) {
    ///      System.Windows.Forms.MessageBox.Show(e.Message);
    ///  }
    /// </code></example>
	public class ElementException : System.Exception {
        /// <summary>
        /// This is the raw result code from the engine call that failed.
        /// </summary>
        private int m_error;
        /// <summary>
        ///  Elementexception constructor.
        /// </summary>
        /// <param name="error">The error code returned by the HTMLayout
        ///  library.</param>
        public ElementException(int error) {
            m_error = error;
        }
        /// <summary>
        ///  A message that describes the current exception.
        /// </summary>
        /// <value>A string containing information about the exception.
        ///  </value>
        public override string Message {
            get {
                // Codes 0 to 5 have fixed text; any other value, negative ones included, reads as
                // an undefined error.
                switch (m_error) {
                case 0:
                    return "No error.";
                case 1:
                    return "Invalid HWND.";
                case 2:
                    return "Invalid handle.";
                case 3:
                    return "Passive handle.";
                case 4:
                    return "Invalid parameter";
                case 5:
                    return "Operation failed.";
                default:
                    return "Undefined error.";
                }
            }
        }
	} // public class ElementException
} // namespace HTMLayout
