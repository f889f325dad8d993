namespace GalroVex
{
    /// <summary>
    /// Writes diagnostics to the debug output.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }
}
